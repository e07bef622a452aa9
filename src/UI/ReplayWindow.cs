using System;
using UnityEngine;

// The battle replays window (opened by MenuUIController); raises WindowClosed when it is hidden.
public class ReplayWindow : MonoBehaviour
{
    public static event Action WindowClosed;

    private void OnDisable()
    {
        if (WindowClosed != null)
        {
            WindowClosed();
        }
    }
}
