// Stand-in for NGUI's UIButton, UICheckbox, UISlider, UIScrollBar and UIInput (NGUI 2.x), for the console port.
using UnityEngine;

// isEnabled switches the button's collider, so a disabled button takes no touches (see UICamera).
public class UIButton : MonoBehaviour
{
  [SerializeField] bool m_isEnabled = true;

  public bool isEnabled
  {
    get { Collider col = GetComponent<Collider>(); return col != null ? col.enabled : m_isEnabled; }
    set
    {
      m_isEnabled = value;
      Collider col = GetComponent<Collider>();
      if (col != null) col.enabled = value;
    }
  }
}

// A check box; with a radioButtonRoot it is one option of the group of check boxes under that root.
// A change of state sends functionName with the state to eventReceiver;
// the state it has when it starts is announced the same way.
public class UICheckbox : MonoBehaviour
{
  [SerializeField] bool m_checked;
  public string functionName = "OnActivate";
  GameObject m_eventReceiver;
  Transform m_radioButtonRoot;
  bool m_started;

  public GameObject eventReceiver { get { return m_eventReceiver; } set { m_eventReceiver = value; } }
  public Transform radioButtonRoot { get { return m_radioButtonRoot; } set { m_radioButtonRoot = value; } }

  // An option of a group cannot be unchecked by itself: checking another one does it.
  public bool isChecked
  {
    get { return m_checked; }
    set { if (m_radioButtonRoot == null || value || !m_started) Set(value); }
  }

  void Start()
  {
    bool state = m_checked;
    m_checked = !state;
    m_started = true;
    Set(state);
  }

  void OnClick() { if (enabled) isChecked = !isChecked; }

  void Set(bool state)
  {
    if (!m_started) { m_checked = state; return; }
    if (m_checked == state) return;
    if (m_radioButtonRoot != null && state)
      foreach (UICheckbox cb in m_radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
        if (cb != this && cb.m_radioButtonRoot == m_radioButtonRoot) cb.Set(false);
    m_checked = state;
    if (m_eventReceiver != null && !string.IsNullOrEmpty(functionName))
      m_eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
  }
}

public class UISlider : MonoBehaviour
{
  [SerializeField] float m_value = 1f;

  // The fill of the slider, 0..1.
  public float sliderValue { get { return m_value; } set { m_value = Mathf.Clamp(value, 0f, 1f); } }
}

public class UIScrollBar : MonoBehaviour
{
  public delegate void OnScrollBarChange(UIScrollBar sb);

  [SerializeField] float m_scroll;
  public OnScrollBarChange onChange;

  // Position of the bar, 0 (top/left) .. 1; a change calls onChange.
  public float scrollValue
  {
    get { return m_scroll; }
    set
    {
      float v = Mathf.Clamp(value, 0f, 1f);
      if (m_scroll == v) return;
      m_scroll = v;
      if (onChange != null) onChange(this);
    }
  }
}

// A text field; its text shows on the label below it.
public class UIInput : MonoBehaviour
{
  [SerializeField] string m_text = "";

  public string text
  {
    get { return m_text; }
    set
    {
      m_text = value ?? "";
      UILabel label = GetComponentInChildren<UILabel>();
      if (label != null) label.text = m_text;
    }
  }
}
