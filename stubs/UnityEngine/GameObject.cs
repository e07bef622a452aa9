// Stand-in for Unity's GameObject, for the console port.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public sealed class GameObject : Object
  {
    internal readonly List<Component> m_components = new List<Component>();
    internal bool m_activeSelf = true;
    Transform m_transform;

    /// <summary>
    /// Any string is kept as a tag here, while Unity throws a UnityException when a tag that is not
    /// defined in the project's tag list is set.
    /// </summary>
    public string tag = "Untagged";
    public int layer;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, new Type[0]) { }
    public GameObject(string name, params Type[] components)
    {
      this.name = name;
      m_transform = new Transform();
      m_transform.m_gameObject = this;
      m_components.Add(m_transform);
      Engine.Register(this);
      foreach (Type t in components) AddComponent(t);
    }

    public Transform transform { get { return m_transform; } }
    public Renderer renderer { get { return GetComponent<Renderer>(); } }
    public GameObject gameObject { get { return this; } }
    public bool activeSelf { get { return m_activeSelf; } }
    public bool activeInHierarchy { get { return m_activeSelf && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }
    public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

    public void SetActive(bool value)
    {
      if (m_activeSelf == value) return;
      bool was = activeInHierarchy;
      m_activeSelf = value;
      if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
    }
    public void SetActiveRecursively(bool value) { foreach (Transform t in m_transform.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(value); }
    public bool CompareTag(string t) { return tag == t; }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    public Component AddComponent(Type type)
    {
      var c = (Component)Activator.CreateInstance(type, true);
      c.m_gameObject = this;
      m_components.Add(c);
      Engine.Added(c);
      return c;
    }

    public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c)); }
    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
    public Component GetComponent(string type) { return m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type); }
    public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray(); }
    public Component[] GetComponents(Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
    public T GetComponentInChildren<T>() { return m_transform.GetComponentInChildren<T>(); }
    public T[] GetComponentsInChildren<T>() { return m_transform.GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_transform.GetComponentsInChildren<T>(includeInactive); }
    public T GetComponentInParent<T>() { return m_transform.GetComponentInParent<T>(); }

    public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
    public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
    public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
    public void SendMessage(string method, object value, SendMessageOptions options)
    {
      if (!Engine.Send(this, method, value) && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + method + " has no receiver on " + name);
    }
    public void BroadcastMessage(string method) { BroadcastMessage(method, null, SendMessageOptions.RequireReceiver); }
    public void BroadcastMessage(string method, object value) { BroadcastMessage(method, value, SendMessageOptions.RequireReceiver); }
    public void BroadcastMessage(string method, SendMessageOptions options) { BroadcastMessage(method, null, options); }
    public void BroadcastMessage(string method, object value, SendMessageOptions options)
    {
      bool any = false;
      foreach (Transform t in m_transform.GetComponentsInChildren<Transform>(false)) any |= Engine.Send(t.gameObject, method, value);
      if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + method + " has no receiver on " + name);
    }
    /// <summary>
    /// The options are ignored and a missing receiver is never reported, unlike SendMessage above
    /// and unlike Unity, which logs an error for RequireReceiver.
    /// </summary>
    public void SendMessageUpwards(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
      for (Transform t = m_transform; t != null; t = t.parent) Engine.Send(t.gameObject, method, value);
    }

    public static GameObject Find(string path) { return Engine.FindByPath(path); }
    public static GameObject FindWithTag(string tag) { return Engine.AllObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
    public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
    public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
      var go = new GameObject(type.ToString());
      // Every primitive gets an empty Mesh and a BoxCollider here, while Unity gives each shape
      // its own mesh and a fitting collider, such as a SphereCollider for a sphere.
      go.AddComponent<MeshFilter>().mesh = new Mesh();
      go.AddComponent<MeshRenderer>();
      go.AddComponent<BoxCollider>();
      return go;
    }
  }

  public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
