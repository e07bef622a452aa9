// Stand-in for Unity's Transform, for the console port.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Transform : Component, IEnumerable
  {
    Transform m_parent;
    internal readonly List<Transform> m_children = new List<Transform>();

    public Vector3 localPosition = Vector3.zero;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent
    {
      get { return m_parent; }
      set { SetParent(value, true); }
    }
    public void SetParent(Transform p) { SetParent(p, true); }
    public void SetParent(Transform p, bool worldPositionStays)
    {
      if (p == m_parent) return;
      Vector3 pos = position; Quaternion rot = rotation;
      bool was = gameObject.activeInHierarchy;
      if (m_parent != null) m_parent.m_children.Remove(this); else Engine.Unroot(gameObject);
      m_parent = p;
      if (p != null) p.m_children.Add(this); else Engine.Root(gameObject);
      // Only position and rotation are kept here; Unity with worldPositionStays also changes
      // localScale to keep the world scale.
      if (worldPositionStays) { position = pos; rotation = rot; }
      if (was != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !was);
    }

    public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
    public int childCount { get { return m_children.Count; } }
    public Transform GetChild(int index) { return m_children[index]; }
    public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }
    public void DetachChildren() { foreach (Transform c in m_children.ToList()) c.parent = null; }
    public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
    /// <summary>
    /// A root gives 0 here, whereas Unity gives its index among the scene's root objects.
    /// </summary>
    public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.m_children.IndexOf(this); }

    public Transform Find(string path)
    {
      Transform t = this;
      foreach (string part in path.Split('/'))
      {
        t = t.m_children.FirstOrDefault(c => c.name == part && !c.m_destroyed);
        if (t == null) return null;
      }
      return t;
    }
    public Transform FindChild(string path) { return Find(path); }

    public Vector3 position
    {
      get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
      set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
    }
    public Quaternion rotation
    {
      get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
      set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
    }
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 lossyScale { get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); } }
    public Vector3 forward { get { return rotation * Vector3.forward; } }
    public Vector3 right { get { return rotation * Vector3.right; } }
    public Vector3 up { get { return rotation * Vector3.up; } }

    public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
      Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
      return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
    }
    public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
    public void Translate(Vector3 d) { localPosition += localRotation * d; }
    public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
    public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
    public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
    public void LookAt(Transform target) { LookAt(target.position); }
    public void LookAt(Vector3 target)
    {
      Vector3 d = target - position;
      if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
    }

    public new T GetComponentInChildren<T>()
    {
      foreach (Transform t in Walk(this, false)) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
      return default(T);
    }
    public new T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      return Walk(this, includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
    }
    public new T GetComponentInParent<T>()
    {
      for (Transform t = this; t != null; t = t.m_parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
      return default(T);
    }
    internal static IEnumerable<Transform> Walk(Transform t, bool includeInactive)
    {
      if (t.m_destroyed || (!includeInactive && !t.gameObject.activeInHierarchy)) yield break;
      yield return t;
      foreach (Transform c in t.m_children.ToList())
        foreach (Transform d in Walk(c, includeInactive)) yield return d;
    }
  }
}
