// Stand-in for NGUI's UIButtonMessage (NGUI 2.x), for the console port.
using UnityEngine;

// Wires a button to a handler: on its trigger it sends functionName, with the button's object as the
// argument, to target (the button's own object when none is set). The game's many On...Clicked handlers
// are reached this way.
public class UIButtonMessage : MonoBehaviour
{
  public enum Trigger { OnClick, OnPress, OnRelease }

  public string functionName = "";
  public Trigger trigger = Trigger.OnClick;
  [SerializeField] GameObject m_target;

  public GameObject target { get { return m_target; } set { m_target = value; } }

  void OnPress(bool pressed)
  {
    if (enabled && ((pressed && trigger == Trigger.OnPress) || (!pressed && trigger == Trigger.OnRelease))) Send();
  }

  void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }

  void Send()
  {
    if (string.IsNullOrEmpty(functionName)) return;
    GameObject to = m_target != null ? m_target : gameObject;
    to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
  }
}
