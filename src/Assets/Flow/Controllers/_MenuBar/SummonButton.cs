/*
 * Forwards a menu-bar click to BuildUIController's summon-opening handler.
 */
using UnityEngine;

public class SummonButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void OnClick()
    {
        BuildUIController.OpenSummonClicked();
    }
}
