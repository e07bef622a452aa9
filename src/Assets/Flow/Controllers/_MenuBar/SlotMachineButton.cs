/*
 * Sends a slot machine spin request when clicked.
 */
using UnityEngine;

public class SlotMachineButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void OnClick()
    {
        SlotsController.SendRequestSpin();
    }
}
