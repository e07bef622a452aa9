// Stand-in for NGUI's UIPanel, UIDraggablePanel, UIDragPanelContents, SpringPanel and UICenterOnChild (NGUI 2.x), for the console port.
using System;
using UnityEngine;

// Holds the widgets below it: an alpha for all of them and a clip rectangle (centre x, y and size z, w in local units).
public class UIPanel : MonoBehaviour
{
  public Vector4 clipRange;
  [SerializeField] float m_alpha = 1f;

  public float alpha
  {
    get { return m_alpha; }
    set { float v = Mathf.Clamp(value, 0f, 1f); if (m_alpha != v) { m_alpha = v; Refresh(); } }
  }

  // Marks every widget below the panel for rebuilding.
  public void Refresh() { foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.MarkAsChanged(); }
}

// Scrolls its children inside the panel's clip rectangle: moving the content moves the clip the other way.
public class UIDraggablePanel : MonoBehaviour
{
  public Vector3 scale = Vector3.one;
  public Vector2 relativePositionOnReset = Vector2.zero;

  public UIPanel panel { get { return GetComponent<UIPanel>(); } }

  // Brings the content to relativePositionOnReset (0,0 = top left edge of the content in view).
  public void ResetPosition() { SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y); }

  void SetDragAmount(float x, float y)
  {
    UIPanel p = panel;
    if (p == null) return;
    SpringPanel sp = GetComponent<SpringPanel>();
    if (sp != null) sp.enabled = false;
    Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
    if (b.min.x == b.max.x || b.min.y == b.max.y) return;
    Vector4 cr = p.clipRange;
    float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
    float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x), oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);
    Vector3 pos = transform.localPosition;
    if (scale.x != 0f) { pos.x += cr.x - ox; cr.x = ox; }
    if (scale.y != 0f) { pos.y += cr.y - oy; cr.y = oy; }
    transform.localPosition = pos;
    p.clipRange = cr;
  }

  void MoveRelative(Vector3 relative)
  {
    transform.localPosition += relative;
    UIPanel p = panel;
    if (p == null) return;
    Vector4 cr = p.clipRange;
    cr.x -= relative.x; cr.y -= relative.y;
    p.clipRange = cr;
  }

  // Moves the content by an offset given in world space.
  public void MoveAbsolute(Vector3 absolute) { MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero)); }

  // A drag on the content, along the axes the panel scrolls on.
  internal void Drag(Vector2 delta) { MoveRelative(new Vector3(delta.x * scale.x, delta.y * scale.y, 0f)); }
}

// Passes drags on a list item to the draggable panel it belongs to.
public class UIDragPanelContents : MonoBehaviour
{
  UIDraggablePanel m_draggablePanel;

  public UIDraggablePanel draggablePanel { get { return m_draggablePanel; } set { m_draggablePanel = value; } }

  void Start() { if (m_draggablePanel == null) m_draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject); }

  void OnDrag(Vector2 delta) { if (enabled && m_draggablePanel != null) m_draggablePanel.Drag(delta); }
}

// Springs a panel's position to a target over the frames, shifting its clip rectangle with it.
public class SpringPanel : MonoBehaviour
{
  Vector3 m_target;
  float m_strength = 10f;
  float m_threshold;

  void Update()
  {
    Vector3 before = transform.localPosition;
    Vector3 after = before + (m_target - before) * NGUIMath.SpringLerp(m_strength, Time.unscaledDeltaTime);
    if (m_threshold >= Vector3.Distance(m_target, after)) { after = m_target; enabled = false; }
    transform.localPosition = after;
    UIPanel p = GetComponent<UIPanel>();
    if (p != null) { Vector4 cr = p.clipRange; cr.x -= after.x - before.x; cr.y -= after.y - before.y; p.clipRange = cr; }
  }

  public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
  {
    SpringPanel sp = go.GetComponent<SpringPanel>();
    if (sp == null) sp = go.AddComponent<SpringPanel>();
    sp.m_target = pos;
    sp.m_strength = strength;
    if (!sp.enabled) sp.enabled = true;
    sp.m_threshold = Vector3.Distance(pos, go.transform.localPosition) * 0.005f;
    return sp;
  }
}

// Springs the draggable panel above it so that the child nearest the view's centre comes to the centre.
public class UICenterOnChild : MonoBehaviour
{
  const float c_springStrength = 8f;

  public void Recenter()
  {
    UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    if (drag == null || drag.panel == null) return;
    Transform dt = drag.transform;
    Vector4 clip = drag.panel.clipRange;
    Vector3 center = dt.TransformPoint(new Vector3(clip.x, clip.y, 0f));
    Transform closest = null;
    float min = float.MaxValue;
    foreach (Transform t in transform)
    {
      if (!t.gameObject.activeInHierarchy) continue;
      float d = Vector3.Distance(t.position, center);
      if (d < min) { min = d; closest = t; }
    }
    if (closest == null) return;
    Vector3 offset = dt.InverseTransformPoint(closest.position) - dt.InverseTransformPoint(center);
    if (drag.scale.x == 0f) offset.x = 0f;
    if (drag.scale.y == 0f) offset.y = 0f;
    offset.z = 0f;
    SpringPanel.Begin(drag.gameObject, dt.localPosition - offset, c_springStrength);
  }
}
