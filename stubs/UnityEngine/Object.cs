// Stand-in for Unity's UnityEngine.Object, for the console port.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Object
  {
    static int s_nextId;
    readonly int m_id = ++s_nextId;
    string m_name = "";
    internal bool m_destroyed;

    public virtual string name { get { return m_name; } set { m_name = value; } }
    public int GetInstanceID() { return m_id; }
    public override string ToString() { return name + " (" + GetType().Name + ")"; }

    public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
    public static bool operator ==(Object a, Object b)
    {
      bool aNull = ReferenceEquals(a, null) || a.m_destroyed, bNull = ReferenceEquals(b, null) || b.m_destroyed;
      if (aNull || bNull) return aNull && bNull;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && m_destroyed); }
    public override int GetHashCode() { return m_id; }

    public static void Destroy(Object obj) { Destroy(obj, 0f); }
    public static void Destroy(Object obj, float t)
    {
      if (!obj) return;
      if (t <= 0f) Engine.QueueDestroy(obj);
      else Engine.After(t, () => Engine.QueueDestroy(obj));
    }
    public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
    /// <summary>
    /// Does nothing in this stub, whereas Unity keeps the object alive across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object obj) { }

    public static Object Instantiate(Object original) { return Engine.Clone(original, null); }
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
      Object copy = Engine.Clone(original, null);
      Transform t = copy is GameObject g ? g.transform : ((Component)copy).transform;
      t.position = position; t.rotation = rotation;
      return copy;
    }
    public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }

    public static Object FindObjectOfType(Type type) { return Engine.AllComponents().FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy); }
    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    public static Object[] FindObjectsOfType(Type type) { return Engine.AllComponents().Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToArray(); }
    public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
  }

  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
  /// <summary>
  /// Only two of Unity's HideFlags values are defined in this stub; Unity has more, such as
  /// DontSave and HideInHierarchy.
  /// </summary>
  public enum HideFlags { None, HideAndDontSave = 61 }
}
