/*
 * One grid cell of the dungeon, holding its position, tile type, resource, building flags and
 * which of its faces are visible. Derived properties classify the cell from its tile type plus
 * building flags. IsFlat underlies IsRaised, IsPassable, IsBuildable, CanSeeThrough and
 * IsBurrowable, so changing which tile types count as floor changes all of them. SetTileType also
 * writes the player's saved rocks grid, while the TileType setter changes only this cube.
 */
using System;
using UnityEngine;

public class DungeonCube
{
    private IntVector2 m_position;
    private DungeonTileType m_tileType;
    /// <summary>
    /// One entry per face, indexed by CubeFace cast to int; all start false.
    /// </summary>
    private bool[] m_faceVisible = new bool[6];

    /// <summary>
    /// DigController.CubeStateChanged acts only on cubes with this set, then clears it.
    /// </summary>
    public bool AudioHack;

    public DungeonCube(IntVector2 position, DungeonTileType tileType = DungeonTileType.DTT_SOFT_ROCK)
    {
        m_position = position;
        m_tileType = tileType;
        ResourceType = null;
        ResourceAmount = 0;
        ContainsBuilding = false;
        ContainsPassableBuilding = false;
        IsEmberCube = false;
        BuildingWallType = BuildingWallType.None;
        VertexRebuildNeeded = true;
        ContainsBurrowableBuilding = false;
    }

    public DungeonCube(IntVector2 position, DungeonTileType tileType, DungeonCubeResourceType resourceType, uint resourceAmount)
    {
        m_position = position;
        m_tileType = tileType;
        ResourceType = resourceType;
        ResourceAmount = resourceAmount;
        ContainsBuilding = false;
        ContainsPassableBuilding = false;
        BuildingWallType = BuildingWallType.None;
        VertexRebuildNeeded = true;
        ContainsBurrowableBuilding = false;
    }

    public IntVector2 Position { get { return m_position; } }
    public DungeonTileType TileType
    {
        get { return m_tileType; }
        set { m_tileType = value; }
    }
    public DungeonCubeResourceType? ResourceType { get; set; }
    public uint ResourceAmount { get; set; }

    public bool IsFlat
    {
        // A floor-type tile under a RaisedBuilding wall is not flat; for example, DTT_FLOOR with
        // RaisedBuilding counts as raised.
        get { return (TileType == DungeonTileType.DTT_FLOOR || TileType == DungeonTileType.DTT_PERMA_FLOOR || TileType == DungeonTileType.DTT_DESTROYED_FLOOR) && BuildingWallType != BuildingWallType.RaisedBuilding; }
    }
    public bool IsRaised
    {
        get { return !IsFlat; }
    }
    public bool IsPassable
    {
		// With a building, the cube is passable only when it is flat and the building is passable;
		// without one, only flatness matters.
		get { return ContainsBuilding ? IsFlat && ContainsPassableBuilding : IsFlat; }
    }
    public bool IsBuildable
    {
        get { return IsFlat && !ContainsBuilding && IsMutable; }
    }
    public bool CanSeeThrough
    {
        get { return !BlocksLineOfSight && IsFlat && !ContainsObstruction; }
    }
    public bool IsMutable
    {
        // Only perma floor and perma rock are immutable.
        get { return TileType != DungeonTileType.DTT_PERMA_FLOOR && TileType != DungeonTileType.DTT_PERMA_ROCK; }
    }
    public bool BlocksLineOfSight { get; set; }
    public bool IsBurrowable
    {
        // && binds tighter than ||, so this is a burrowable building, or a cube that is raised and
        // mutable.
        get { return ContainsBurrowableBuilding || IsRaised && IsMutable; }
    }
    public bool ContainsBuilding { get; set; }
    public bool ContainsBurrowableBuilding { get; set; }
    public bool ContainsPassableBuilding { get; set; }
    public bool ContainsObstruction { get; set; }
    public BuildingWallType BuildingWallType { get; set; }
    public bool VertexRebuildNeeded { get; set; }
    public bool IsEmberCube { get; set; }
    public bool IsValidDeployLoc { get; set; }
    public bool IsRaisedOrReinforced
    {
        get
        {
            
            if(IsRaised)
            {
                return true;
            }
            if (GameManager.Layout == null)
            {
                return false;
            }
            // Without a layout only the raised check applies; otherwise a building whose stripped
            // type contains "trap_barrier" also counts.
            Building b = GameManager.Layout.GetBuildingAt(Position);            
            return b != null && b.StrippedType.Contains("trap_barrier");
        }
    }

    public bool IsFaceVisible(CubeFace face)
    {
        return m_faceVisible[(int)face];
    }

    public void SetFaceVisible(CubeFace face, bool visible)
    {
        m_faceVisible[(int)face] = visible;
    }

    /// <summary>
    /// Writes the player's saved rocks grid too, so GameManager.CurrentPlayer must be set.
    /// </summary>
    public void SetTileType(DungeonTileType type)
    {
        m_tileType = type;
        GameManager.CurrentPlayer.Dungeon.rocks[m_position.x, m_position.y] = type;
    }
}
