// Stand-in for NGUI's NGUITools and NGUIMath (NGUI 2.x), for the console port.
using System;
using UnityEngine;

public static class NGUITools
{
  // The component on the object itself or the nearest of its parents.
  public static T FindInParents<T>(GameObject go) where T : Component
  {
    if (go == null) return null;
    for (Transform t = go.transform; t != null; t = t.parent)
    {
      T comp = t.gameObject.GetComponent<T>();
      if (comp != null) return comp;
    }
    return null;
  }

  // The object's hierarchy changed (children added, moved or removed): its widgets are rebuilt.
  public static void MarkParentAsChanged(GameObject go)
  {
    foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) w.MarkAsChanged();
  }
}

public static class NGUIMath
{
  // 0xRRGGBBAA to a colour.
  public static Color IntToColor(int val)
  {
    const float inv = 1f / 255f;
    return new Color(inv * ((val >> 24) & 0xFF), inv * ((val >> 16) & 0xFF), inv * ((val >> 8) & 0xFF), inv * (val & 0xFF));
  }

  public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

  // The box around the active widgets under child, in root's local space.
  public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
  {
    UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
    if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
    bool first = true;
    Bounds b = new Bounds(Vector3.zero, Vector3.zero);
    foreach (UIWidget w in widgets)
    {
      Vector2 half = w.relativeSize * 0.5f;
      for (int i = 0; i < 4; i++)
      {
        Vector3 corner = new Vector3(i % 2 == 0 ? -half.x : half.x, i < 2 ? -half.y : half.y, 0f);
        Vector3 v = root.InverseTransformPoint(w.transform.TransformPoint(corner));
        if (first) { b = new Bounds(v, Vector3.zero); first = false; }
        else b.Encapsulate(v);
      }
    }
    return b;
  }

  // How far a spring of this strength closes the gap in deltaTime seconds (0..1), stepped per millisecond as NGUI does.
  internal static float SpringLerp(float strength, float deltaTime)
  {
    if (deltaTime > 1f) deltaTime = 1f;
    int ms = (int)Math.Round(deltaTime * 1000f);
    float step = 0.001f * strength, cumulative = 0f;
    for (int i = 0; i < ms; i++) cumulative = Mathf.Lerp(cumulative, 1f, step);
    return cumulative;
  }
}
