using UnityEngine;

// The imp shown in the spender offer window; its controller plays the pose for the window's state.
public class PromoImp : MonoBehaviour
{
  public PromoImpController ImpController;
}
