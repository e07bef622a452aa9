/*
 * Builds and updates the scene objects of a dungeon. DungeonPatchController turns one rectangle of
 * the layout into a textured, vertex-coloured terrain mesh and rebuilds all of it when a cube
 * changes. It also asks the mesh controller to refresh neighbours that lie in other patches.
 * DungeonShadowMeshController then rebuilds one shadow mesh for the whole layout after each such
 * change. Traps switched to static display are handed through the dungeon mesh controller to a
 * patch, whose Rebuild copies their child meshes into the terrain. The remaining behaviours tie
 * buildings, creatures, job timers and tags to game objects, either by polling their model each
 * frame or by reacting to its events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The atlas cell (8x8 atlas) a tile type draws with.
[Serializable]
public class TileTexture
{
    public DungeonTileType type;
    public int xCoord;
    public int yCoord;
}

// The terrain lighting the mesh colours its vertices with.
[Serializable]
public class LightingSettings
{
    public Color FloorColor = Color.white;
    public Color WallTopColor = Color.white;
    /// <summary>
    /// The default side colour is a mid grey, so with default settings the walls' sides come out
    /// darker than their white tops and the floor.
    /// </summary>
    public Color WallSideColor = new Color(0.6f, 0.6f, 0.6f, 1f);
}

// One rectangle of the terrain: a quad per floor cube, and for raised cubes a top quad plus a
// quad for every side that faces a flat neighbour. Rebuilt when a cube in it (or beside it) changes.
public class DungeonPatchController : MonoBehaviour
{
    /// <summary>
    /// Supplies the terrain material, the lighting, the tile UV map and UpdateCube, which refreshes
    /// cubes that belong to other patches.
    /// </summary>
    private DungeonMeshController m_meshController;
    private DungeonLayout m_layout;
    private DungeonShadowMeshController m_shadow;
    /// <summary>
    /// Patch origin and size in layout cells. Vertices are stored relative to (m_x, m_z), so a cube
    /// at (m_x, m_z) draws at local (0, 0).
    /// </summary>
    private int m_x, m_z, m_width, m_height;
    private Mesh m_mesh;
    /// <summary>
    /// Traps whose meshes are copied into this patch's mesh. Entries arrive only through
    /// UpdateTrapTriangles, which skips duplicates, and Rebuild skips destroyed or non-static ones.
    /// </summary>
    private readonly List<BuildingMeshController> m_traps = new List<BuildingMeshController>();

    public Mesh Mesh { get { return m_mesh; } }

    /// <summary>
    /// Must run once before any other call: it creates the mesh and components, stores the shadow
    /// controller that CubeStateChanged needs, and builds the first mesh.
    /// </summary>
    public void Initialize(DungeonMeshController meshController, DungeonLayout layout, int x, int z, int width, int height, DungeonShadowMeshController shadow)
    {
        m_meshController = meshController;
        m_layout = layout;
        m_x = x; m_z = z; m_width = width; m_height = height;
        m_shadow = shadow;
        m_mesh = new Mesh();
        gameObject.AddComponent<MeshFilter>().mesh = m_mesh;
        gameObject.AddComponent<MeshRenderer>().sharedMaterial = meshController.TerrainMaterial;
        Rebuild();
    }

    /// <summary>
    /// Flags the cube, optionally refreshes surrounding cubes that fall outside this patch, then
    /// rebuilds this patch and the whole shadow mesh. A change at a patch's edge can therefore
    /// alter the side faces in the next patch as well.
    /// </summary>
    public void CubeStateChanged(DungeonCube cube, bool updateNeighbors)
    {
        cube.VertexRebuildNeeded = true;
        if (updateNeighbors)
        {
            foreach (DungeonCube neighbor in m_layout.GetSurroundingCubes(cube.Position))
            {
                // Neighbours inside this patch need no separate call, because the Rebuild below
                // regenerates every cube in the rectangle.
                if (!Contains(neighbor.Position))
                    m_meshController.UpdateCube(neighbor);
            }
        }
        Rebuild();
        m_shadow.Rebuild();
    }

    public void UpdateTrapTriangles(BuildingMeshController bmc)
    {
        if (!m_traps.Contains(bmc))
            m_traps.Add(bmc);
        Rebuild();
    }

    private bool Contains(IntVector2 pos)
    {
        // The rectangle is half-open: with m_x = 16 and m_width = 16, columns 16 to 31 belong to
        // the patch and column 32 does not.
        return pos.x >= m_x && pos.y >= m_z && pos.x < m_x + m_width && pos.y < m_z + m_height;
    }

    private void Rebuild()
    {
        // Four parallel lists. Every vertex added also gets exactly one UV and one colour, so the
        // arrays handed to the mesh stay the same length.
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Color> colors = new List<Color>();
        List<int> triangles = new List<int>();
        // Without configured lighting, a default LightingSettings supplies the white and grey
        // colours above.
        LightingSettings light = m_meshController.LightingSettings ?? new LightingSettings();
        foreach (DungeonCube cube in m_layout.Area(new IntVector2(m_x, m_z), new IntVector2(m_width, m_height)))
        {
            Rect uv = TileUV(cube);
            // The cube's position relative to the patch origin; cube (18, 5) in a patch at (16, 0)
            // draws at x = 2, z = 5.
            float x = cube.Position.x - m_x, z = cube.Position.y - m_z;
            if (cube.IsFlat)
            {
                AddQuad(vertices, uvs, colors, triangles, new Vector3(x, 0, z), Vector3.right, Vector3.forward, uv, light.FloorColor);
            }
            else
            {
                // A raised cube has its top at height 1; each side quad is then added from the
                // ground up.
                AddQuad(vertices, uvs, colors, triangles, new Vector3(x, 1, z), Vector3.right, Vector3.forward, uv, light.WallTopColor);
                AddSide(cube, CubeFace.South, new IntVector2(0, -1), new Vector3(x, 0, z), Vector3.right, vertices, uvs, colors, triangles, uv, light);
                // Each side starts at a corner and runs along its edge so the quad faces outward.
                // The north side starts at (x+1, z+1) and runs toward -x.
                AddSide(cube, CubeFace.North, new IntVector2(0, 1), new Vector3(x + 1, 0, z + 1), new Vector3(-1, 0, 0), vertices, uvs, colors, triangles, uv, light);
                AddSide(cube, CubeFace.West, new IntVector2(-1, 0), new Vector3(x, 0, z + 1), new Vector3(0, 0, -1), vertices, uvs, colors, triangles, uv, light);
                AddSide(cube, CubeFace.East, new IntVector2(1, 0), new Vector3(x + 1, 0, z), Vector3.forward, vertices, uvs, colors, triangles, uv, light);
            }
            // Cleared for every cube in the rectangle, because the whole patch has just been
            // regenerated.
            cube.VertexRebuildNeeded = false;
        }
        // the traps shown statically are drawn with the terrain: their meshes baked into the patch
        foreach (BuildingMeshController trap in m_traps)
        {
            if (trap == null || trap.Mode != BuildingMeshController.DisplayMode.STATIC)
                continue;
            foreach (MeshFilter filter in trap.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null)
                    continue;
                // Indices are shifted by the vertex count before this mesh's vertices are
                // appended, so they point at the copies added just below.
                foreach (int index in mesh.triangles)
                    triangles.Add(vertices.Count + index);
                for (int i = 0; i < mesh.vertices.Length; i++)
                {
                    // Converts each vertex from the child's local space to world space and then to
                    // this patch's local space, so the baked copy lands where the trap stands.
                    vertices.Add(transform.InverseTransformPoint(filter.transform.TransformPoint(mesh.vertices[i])));
                    // Missing UVs or colours are padded with zero and white so that all four lists
                    // keep equal lengths.
                    uvs.Add(i < mesh.uv.Length ? mesh.uv[i] : Vector2.zero);
                    colors.Add(i < mesh.colors.Length ? mesh.colors[i] : Color.white);
                }
            }
        }
        // Clearing first stops the old triangle indices from being checked against a smaller new
        // vertex array while the arrays are reassigned.
        m_mesh.Clear();
        m_mesh.vertices = vertices.ToArray();
        m_mesh.uv = uvs.ToArray();
        m_mesh.colors = colors.ToArray();
        m_mesh.triangles = triangles.ToArray();
        m_mesh.RecalculateBounds();
    }

    private void AddSide(DungeonCube cube, CubeFace face, IntVector2 offset, Vector3 origin, Vector3 along, List<Vector3> vertices, List<Vector2> uvs, List<Color> colors, List<int> triangles, Rect uv, LightingSettings light)
    {
        // A null neighbour is treated like a raised one below, so no side faces the edge of the
        // map.
        DungeonCube neighbor = m_layout[cube.Position + offset];
        bool visible = neighbor != null && neighbor.IsFlat;
        // The face's visibility is recorded on the cube whether or not a quad is added.
        cube.SetFaceVisible(face, visible);
        if (visible)
            AddQuad(vertices, uvs, colors, triangles, origin, along, Vector3.up, uv, light.WallSideColor);
    }

    private Rect TileUV(DungeonCube cube)
    {
        List<Rect> rects;
        if (m_meshController.TileTextureUVMap != null && m_meshController.TileTextureUVMap.TryGetValue(cube.TileType, out rects) && rects.Count > 0)
            return rects[(cube.Position.x * 31 + cube.Position.y * 17) % rects.Count];
        // With no mapping for the type, the quad spans the whole texture.
        return new Rect(0, 0, 1, 1);
    }

    private static void AddQuad(List<Vector3> vertices, List<Vector2> uvs, List<Color> colors, List<int> triangles, Vector3 origin, Vector3 u, Vector3 v, Rect uv, Color color)
    {
        int start = vertices.Count;
        vertices.Add(origin); vertices.Add(origin + u); vertices.Add(origin + u + v); vertices.Add(origin + v);
        // The rect's corners map onto the quad's corners in order: origin, origin + u, origin + u
        // + v, origin + v.
        float x0 = uv.x, y0 = uv.y, x1 = uv.x + uv.width, y1 = uv.y + uv.height;
        uvs.Add(new Vector2(x0, y0)); uvs.Add(new Vector2(x1, y0)); uvs.Add(new Vector2(x1, y1)); uvs.Add(new Vector2(x0, y1));
        for (int i = 0; i < 4; i++) colors.Add(color);
        // Two triangles, (0, 2, 1) and (0, 3, 2), share the diagonal from the origin. Their
        // winding makes the quad visible from the side where u points right and v points up.
        triangles.Add(start); triangles.Add(start + 2); triangles.Add(start + 1);
        triangles.Add(start); triangles.Add(start + 3); triangles.Add(start + 2);
    }
}

// The shadow strips that raised cubes cast on the floor south and west of them.
public class DungeonShadowMeshController : MonoBehaviour
{
    private DungeonLayout m_layout;
    private Mesh m_mesh;

    public Mesh Mesh { get { return m_mesh; } }

    public void Initialize(DungeonMeshController meshController, DungeonLayout layout, int x, int z)
    {
        m_layout = layout;
        m_mesh = new Mesh();
        gameObject.AddComponent<MeshFilter>().mesh = m_mesh;
        gameObject.AddComponent<MeshRenderer>().sharedMaterial = meshController.ShadowMaterial;
        Rebuild();
    }

    public void Rebuild()
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        // Covers the whole layout from (0, 0). These vertices use layout coordinates and are not
        // relative to any patch.
        foreach (DungeonCube cube in m_layout.Area(IntVector2.Zero, new IntVector2(m_layout.Width, m_layout.Height)))
        {
            if (!cube.IsFlat)
                continue;
            DungeonCube north = m_layout[cube.Position + new IntVector2(0, 1)];
            DungeonCube east = m_layout[cube.Position + new IntVector2(1, 0)];
            // A flat cube whose northern neighbour is raised gets a strip 0.25 deep along its
            // north edge, from z + 0.75 to z + 1.
            if (north != null && north.IsRaised)
                AddStrip(vertices, triangles, new Vector3(cube.Position.x, 0, cube.Position.y + 0.75f), new Vector3(1, 0, 0), new Vector3(0, 0, 0.25f));
            // The same check to the east gives a strip 0.25 wide along the flat cube's east edge.
            if (east != null && east.IsRaised)
                AddStrip(vertices, triangles, new Vector3(cube.Position.x + 0.75f, 0, cube.Position.y), new Vector3(0.25f, 0, 0), new Vector3(0, 0, 1));
        }
        m_mesh.Clear();
        m_mesh.vertices = vertices.ToArray();
        m_mesh.triangles = triangles.ToArray();
        m_mesh.RecalculateBounds();
    }

    /// <summary>
    /// Uses the same winding as the terrain quads, so strips on the floor face up. No UVs or
    /// colours are set.
    /// </summary>
    private static void AddStrip(List<Vector3> vertices, List<int> triangles, Vector3 origin, Vector3 u, Vector3 v)
    {
        int start = vertices.Count;
        vertices.Add(origin); vertices.Add(origin + u); vertices.Add(origin + u + v); vertices.Add(origin + v);
        triangles.Add(start); triangles.Add(start + 2); triangles.Add(start + 1);
        triangles.Add(start); triangles.Add(start + 3); triangles.Add(start + 2);
    }
}

// The flag standing on a tagged rock cube; selected tags are raised.
public class DigTag : MonoBehaviour
{
    public GameObject SelectedIndicator;

    public bool Selected { get; private set; }

    public void SetSelected(bool selected)
    {
        Selected = selected;
        if (SelectedIndicator != null)
            SelectedIndicator.SetActive(selected);
        Vector3 scale = transform.localScale;
        // A selected tag is stretched to 1.25 of its height. Only the y scale changes, which keeps
        // the x and z the object already has.
        scale.y = selected ? 1.25f : 1f;
        transform.localScale = scale;
    }
}

// Destroys its object once its Animation has stopped playing.
public class DestroyAfterAnimation : MonoBehaviour
{
    private Animation m_animation;

    private void Start()
    {
        m_animation = GetComponentInChildren<Animation>();
    }

    private void Update()
    {
        // If Start found no Animation, the object is destroyed on its first Update.
        if (m_animation == null || !m_animation.isPlaying)
            Destroy(gameObject);
    }
}

// A timer floating over a dig or build job: follows the job at this object's tile each frame.
public abstract class TimerController : MonoBehaviour
{
    public class JobTimer
    {
        public Job Job;
        /// <summary>
        /// Rounds up to whole seconds: 1,500 ms left shows 2, and 1,000 ms shows 1.
        /// </summary>
        public long TimeLeft { get { return (Job.TimeLeftMS + 999) / 1000; } }
    }

    protected JobTimer m_timer;

    protected abstract void UpdateProgressBar(float progress);

    /// <summary>
    /// Binds lazily to the job at this object's tile, keeps that job until it finishes, then clears
    /// it and deactivates the object, which also stops Update.
    /// </summary>
    protected virtual void Update()
    {
        if (m_timer == null && GameManager.JobManager != null)
        {
            // The tile is the floor of the world x and z, so any point inside cell (3, 7) finds
            // the job at (3, 7).
            Job job = GameManager.JobManager.GetJobAt(new IntVector2(Mathf.FloorToInt(transform.position.x), Mathf.FloorToInt(transform.position.z)));
            if (job != null)
                m_timer = new JobTimer { Job = job };
        }
        if (m_timer == null)
            return;
        if (m_timer.Job.Finished)
        {
            m_timer = null;
            gameObject.SetActive(false);
            return;
        }
        UpdateProgressBar(m_timer.Job.Progress);
    }
}

// Base of the timers on the library, heart and training room: finds the building it sits on.
public abstract class SecondaryTimerController : MonoBehaviour
{
    public Action<bool> OnSecondaryTimerShowing;

    protected Building m_building;

    public abstract bool IsTimerShowing();
    protected abstract void RegisterForEvents(bool register);

    /// <summary>
    /// Returns false and registers nothing when there is no parent building. Because m_building is
    /// set only on success, OnDestroy unregisters only what was registered.
    /// </summary>
    protected bool InternalStart()
    {
        BuildingController controller = GetComponentInParent<BuildingController>();
        if (controller == null || controller.Building == null)
            return false;
        m_building = controller.Building;
        RegisterForEvents(true);
        return true;
    }

    protected virtual void OnDestroy()
    {
        if (m_building != null)
            RegisterForEvents(false);
    }
}

// The scene object of a building.
public class BuildingController : MonoBehaviour
{
    [Serializable]
    public class BuildingAudioEvents
    {
        [AudioEvent] public string ZoomIn;
        [AudioEvent] public string ZoomOut;
        [AudioEvent] public string InfoButtonClicked;
    }

    public BuildingAudioEvents Audio = new BuildingAudioEvents();
    public GameObject LevelIndicator;
    public GameObject ResourceIcon;
    public GameObject JobTimer;

    public Building Building { get; private set; }

    public Vector3 CenterPosition
    {
        // Building.Position is divided by 100, the same scale CreatureController uses for creature
        // positions. With no building the object's own position is used.
        get { return Building != null ? new Vector3(Building.Position.x / 100f, 0f, Building.Position.z / 100f) : transform.position; }
    }

    public void SetBuilding(Building building)
    {
        Building = building;
        building.BuildingController = this;
        // The object stands at the corner of the building's tile.
        transform.position = new Vector3(building.Tile.x, 0f, building.Tile.y);
        // the job timer shows while the building is under construction
        ShowJobTimer();
        // The handlers stay subscribed for the building's lifetime. Each one re-reads
        // BuildStartTime when upgrades start or end and when the building is canceled.
        building.OnUpgrading += ShowJobTimer;
        building.OnUpgraded += ShowJobTimer;
        building.Canceled += (b, removed) => ShowJobTimer();
    }

    private void ShowJobTimer()
    {
        if (JobTimer != null)
            JobTimer.SetActive(Building.BuildStartTime > 0);
    }

    public bool IsResourceIconShowing()
    {
        return ResourceIcon != null && ResourceIcon.activeSelf;
    }

    public void AttachLevelIndicator()
    {
        if (LevelIndicator != null)
            LevelIndicator.SetActive(true);
    }

    public void DetachLevelIndicator()
    {
        if (LevelIndicator != null)
            LevelIndicator.SetActive(false);
    }
}

// A building's mesh: drawn as its own (dynamic) object or baked into the terrain (static).
public class BuildingMeshController : MonoBehaviour
{
    public enum DisplayMode { STATIC, DYNAMIC }

    public DisplayMode Mode { get; private set; }
    public IntVector2 Position { get; set; }

    /// <summary>
    /// STATIC hides every child renderer and asks for the trap to be baked into the terrain.
    /// DYNAMIC shows the renderers again, and a later patch rebuild leaves the trap out.
    /// </summary>
    public void SetDisplayMode(DisplayMode mode)
    {
        Mode = mode;
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
            renderer.enabled = mode == DisplayMode.DYNAMIC;
        if (mode == DisplayMode.STATIC && GameManager.DungeonMeshController != null)
            GameManager.DungeonMeshController.UpdateTrapTriangles(this);
    }
}

// The scene object of a creature: follows its creature's position between turns.
public class CreatureController : MonoBehaviour
{
    [Serializable]
    public class CreatureAudioEvents
    {
        public string CreatureSwitch;
        [AudioEvent] public string InfoButtonClicked;
        [AudioEvent] public string Spawn;
    }

    [Serializable]
    public class CreatureEffects
    {
        public GameObject AtSpawn;
        public GameObject AtDespawn;
    }

    public CreatureAudioEvents Audio = new CreatureAudioEvents();
    public CreatureEffects Effects = new CreatureEffects();
    public float heightOffset;

    public Creature Creature { get; private set; }

    public void SetCreature(Creature creature)
    {
        Creature = creature;
        creature.CreatureController = this;
        // Flying creatures are lifted 1 unit unless a height offset was already set in the
        // inspector.
        if (creature.TieredCreatureData.flying && heightOffset == 0f)
            heightOffset = 1f;
        transform.position = WorldPosition;
    }

    private Vector3 WorldPosition
    {
        // Creature positions are divided by 100 on x and z, and the height comes from
        // heightOffset.
        get { return new Vector3(Creature.Position.x / 100f, heightOffset, Creature.Position.z / 100f); }
    }

    public void PlaySpawnEffects(bool audio, bool vfx)
    {
        if (vfx && Effects.AtSpawn != null)
            EffectController.Play(Effects.AtSpawn, transform.position, transform.rotation);
        if (audio)
            AudioController.PostEvent(Audio.Spawn, gameObject);
    }

    public void OnProjectileFired(Projectile projectile)
    {
        // Faces the horizontal direction of the projectile's velocity. Dropping y keeps the
        // creature upright.
        transform.LookAt(new Vector3(projectile.Velocity.x, 0f, projectile.Velocity.z) + transform.position);
    }

    private void Update()
    {
        if (Creature == null)
            return;
        Vector3 toTarget = WorldPosition - transform.position;
        float step = 4f * Time.deltaTime;
        // Moves toward the target at 4 units per second and snaps once within one step. At a
        // distance of 0.05 with a step of 0.064 it snaps, which avoids overshooting and dividing
        // by a zero distance.
        transform.position = toTarget.magnitude <= step ? WorldPosition : transform.position + toTarget * (step / toTarget.magnitude);
        // The GetComponent check ensures only one death controller is ever added.
        if (Creature.Dead && GetComponent<CreatureDeathController>() == null)
            gameObject.AddComponent<CreatureDeathController>();
    }
}

public class TombstoneController : MonoBehaviour
{
    public Tombstone Tombstone;
}
