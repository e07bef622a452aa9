using System;
using UnityEngine;

// The rearm-all-traps window (opened by BuildUIController); raises WindowClosed when it is hidden.
public class RearmWindow : MonoBehaviour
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
