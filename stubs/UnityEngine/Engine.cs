// Stand-in for the Unity player itself (scene loading, messages, the player loop), for the console port.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public static class Engine
  {
    static readonly List<GameObject> s_objects = new List<GameObject>();
    static readonly List<GameObject> s_roots = new List<GameObject>();
    static readonly List<Component> s_components = new List<Component>();
    static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
    static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
    static readonly List<KeyValuePair<float, Action>> s_timers = new List<KeyValuePair<float, Action>>();
    static readonly List<Object> s_destroyQueue = new List<Object>();
    static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
    static List<Component> s_deferred;

    class InvokeEntry { public MonoBehaviour owner; public string name; public float time, repeat; }

    public static IEnumerable<GameObject> Roots { get { return s_roots.Where(g => !g.m_destroyed).ToList(); } }
    internal static IEnumerable<GameObject> AllObjects() { return s_objects.Where(g => !g.m_destroyed).ToList(); }
    internal static IEnumerable<Component> AllComponents() { return s_components.Where(c => !c.m_destroyed).ToList(); }

    internal static void Register(GameObject go) { s_objects.Add(go); s_roots.Add(go); }
    internal static void Root(GameObject go) { if (!s_roots.Contains(go)) s_roots.Add(go); }
    internal static void Unroot(GameObject go) { s_roots.Remove(go); }

    // ---- scene loading -------------------------------------------------------------------
    /// Builds a scene as Unity loads one: Awake/OnEnable wait until the build is done, null serialized
    /// references get blank placeholders, then every active object is awoken and enabled.
    public static void LoadScene(Action build)
    {
      List<Component> outer = s_deferred;
      s_deferred = new List<Component>();
      try
      {
        build();
        for (int i = 0; i < s_deferred.Count; i++) FillPlaceholders(s_deferred[i]);
      }
      finally
      {
        List<Component> loaded = s_deferred;
        s_deferred = outer;
        foreach (Component c in loaded) if (!c.m_destroyed && c.gameObject.activeInHierarchy) Wake(c);
      }
    }

    internal static void Added(Component c)
    {
      s_components.Add(c);
      if (s_deferred != null) s_deferred.Add(c);
      else if (c.gameObject.activeInHierarchy) Wake(c);
    }

    static void Wake(Component c)
    {
      if (!c.m_awoken)
      {
        c.m_awoken = true;
        Call(c, "Awake");
        if (c is ParticleSystem ps && ps.playOnAwake) ps.Play();
      }
      if (c is Behaviour b && b.enabled && !c.m_destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
    }

    internal static void ActivationChanged(GameObject go, bool nowActive)
    {
      if (s_deferred != null) return;
      foreach (Component c in Subtree(go.transform).SelectMany(t => t.gameObject.m_components).ToList())
      {
        if (c.m_destroyed) continue;
        if (nowActive) Wake(c);
        else
        {
          if (c is Behaviour b && b.enabled && c.m_awoken) Call(c, "OnDisable");
          if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
        }
      }
    }

    // the objects whose active state follows go's: go and the children that are active themselves
    static IEnumerable<Transform> Subtree(Transform t)
    {
      yield return t;
      foreach (Transform c in t.m_children.ToList())
        if (c.gameObject.m_activeSelf) foreach (Transform d in Subtree(c)) yield return d;
    }

    static bool IsSerialized(FieldInfo f)
    {
      if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
      if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
      return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
    }

    static IEnumerable<FieldInfo> SerializedFields(Type t)
    {
      for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (IsSerialized(f)) yield return f;
    }

    static void FillPlaceholders(Component c)
    {
      if (c is Transform) return;
      foreach (FieldInfo f in SerializedFields(c.GetType()))
      {
        if (f.GetValue(c) != null) continue;
        Type ft = f.FieldType;
        // Unity leaves a null object reference null on load, but this stub builds a child named
        // after the field and puts the needed GameObject, Transform or new component in it.
        // LoadScene's loop re-reads s_deferred.Count, so those new components get placeholders
        // too. The ancestor check below stops a type that refers to its own type from nesting
        // children without end.
        if (ft == typeof(GameObject) || ft == typeof(Transform))
        {
          GameObject child = new GameObject(f.Name);
          child.transform.SetParent(c.transform, false);
          f.SetValue(c, ft == typeof(GameObject) ? (object)child : child.transform);
        }
        else if (typeof(Component).IsAssignableFrom(ft))
        {
          if (ft.IsAbstract || ft.IsGenericTypeDefinition) continue;
          bool loop = false;
          for (Transform t = c.transform; t != null && !loop; t = t.parent) loop = t.gameObject.GetComponent(ft) != null;
          if (loop) continue;
          GameObject child = new GameObject(f.Name);
          child.transform.SetParent(c.transform, false);
          f.SetValue(c, child.AddComponent(ft));
        }
        else f.SetValue(c, PlainDefault(ft, 0));
      }
    }

    static object PlainDefault(Type ft, int depth)
    {
      if (ft == typeof(string)) return "";
      if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
      if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
      // Nested serializable class instances are built four levels deep here (depth 0 to 3) and
      // left null below that, while Unity's serializer goes down to ten levels.
      if (depth > 3 || ft.IsAbstract || ft.IsInterface || typeof(Object).IsAssignableFrom(ft) || !ft.IsClass) return null;
      if (!ft.IsDefined(typeof(SerializableAttribute), false) || ft.GetConstructor(Type.EmptyTypes) == null) return null;
      object o = Activator.CreateInstance(ft);
      foreach (FieldInfo f in SerializedFields(ft))
        if (f.GetValue(o) == null && !typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(o, PlainDefault(f.FieldType, depth + 1));
      return o;
    }

    // ---- messages ------------------------------------------------------------------------
    static MethodInfo Find(Type type, string method)
    {
      string key = type.FullName + ":" + method;
      if (s_methods.TryGetValue(key, out MethodInfo m)) return m;
      for (Type t = type; t != null && m == null; t = t.BaseType)
        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
             .Where(x => x.Name == method && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
      s_methods[key] = m;
      return m;
    }

    internal static object Invoke(Component target, string method, object value, out bool found)
    {
      MethodInfo m = Find(target.GetType(), method);
      found = m != null;
      if (m == null) return null;
      ParameterInfo[] ps = m.GetParameters();
      object[] args = ps.Length == 0 ? null : new[] { value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value };
      try { return m.Invoke(target, args); }
      catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
    }

    /// Calls a message method by name (any access level, base classes too); returns whether one was found.
    internal static bool Call(Component target, string method, object value = null)
    {
      if (!(target is MonoBehaviour mb) || target.m_destroyed) return false;
      object r = Invoke(target, method, value, out bool found);
      // Any message that returns an IEnumerator is started as a coroutine here, Update and
      // LateUpdate included, whereas Unity reports that Update cannot be a coroutine.
      if (r is IEnumerator e) StartCoroutine(mb, e, method);
      return found;
    }

    internal static bool Send(GameObject go, string method, object value)
    {
      bool any = false;
      foreach (Component c in go.m_components.ToList())
        if (!c.m_destroyed) any |= Call(c, method, value);
      return any;
    }

    // ---- coroutines and invokes -----------------------------------------------------------
    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
    {
      var co = new Coroutine { m_owner = owner, m_name = name, m_root = routine };
      co.m_stack.Push(routine);
      s_coroutines.Add(co);
      Advance(co);
      return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
    {
      foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == owner && which(c)).ToList()) { c.m_done = true; s_coroutines.Remove(c); }
    }

    static void Advance(Coroutine co)
    {
      co.m_waitingOn = null;
      while (!co.m_done)
      {
        IEnumerator top = co.m_stack.Peek();
        bool more;
        try { more = top.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); more = false; co.m_stack.Clear(); }
        if (!more)
        {
          if (co.m_stack.Count > 0) co.m_stack.Pop();
          if (co.m_stack.Count == 0) { co.m_done = true; s_coroutines.Remove(co); }
          continue;
        }
        object y = top.Current;
        if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
        if (y is WaitForSeconds w) co.m_wakeTime = Time.time + w.m_seconds;
        // A yielded AsyncOperation or any other unknown value resumes on the next frame here,
        // unlike Unity, which waits for an AsyncOperation to finish.
        co.m_waitingOn = y is WaitForSeconds || y is WaitForEndOfFrame || y is Coroutine ? y : (object)Time.frameCount;
        return;
      }
    }

    static bool Ready(Coroutine co, bool endOfFrame)
    {
      object w = co.m_waitingOn;
      if (w is WaitForEndOfFrame) return endOfFrame;
      if (endOfFrame) return false;
      if (w is Coroutine other) return other.m_done;
      if (w is int frame) return Time.frameCount > frame;
      return Time.time >= co.m_wakeTime;
    }

    static void RunCoroutines(bool endOfFrame)
    {
      foreach (Coroutine co in s_coroutines.ToList())
      {
        if (co.m_done) continue;
        if (!co.m_owner || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; s_coroutines.Remove(co); continue; }
        if (Ready(co, endOfFrame)) Advance(co);
      }
    }

    internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat)
    {
      s_invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + Math.Max(0f, time), repeat = repeat });
    }
    internal static void CancelInvoke(MonoBehaviour owner, string name) { s_invokes.RemoveAll(i => i.owner == owner && (name == null || i.name == name)); }
    internal static bool IsInvoking(MonoBehaviour owner, string name) { return s_invokes.Any(i => i.owner == owner && (name == null || i.name == name)); }

    internal static void After(float seconds, Action action) { s_timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }

    // ---- destroy -------------------------------------------------------------------------
    internal static void QueueDestroy(Object o) { if (!s_destroyQueue.Contains(o)) s_destroyQueue.Add(o); }

    internal static void DestroyNow(Object o)
    {
      if (o.m_destroyed) return;
      if (o is GameObject go)
      {
        // the subtree as it stands: its transforms are destroyed with the other components
        List<Transform> subtree = Transform.Walk(go.transform, true).ToList();
        foreach (Transform t in Enumerable.Reverse(subtree))
          foreach (Component c in t.gameObject.m_components.ToList()) DestroyComponent(c);
        foreach (Transform t in subtree) { t.gameObject.m_destroyed = true; s_objects.Remove(t.gameObject); }
        if (go.transform.parent != null) go.transform.parent.m_children.Remove(go.transform);
        s_roots.Remove(go);
      }
      else if (o is Transform tr) DestroyNow(tr.gameObject);
      else if (o is Component c) { DestroyComponent(c); c.gameObject.m_components.Remove(c); }
      else o.m_destroyed = true;
    }

    static void DestroyComponent(Component c)
    {
      if (c.m_destroyed) return;
      if (c is Behaviour b && b.enabled && c.m_awoken && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
      if (c.m_awoken) Call(c, "OnDestroy");
      if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
      c.m_destroyed = true;
      s_components.Remove(c);
    }

    // ---- instantiate ---------------------------------------------------------------------
    internal static Object Clone(Object original, Transform parent)
    {
      if (original is Material material) return new Material(material) { name = material.name + "(Clone)" };
      GameObject src = original is GameObject g ? g : ((Component)original).gameObject;
      var map = new Dictionary<Object, Object>();
      var made = new List<Component>();
      List<Component> outer = s_deferred;
      s_deferred = made;
      GameObject copy;
      try
      {
        copy = CopyObject(src, map);
        copy.name = src.name + "(Clone)";
        if (parent != null) copy.transform.SetParent(parent, false);
        foreach (KeyValuePair<Object, Object> pair in map.ToList())
          if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
      }
      finally { s_deferred = outer; }
      if (outer != null) outer.AddRange(made);
      else foreach (Component c in made) if (!c.m_destroyed && c.gameObject.activeInHierarchy) Wake(c);
      return map[original];
    }

    static GameObject CopyObject(GameObject src, Dictionary<Object, Object> map)
    {
      var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer };
      dst.m_activeSelf = src.m_activeSelf;
      map[src] = dst;
      map[src.transform] = dst.transform;
      dst.transform.localPosition = src.transform.localPosition;
      dst.transform.localRotation = src.transform.localRotation;
      dst.transform.localScale = src.transform.localScale;
      foreach (Component c in src.m_components)
      {
        if (c is Transform || c.m_destroyed) continue;
        Component n = dst.AddComponent(c.GetType());
        if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
        map[c] = n;
      }
      foreach (Transform child in src.transform.m_children)
        if (!child.m_destroyed) CopyObject(child.gameObject, map).transform.SetParent(dst.transform, false);
      return dst;
    }

    static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
    {
      foreach (FieldInfo f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
    }

    static object CopyValue(object v, Dictionary<Object, Object> map)
    {
      if (v == null) return null;
      if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
      Type t = v.GetType();
      if (v is Array a)
      {
        Array n = Array.CreateInstance(t.GetElementType(), a.Length);
        for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
        return n;
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        var n = (IList)Activator.CreateInstance(t);
        foreach (object e in (IList)v) n.Add(CopyValue(e, map));
        return n;
      }
      if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
      {
        object n = Activator.CreateInstance(t);
        CopyFields(v, n, map);
        return n;
      }
      return v;
    }

    // ---- lookup --------------------------------------------------------------------------
    /// Finds an active object by name, or by a path of names joined by '/' (a leading '/' means from a root).
    public static GameObject FindByPath(string path)
    {
      bool rooted = path.StartsWith("/");
      string[] parts = path.Trim('/').Split('/');
      IEnumerable<GameObject> starts = rooted ? s_roots : s_objects;
      foreach (GameObject g in starts.Where(x => !x.m_destroyed && x.name == parts[0] && x.activeInHierarchy).ToList())
      {
        Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
      }
      return null;
    }

    // ---- the player loop -----------------------------------------------------------------
    /// Runs one frame of the given length: Start, Update, timers, invokes, coroutines, LateUpdate, end of frame, destroys.
    public static void Step(float dt)
    {
      Time.Advance(dt);
      List<Component> all = s_components.ToList();
      // This loop never sends FixedUpdate, while Unity calls FixedUpdate on its fixed physics
      // timestep before Update.
      foreach (Component c in all)
        if (c is MonoBehaviour b && !c.m_destroyed && c.m_awoken && !c.m_started && b.isActiveAndEnabled) { c.m_started = true; Call(c, "Start"); }
      foreach (Component c in all)
        if (c is MonoBehaviour b && !c.m_destroyed && c.m_started && b.isActiveAndEnabled) Call(c, "Update");
      foreach (KeyValuePair<float, Action> t in s_timers.Where(t => t.Key <= Time.time).ToList()) { s_timers.Remove(t); t.Value(); }
      foreach (InvokeEntry i in s_invokes.Where(i => i.time <= Time.time).ToList())
      {
        if (!i.owner) { s_invokes.Remove(i); continue; }
        if (!i.owner.gameObject.activeInHierarchy) continue;
        if (i.repeat > 0f) i.time += i.repeat; else s_invokes.Remove(i);
        Call(i.owner, i.name);
      }
      RunCoroutines(false);
      foreach (Component c in all)
        if (c is MonoBehaviour b && !c.m_destroyed && c.m_started && b.isActiveAndEnabled) Call(c, "LateUpdate");
      RunCoroutines(true);
      foreach (Object o in s_destroyQueue.ToList()) { s_destroyQueue.Remove(o); DestroyNow(o); }
    }

    /// Runs frames at the given rate for that many seconds.
    public static void Run(float seconds, int framesPerSecond = 30)
    {
      int frames = Math.Max(1, (int)Math.Round(seconds * framesPerSecond));
      for (int i = 0; i < frames; i++) Step(1f / framesPerSecond);
    }

    /// The player is closing: as on a phone, the app is paused first; then every behaviour gets OnApplicationQuit,
    /// and the scene's objects are destroyed (OnDisable, OnDestroy).
    public static void Quit()
    {
      foreach (Component c in s_components.ToList()) if (!c.m_destroyed) Call(c, "OnApplicationPause", true);
      foreach (Component c in s_components.ToList()) if (!c.m_destroyed) Call(c, "OnApplicationQuit");
      foreach (GameObject g in s_roots.ToList()) DestroyNow(g);
    }

    /// Forgets every object, as a fresh start of the player (tests use it between scenes).
    public static void Reset()
    {
      foreach (GameObject g in s_roots.ToList()) DestroyNow(g);
      s_objects.Clear(); s_roots.Clear(); s_components.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_timers.Clear(); s_destroyQueue.Clear();
      Time.Reset();
      Input.Reset();
    }
  }
}
