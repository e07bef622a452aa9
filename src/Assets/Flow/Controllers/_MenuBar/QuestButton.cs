/*
 * Forwards a menu-bar click to BuildUIController's quest-opening handler.
 */
using UnityEngine;

public class QuestButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void OnClick()
    {
        BuildUIController.OpenQuestClicked();
    }
}
