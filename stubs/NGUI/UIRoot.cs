// Stand-in for NGUI's UIRoot and UIAnchor (NGUI 2.x), for the console port.
using UnityEngine;

// The top of a UI: automatic keeps one unit a pixel; otherwise the UI is manualHeight units high on any screen.
public class UIRoot : MonoBehaviour
{
  public bool automatic = true;
  public int manualHeight = 720;

  // Units per screen pixel for the UI that go is in.
  public static float GetPixelSizeAdjustment(GameObject go)
  {
    UIRoot root = NGUITools.FindInParents<UIRoot>(go);
    if (root == null || root.automatic) return 1f;
    return (float)root.manualHeight / Mathf.Max(2, Screen.height);
  }
}

// An anchor's offset from its point, as a part of the container's size (kept; nothing is laid out against a screen).
public class UIAnchor : MonoBehaviour
{
  public Vector2 relativeOffset = Vector2.zero;
}
