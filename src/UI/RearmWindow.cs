using System;
using UnityEngine;

// The rearm-all-traps window (opened by BuildUIController): the gold to arm every spent trap again; rearm pays it (or
// offers the rest for gems); raises WindowClosed when it is hidden.
public class RearmWindow : MonoBehaviour
{
    public static event Action WindowClosed;

    public UIResourceDisplay Cost;

    private void OnEnable()
    {
        Cost.ResetValues();
        Cost.SetResource(ResourceMeter.Resource.Gold, GameManager.Layout != null ? GameManager.Layout.RearmAllTrapsCost() : 0);
    }

    private void OnDisable()
    {
        if (WindowClosed != null)
        {
            WindowClosed();
        }
    }

    private void OnRearmClicked()
    {
        if (!DkUtil.NotifyPurchaseMoreResources(new Currency(GameManager.Layout.RearmAllTrapsCost(), ResourceMeter.Resource.Gold), RearmAll))
        {
            RearmAll();
        }
    }

    private void RearmAll()
    {
        BackKeyController.GoBack();
        GameManager.BuildManager.RearmAllTraps();
    }

    private void OnCloseClicked()
    {
        BackKeyController.GoBack();
    }
}
