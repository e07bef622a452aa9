// Stand-in for NGUI's UIPopupList (NGUI 2.x, with the game's backgroundWidth and ClosePopup), for the console port.
using System.Collections.Generic;
using UnityEngine;

// A drop-down: a click opens the list of items beside it (a background sprite and one label per item);
// pressing an item selects it and closes the list. A new selection shows on textLabel and is sent
// (functionName, with the selection) to eventReceiver.
public class UIPopupList : MonoBehaviour
{
  const float c_itemHeight = 24f;

  public List<string> items = new List<string>();
  public string functionName = "OnSelectionChange";
  // The game's addition: the width of the open list's background (0: as wide as the widest item).
  public float backgroundWidth;
  [SerializeField] string m_selection = "";
  GameObject m_eventReceiver;
  UILabel m_textLabel;
  GameObject m_child;

  public GameObject eventReceiver { get { return m_eventReceiver; } set { m_eventReceiver = value; } }
  public UILabel textLabel { get { return m_textLabel; } set { m_textLabel = value; } }
  public bool isOpen { get { return m_child != null; } }

  public string selection
  {
    get { return m_selection; }
    set
    {
      if (m_selection == value) return;
      m_selection = value;
      if (m_textLabel != null) m_textLabel.text = value;
      if (m_eventReceiver != null && !string.IsNullOrEmpty(functionName))
        m_eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
    }
  }

  void OnClick()
  {
    if (m_child == null && items.Count > 0) Open();
    else ClosePopup();
  }

  void Open()
  {
    m_child = new GameObject("Drop-down List");
    m_child.transform.SetParent(transform.parent, false);
    m_child.transform.localPosition = transform.localPosition;
    var background = new GameObject("Background");
    background.transform.SetParent(m_child.transform, false);
    background.AddComponent<UISprite>();
    float width = 0f;
    for (int i = 0; i < items.Count; i++)
    {
      var go = new GameObject(items[i]);
      go.transform.SetParent(m_child.transform, false);
      go.transform.localPosition = new Vector3(0f, -c_itemHeight * (i + 1), -1f);
      go.transform.localScale = new Vector3(c_itemHeight, c_itemHeight, 1f);
      UILabel label = go.AddComponent<UILabel>();
      label.text = items[i];
      width = Mathf.Max(width, label.relativeSize.x * c_itemHeight);
      go.AddComponent<BoxCollider>();
      Item item = go.AddComponent<Item>();
      item.m_list = this;
      item.m_value = items[i];
    }
    background.transform.localPosition = new Vector3(0f, -c_itemHeight * (items.Count + 1) * 0.5f, 0f);
    background.transform.localScale = new Vector3(backgroundWidth > 0f ? backgroundWidth : width, c_itemHeight * items.Count, 1f);
  }

  // The game's addition: closes the open list (nothing happens when it is closed).
  public void ClosePopup()
  {
    if (m_child == null) return;
    Destroy(m_child);
    m_child = null;
  }

  // An item of the open list: pressing it selects its value.
  class Item : MonoBehaviour
  {
    internal UIPopupList m_list;
    internal string m_value;

    void OnPress(bool pressed)
    {
      if (!pressed || m_list == null) return;
      m_list.selection = m_value;
      m_list.ClosePopup();
    }
  }
}
