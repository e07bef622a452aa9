/*
 * Forwards a menu-bar click to BuildUIController's raid-opening handler.
 */
using UnityEngine;

public class RaidButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void OnClick()
    {
        BuildUIController.OpenRaidClicked();
    }
}
