/*
 * Builds and maintains the dungeon's terrain meshes by splitting the layout into a grid of patch
 * controllers under a "Patches" child object, with one shadow mesh shared by every patch.
 * Initialize prepares the texture atlas and terrain material, then creates the patches. Later
 * cube-state changes and building additions or moves are routed to the patch that owns each
 * affected cube, which rebuilds that cube's geometry. Initialize must run before any update call,
 * because the patch grid is only allocated there.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(DungeonLayoutController))]
public class DungeonMeshController : MonoBehaviour
{
    public int PatchWidth;
    public int PatchHeight;
    public Texture2D TileAtlas;
    [HideInInspector]
    public List<TileTexture> TileTextureList;
    public WallMeshes WallMeshes;
    public Material TerrainShader;
    public Material TerrainShaderUnlit;
    public Material ShadowMaterial;
    public Material BuildingUnlitOverrideShader;
    public float ArchChance;
    public float DecorationChance;
    public LightingSettings LightingSettings;

    [HideInInspector]
    public Material TerrainMaterial;
    [HideInInspector]
    public Texture2D TextureAtlas;
    [HideInInspector]
    public Rect[] AtlasUVs;
    [HideInInspector]
    public Dictionary<DungeonTileType, List<Rect>> TileTextureUVMap;

    private DungeonLayoutController m_layoutController;
    /// <summary>
    /// Indexed [column, row]; a tile at (x, y) belongs to patch [x / PatchWidth, y / PatchHeight].
    /// </summary>
    private DungeonPatchController[,] m_patches;
    private int m_numHorizontalPatches, m_numVerticalPatches;

    private Material DungeonMaterial;

    private void Awake()
    {
        GameManager.DungeonMeshController = this;
    }

    void Start()
    {
        Initialize();

        GameManager.Layout.BuildingAdded += BuildingAdded;
        GameManager.Layout.BuildingMoved += BuildingMoved;
    }

    void Teardown()
    {
        Transform patches = transform.FindChild("Patches");
        if (patches != null)
        {
            Destroy(patches.gameObject);
        }
    }

    void Reinit()
    {
        Teardown();
        Initialize();

        // Each handler is removed before it is added again, so repeated reinitialization leaves
        // exactly one subscription to each event.
        GameManager.Layout.BuildingAdded -= BuildingAdded;
        GameManager.Layout.BuildingMoved -= BuildingMoved;
        GameManager.Layout.BuildingAdded += BuildingAdded;
        GameManager.Layout.BuildingMoved += BuildingMoved;
    }

    public void Initialize()
    {
        m_layoutController = GetComponent<DungeonLayoutController>();

        InitializeAtlas();

        // Unsubscribing first stops a second Initialize call from attaching the handler twice,
        // which would rebuild every changed cube twice.
        m_layoutController.Layout.CubeStateChanged -= m_layout_CubeStateChanged;
        m_layoutController.Layout.CubeStateChanged += m_layout_CubeStateChanged;

        // initialize patches
        Transform patches = new GameObject("Patches").transform;
        patches.parent = transform;

        // initialize shadow mesh
        GameObject shadowMeshGameObject = new GameObject("Shadow Mesh");
        shadowMeshGameObject.transform.parent = patches;
        // The shadow mesh is lifted 0.05 units above the patches.
        shadowMeshGameObject.transform.Translate(0f, 0.05f, 0f);
        DungeonShadowMeshController shadowController = shadowMeshGameObject.AddComponent<DungeonShadowMeshController>();
        shadowController.Initialize(this, m_layoutController.Layout, 0, 0);

        // Ceiling division gives a partial strip at the edge its own patch; for example, a width
        // of 50 with PatchWidth 16 gives 4 columns, the fourth starting at tile 48.
        m_numHorizontalPatches = Mathf.CeilToInt((float)m_layoutController.Layout.Width / PatchWidth);
        m_numVerticalPatches = Mathf.CeilToInt((float)m_layoutController.Layout.Height / PatchHeight);

        m_patches = new DungeonPatchController[m_numHorizontalPatches, m_numVerticalPatches];

        for (int x = 0; x < m_numHorizontalPatches; x++)
        {
            for (int z = 0; z < m_numVerticalPatches; z++)
            {
                GameObject gameObject = new GameObject(string.Format("Patch {0} {1}", x, z));
                gameObject.transform.parent = patches;
                // The world position matches the tile-space origin passed to Initialize, so patch
                // geometry lines up with layout coordinates.
                gameObject.transform.position = new Vector3(x * PatchWidth, 0, z * PatchHeight);
                DungeonPatchController patch = gameObject.AddComponent<DungeonPatchController>();
                patch.Initialize(this, m_layoutController.Layout, x * PatchWidth, z * PatchHeight, PatchWidth, PatchHeight, shadowController);
                
                m_patches[x, z] = patch;
            }
        }
    }

    public DungeonCube GetCube(IntVector2 pos) { return m_layoutController.Layout[pos]; }
    public List<DungeonCube> GetSurroundingCubes(IntVector2 pos, bool diagonals = true) { return m_layoutController.Layout.GetSurroundingCubes(pos, diagonals); }

    /// <summary>
    /// Counts how many of the four cubes at the given offsets from postPos are raised or
    /// reinforced, treating off-map (null) cubes as not raised. It returns true only for a mixed
    /// corner: 2 of 4 raised gives true, while 0 or 4 gives false.
    /// </summary>
    public bool PostExists(IntVector2 postPos)
    {
        IntVector2[] postCorners = { new IntVector2(-1, -1), IntVector2.Left, IntVector2.Down, IntVector2.Zero };
        int postCount = 0;
        foreach (IntVector2 offset in postCorners)
        {
            DungeonCube cube = GetCube(postPos + offset);
            if (cube != null && cube.IsRaisedOrReinforced)
            {
                postCount++;
            }
        }
        return postCount > 0 && postCount < 4;
    }

    public void UpdateCube(IntVector2 pos, bool updateNeighbors = false)
    { UpdateCube(GetCube(pos), updateNeighbors); }

    public void UpdateCube(DungeonCube cube, bool updateNeighbors = false)
    {
        // The owning patch updates the cube and, when asked, its neighbours.
        GetDungeonPatch(cube).CubeStateChanged(cube, updateNeighbors);
    }

    public void UpdateTrapTriangles(BuildingMeshController bmc)
    {
        // The patch is found from the building mesh's position, not from the building's tile.
        DungeonPatchController patchController = GetDungeonPatch(bmc.Position);
        patchController.UpdateTrapTriangles(bmc);
    }

    private void m_layout_CubeStateChanged(DungeonCube cube)
    {
        UpdateCube(cube, true);
    }

    private void BuildingAdded(Building building)
    {
        // The origin moves back one tile and the size grows by two, leaving a one-tile margin on
        // every side so that adjacent walls also refresh.
        foreach (DungeonCube cube in GameManager.Layout.Area(building.Tile - IntVector2.One, building.TileFootprint + new IntVector2(2, 2)))
        { UpdateCube(cube); }
    }

    private void BuildingMoved(Building building, IntVector2 previousPos)
    {
        // Both the old area and the new area are rebuilt; here the size is twice the footprint
        // plus two.
        foreach (DungeonCube cube in GameManager.Layout.Area(previousPos - IntVector2.One, building.TileFootprint + building.TileFootprint + new IntVector2(2, 2)))
        { UpdateCube(cube); }

        foreach (DungeonCube cube in GameManager.Layout.Area(building.Tile - IntVector2.One, building.TileFootprint + building.TileFootprint + new IntVector2(2, 2)))
        { UpdateCube(cube); }

        // Traps and doors also refresh the cube under their mesh, together with its neighbours.
        if (building.IsTrapOrDoor)
        {
            DungeonPatchController patch = GetDungeonPatch(building.BuildingMeshController.Position);
            patch.CubeStateChanged(GetCube(building.BuildingMeshController.Position), true);
        }
    }

    private void InitializeAtlas()
    {
        // 8x8 atlas
        float atlasColumnsRows = 8f;
        // Each cell spans 1/8 = 0.125 of the texture in both U and V.
        float atlasSpacing = 1f / atlasColumnsRows;

        // At full texture size, high-resolution textures are swapped into the tunnel material, and
        // its main texture replaces the TileAtlas set in the inspector.
        if(!DKQuality.s_useHalfSizedTextures)
        {
            BundleManager.ReplaceTexturesInMaterial(WallMeshes.TunnelMaterial,
                BundleManager.ReplacementTextureResolution.High);
            TileAtlas = WallMeshes.TunnelMaterial.GetTexture("_MainTex") as Texture2D;
        }
        TextureAtlas = TileAtlas;

        TileTextureUVMap = new Dictionary<DungeonTileType, List<Rect>>();
        for (int i = 0; i < TileTextureList.Count; ++i)
        {
            TileTexture tileTexture = TileTextureList[i];
            // Atlas rows are counted from the top, while V runs from the bottom, hence the flip:
            // yCoord 0 gives y = 1 - 0 - 0.125 = 0.875, the top row, and xCoord 3 gives x = 0.375.
            Rect uvs = new Rect(tileTexture.xCoord * atlasSpacing, 1 - tileTexture.yCoord * atlasSpacing - atlasSpacing, atlasSpacing, atlasSpacing);

            // Several entries may share a type, so each type maps to a list of alternative cells.
            if (TileTextureUVMap.ContainsKey(tileTexture.type))
            {
                TileTextureUVMap[tileTexture.type].Add(uvs);
            }
            else
            {
                TileTextureUVMap.Add(tileTexture.type, new List<Rect>());
                TileTextureUVMap[tileTexture.type].Add(uvs);
            }
        }

        // The lit or unlit shader is chosen by quality setting; new Material creates a separate
        // instance, so setting its texture leaves the shader asset untouched.
        if (DKQuality.s_doLighting)
        {
            TerrainMaterial = new Material(TerrainShader);

        }
        else
        {
            TerrainMaterial = new Material(TerrainShaderUnlit);
        }

        TerrainMaterial.SetTexture("_MainTex", TextureAtlas);
    }

    private DungeonPatchController GetDungeonPatch(IntVector2 pos)
    {
        // Integer division maps tile coordinates to patch indices; pos.y selects the row, which
        // lies along the world z axis.
        return m_patches[pos.x / PatchWidth, pos.y / PatchHeight];
    }

    private DungeonPatchController GetDungeonPatch(DungeonCube cube)
    {
        return m_patches[cube.Position.x / PatchWidth, cube.Position.y / PatchHeight];
    }
}
