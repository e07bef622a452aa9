// Stand-in for Unity's rendering, animation and physics components (they hold their data and draw nothing), for the console port.
using System.Collections.Generic;

namespace UnityEngine
{
  public class Mesh : Object
  {
    public Vector3[] vertices = new Vector3[0];
    public Vector3[] normals = new Vector3[0];
    public Vector2[] uv = new Vector2[0];
    public Color[] colors = new Color[0];
    public int[] triangles = new int[0];
    public Bounds bounds;
    public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
    public void RecalculateBounds()
    {
      if (vertices.Length == 0) { bounds = new Bounds(); return; }
      bounds = new Bounds(vertices[0], Vector3.zero);
      foreach (Vector3 v in vertices) bounds.Encapsulate(v);
    }
  }

  public class Texture : Object { public int width, height; }
  public class Texture2D : Texture
  {
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
  }

  public class Shader : Object { }

  public class Material : Object
  {
    readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
    readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
    public Material() { }
    public Material(Material source)
    {
      name = source.name;
      foreach (var kv in source.m_colors) m_colors[kv.Key] = kv.Value;
      foreach (var kv in source.m_textures) m_textures[kv.Key] = kv.Value;
    }
    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
    public void SetColor(string property, Color c) { m_colors[property] = c; }
    public Color GetColor(string property) { return m_colors.TryGetValue(property, out Color c) ? c : Color.white; }
    public void SetTexture(string property, Texture t) { m_textures[property] = t; }
    public Texture GetTexture(string property) { return m_textures.TryGetValue(property, out Texture t) ? t : null; }
    /// A property exists once a color or texture was set under it.
    public bool HasProperty(string property) { return m_colors.ContainsKey(property) || m_textures.ContainsKey(property); }
  }

  public class Renderer : Component
  {
    public bool enabled = true;
    Material m_material;
    public Material sharedMaterial;
    /// Like Unity, reading material gives this renderer its own copy of the shared one.
    public Material material
    {
      get { if (m_material == null) m_material = sharedMaterial != null ? new Material(sharedMaterial) : new Material(); return m_material; }
      set { m_material = value; }
    }
  }
  public class MeshRenderer : Renderer { }
  public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
  public class ParticleSystemRenderer : Renderer { public float lengthScale = 2f; }
  /// <summary>
  /// Here mesh and sharedMesh are one field, whereas Unity's mesh getter gives the filter its own
  /// copy of the shared mesh.
  /// </summary>
  public class MeshFilter : Component { public Mesh mesh; public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }

  public class Collider : Component { public bool enabled = true; }
  public class BoxCollider : Collider { public Vector3 center = Vector3.zero; public Vector3 size = Vector3.one; }
  public class Rigidbody : Component
  {
    public bool useGravity;
    public bool isKinematic;
    public bool detectCollisions = true;
    public Vector3 velocity;
    /// The sum of the torques added.
    public Vector3 torque { get; private set; }
    public void AddTorque(Vector3 t) { torque += t; }
    public void AddTorque(float x, float y, float z) { AddTorque(new Vector3(x, y, z)); }
  }

  public class Camera : Behaviour
  {
    /// <summary>
    /// Returns any active camera found, whereas Unity returns the first enabled camera tagged
    /// MainCamera.
    /// </summary>
    public static Camera main { get { return FindObjectOfType<Camera>(); } }
    public float orthographicSize = 1f;
    /// Projects as a top-down orthographic camera centred on its position, in pixels of Screen.
    public Vector3 WorldToScreenPoint(Vector3 p)
    {
      Vector3 rel = Quaternion.Inverse(transform.rotation) * (p - transform.position);
      float pixelsPerUnit = Screen.height / (2f * orthographicSize);
      return new Vector3(Screen.width / 2f + rel.x * pixelsPerUnit, Screen.height / 2f + rel.y * pixelsPerUnit, rel.z);
    }
  }

  public class Animation : Behaviour
  {
    public string clip = "";
    public string playing { get; private set; }
    public bool isPlaying { get { return playing != null; } }
    public bool Play() { return Play(clip); }
    /// <summary>
    /// Always returns true and plays until Stop; Unity returns false when no clip has that name and
    /// ends a clip that does not loop.
    /// </summary>
    public bool Play(string name) { playing = name; return true; }
    public void Stop() { playing = null; }
  }

  /// Plays from Play(), or from when its object wakes when playOnAwake: for its duration, or until Stop when it loops.
  /// Emits and draws nothing.
  public class ParticleSystem : Component
  {
    public bool playOnAwake = true;
    public bool loop = true;
    public float duration = 5f;
    float m_startTime = -1f;
    public bool isPlaying { get { return m_startTime >= 0f && (loop || Time.time < m_startTime + duration); } }
    /// <summary>
    /// Not advanced while playing here, unlike Unity's, which grows as the system plays.
    /// </summary>
    public float time;
    public void Play() { m_startTime = Time.time; time = 0f; }
    public void Stop() { m_startTime = -1f; }
    public void Clear() { time = 0f; }
  }
}
