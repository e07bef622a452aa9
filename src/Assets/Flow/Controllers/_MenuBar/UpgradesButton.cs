/*
 * Forwards a menu-bar click to BuildUIController's available-upgrades handler.
 */
using UnityEngine;

public class UpgradesButton : MonoBehaviour
{
    //---------------------------------------------------------------------
    void OnClick()
    {
        BuildUIController.OpenAvailableUpgradesClicked();
    }
}
