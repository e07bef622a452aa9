/*
 * A MonoBehaviour whose Start and Update hooks are empty.
 */
using UnityEngine;

public class SlotWheelSpin : MonoBehaviour
{
	void Start ()
  {
    
	}
	
	void Update ()
  {
    
	}
}
