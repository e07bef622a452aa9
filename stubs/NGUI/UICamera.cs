// Stand-in for NGUI's UICamera (NGUI 2.x, with the game's UIState and UI exception objects), for the console port.
using System.Collections.Generic;
using UnityEngine;

// Delivers touches to the UI. The host calls Press/Click/Drag with the object touched; the object gets
// OnPress/OnClick/OnDrag by SendMessage, with currentTouch set during the call. An object that a touch
// cannot hit gets nothing: an inactive one, one whose collider is off or whose UIButton is disabled, and,
// while the UI is disabled (State), any object that is not an exception object or below one.
public class UICamera : MonoBehaviour
{
  public enum UIState { UI_ENABLED, UI_HARD_DISABLED }

  public class MouseOrTouch
  {
    public GameObject current;
  }

  static readonly List<UICamera> s_list = new List<UICamera>();
  static readonly HashSet<GameObject> s_exceptionObjects = new HashSet<GameObject>();
  static readonly MouseOrTouch s_touch = new MouseOrTouch();
  static GameObject s_pressed;

  public static MouseOrTouch currentTouch;
  public static UIState State = UIState.UI_ENABLED;

  public bool allowMultiTouch = true;

  // The camera of the first UI camera: the one that handles events.
  public static Camera mainCamera { get { return s_list.Count > 0 ? s_list[0].GetComponent<Camera>() : null; } }

  void Awake() { s_list.Add(this); }
  void OnDestroy() { s_list.Remove(this); }

  // Objects that still take touches while the UI is disabled.
  public static void AddUIExceptionObject(GameObject go) { if (go != null) s_exceptionObjects.Add(go); }
  public static void RemoveUIExceptionObject(GameObject go) { s_exceptionObjects.Remove(go); }

  static bool IsException(GameObject go)
  {
    for (Transform t = go.transform; t != null; t = t.parent)
      if (s_exceptionObjects.Contains(t.gameObject)) return true;
    return false;
  }

  static bool CanReceive(GameObject go)
  {
    if (go == null || !go.activeInHierarchy) return false;
    Collider col = go.GetComponent<Collider>();
    if (col != null && !col.enabled) return false;
    UIButton button = go.GetComponent<UIButton>();
    if (button != null && !button.isEnabled) return false;
    return State == UIState.UI_ENABLED || IsException(go);
  }

  static void Notify(GameObject go, string message, object arg)
  {
    MouseOrTouch outer = currentTouch;
    currentTouch = s_touch;
    s_touch.current = go;
    try { go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver); }
    finally { currentTouch = outer; }
  }

  // A touch going down on go or coming up (the release goes to the object that was pressed). Returns whether it was delivered.
  public static bool Press(GameObject go, bool pressed)
  {
    bool release = !pressed && s_pressed == go && go;
    s_pressed = null;
    if (!release && !CanReceive(go)) return false;
    if (pressed) s_pressed = go;
    Notify(go, "OnPress", pressed);
    return true;
  }

  public static bool Click(GameObject go)
  {
    if (!CanReceive(go)) return false;
    Notify(go, "OnClick", null);
    return true;
  }

  public static bool Drag(GameObject go, Vector2 delta)
  {
    if (!(go && go == s_pressed) && !CanReceive(go)) return false;
    Notify(go, "OnDrag", delta);
    return true;
  }
}
