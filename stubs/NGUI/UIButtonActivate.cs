// Stand-in for NGUI's UIButtonActivate (NGUI 2.x), for the console port.
using UnityEngine;

// A click shows (state true) or hides (state false) the target object.
public class UIButtonActivate : MonoBehaviour
{
  public GameObject target;
  public bool state = true;

  void OnClick() { if (target != null) target.SetActive(state); }
}
