// Stand-in for Unity's Component, Behaviour and MonoBehaviour, for the console port.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Component : Object
  {
    internal GameObject m_gameObject;
    internal bool m_awoken, m_started;

    /// <summary>
    /// Keeps returning the object after this component is destroyed, unlike Unity, which throws
    /// MissingReferenceException when a destroyed component is used.
    /// </summary>
    public GameObject gameObject { get { return m_gameObject; } }
    public Transform transform { get { return m_gameObject.transform; } }
    public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
    public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
    public bool CompareTag(string t) { return m_gameObject.tag == t; }

    public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
    public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
    public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
    public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
    public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
    public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

    public void SendMessage(string method) { m_gameObject.SendMessage(method); }
    public void SendMessage(string method, object value) { m_gameObject.SendMessage(method, value); }
    public void SendMessage(string method, object value, SendMessageOptions options) { m_gameObject.SendMessage(method, value, options); }
    public void BroadcastMessage(string method) { m_gameObject.BroadcastMessage(method); }
    public void BroadcastMessage(string method, object value) { m_gameObject.BroadcastMessage(method, value); }
    public void BroadcastMessage(string method, SendMessageOptions options) { m_gameObject.BroadcastMessage(method, null, options); }
    public void BroadcastMessage(string method, object value, SendMessageOptions options) { m_gameObject.BroadcastMessage(method, value, options); }
  }

  public class Behaviour : Component
  {
    bool m_enabled = true;
    public bool enabled
    {
      get { return m_enabled; }
      set
      {
        if (m_enabled == value) return;
        m_enabled = value;
        if (m_gameObject != null && m_gameObject.activeInHierarchy && m_awoken) Engine.Call(this, value ? "OnEnable" : "OnDisable");
      }
    }
    public bool isActiveAndEnabled { get { return m_enabled && m_gameObject.activeInHierarchy; } }
  }

  public class MonoBehaviour : Behaviour
  {
    public bool useGUILayout = true;

    /// <summary>
    /// Starts the coroutine and runs its first step even when the object is inactive, unlike Unity,
    /// which logs an error and starts nothing; Engine.RunCoroutines then drops such a coroutine on
    /// its next pass.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
    public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
    public Coroutine StartCoroutine(string methodName, object value)
    {
      var routine = (IEnumerator)Engine.Invoke(this, methodName, value, out bool found);
      if (!found) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started on " + name); return null; }
      return Engine.StartCoroutine(this, routine, methodName);
    }
    public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.m_name == methodName); }
    public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.m_root == routine); }
    public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
    public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

    public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
    public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
    public void CancelInvoke() { Engine.CancelInvoke(this, null); }
    public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
    public bool IsInvoking() { return Engine.IsInvoking(this, null); }
    public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }

    public static void print(object message) { Debug.Log(message); }
  }

  public class YieldInstruction { }
  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float m_seconds;
    public WaitForSeconds(float seconds) { m_seconds = seconds; }
  }
  public sealed class WaitForEndOfFrame : YieldInstruction { }
  /// <summary>
  /// Engine.Advance waits one frame for this, as for yield return null, while Unity resumes after
  /// the next physics step.
  /// </summary>
  public sealed class WaitForFixedUpdate : YieldInstruction { }
  public sealed class Coroutine : YieldInstruction
  {
    internal MonoBehaviour m_owner;
    internal string m_name;
    internal IEnumerator m_root;
    internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
    internal object m_waitingOn;
    internal float m_wakeTime;
    internal bool m_done;
  }
}
