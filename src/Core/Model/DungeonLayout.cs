/*
 * Holds the grid of cubes built from a tile-type array and keeps each cube's building flags in
 * step with the building list. It owns the path, creature and tombstone grids. Changes to tiles
 * and buildings set VertexRebuildNeeded on the touched cubes and then raise events, so listeners
 * see the updated state. Path requests are queued per creature and solved in one batch by
 * ExecuteQueuedPathRequests. DungeonLayoutController builds a layout in Awake from dungeon data
 * and publishes it as GameManager.Layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The dungeon being shown: a grid of cubes with tile types, the buildings on it, the creature and
// tombstone grids, the path grid and the queue of path requests served at the end of each turn.
public class DungeonLayout
{
    private readonly DungeonCube[,] m_cubes;
    private readonly List<Building> m_buildings = new List<Building>();
    private readonly DungeonPathGrid m_pathGrid;
    private readonly List<KeyValuePair<Creature, IntVector2>> m_pathRequests = new List<KeyValuePair<Creature, IntVector2>>();

    public event Action<DungeonCube> CubeStateChanged;
    public event Action<Building> BuildingAdded;
    public event Action<Building, IntVector2> BuildingMoved;

    public DungeonLayout(DungeonTileType[,] rocks)
    {
        // The first index of the rock array is x, giving Width; the second is y, giving Height.
        m_cubes = new DungeonCube[rocks.GetLength(0), rocks.GetLength(1)];
        for (int x = 0; x < Width; x++)
            for (int y = 0; y < Height; y++)
                m_cubes[x, y] = new DungeonCube(new IntVector2(x, y), rocks[x, y]);
        m_pathGrid = new DungeonPathGrid(this);
        CreatureGrid = new DungeonCreatureGrid();
        TombstoneGrid = new TombstoneGrid();
    }

    public DungeonCube[,] Cubes { get { return m_cubes; } }
    public int Width { get { return m_cubes.GetLength(0); } }
    public int Height { get { return m_cubes.GetLength(1); } }
    public List<Building> Buildings { get { return m_buildings; } }
    public DungeonCreatureGrid CreatureGrid { get; private set; }
    public TombstoneGrid TombstoneGrid { get; private set; }
    public DungeonPathGrid LargePathGrid { get { return m_pathGrid; } }

    public DungeonCube this[IntVector2 pos]
    {
        // Off-grid positions give null instead of throwing; the path grid and the neighbour
        // helpers rely on this to clip at the edges.
        get { return InBounds(pos) ? m_cubes[pos.x, pos.y] : null; }
    }

    public bool InBounds(IntVector2 pos)
    {
        return pos.x >= 0 && pos.y >= 0 && pos.x < Width && pos.y < Height;
    }

    public DungeonPathGrid GetPathGrid() { return m_pathGrid; }

    public List<DungeonCube> GetSurroundingCubes(IntVector2 pos, bool diagonals = true)
    {
        List<DungeonCube> cubes = new List<DungeonCube>();
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                // Skips the centre, and the corners when diagonals are off, so a cube at a grid
                // corner yields 3 neighbours with diagonals and 2 without.
                if ((dx == 0 && dy == 0) || (!diagonals && dx != 0 && dy != 0))
                    continue;
                DungeonCube cube = this[new IntVector2(pos.x + dx, pos.y + dy)];
                if (cube != null)
                    cubes.Add(cube);
            }
        }
        return cubes;
    }

    /// <summary>
    /// min is inclusive and size is exclusive: min (2,3) with size (2,2) covers x 2..3 and y 3..4.
    /// Off-grid cubes are skipped, and the cubes are produced lazily.
    /// </summary>
    public IEnumerable<DungeonCube> Area(IntVector2 min, IntVector2 size)
    {
        for (int x = min.x; x < min.x + size.x; x++)
        {
            for (int y = min.y; y < min.y + size.y; y++)
            {
                DungeonCube cube = this[new IntVector2(x, y)];
                if (cube != null)
                    yield return cube;
            }
        }
    }

    public void AddBuilding(Building building)
    {
        m_buildings.Add(building);
        // The footprint is marked before BuildingAdded fires, so handlers already see the cubes as
        // occupied.
        MarkFootprint(building, true);
        if (BuildingAdded != null)
            BuildingAdded(building);
    }

    public void MoveBuilding(Building building, IntVector2 tile)
    {
        IntVector2 previous = building.Tile;
        // Old cubes are cleared before the new ones are set; in the other order, tiles shared by
        // both footprints would end up cleared. The event receives the previous tile.
        MarkFootprint(building, false);
        building.Tile = tile;
        MarkFootprint(building, true);
        if (BuildingMoved != null)
            BuildingMoved(building, previous);
    }

    public void RemoveBuilding(Building building)
    {
        // Unlike adding and moving, removal raises no event.
        MarkFootprint(building, false);
        m_buildings.Remove(building);
    }

    public void MarkFootprint(Building building, bool occupied)
    {
        // Each flag is overwritten rather than combined, and clearing sets every flag false.
        foreach (DungeonCube cube in Area(building.Tile, building.TileFootprint))
        {
            cube.ContainsBuilding = occupied;
            cube.ContainsPassableBuilding = occupied && building.FloorType != BuildingFloorType.BFT_NOT_PASSABLE;
            cube.ContainsObstruction = occupied && building.IsObstruction;
            cube.BlocksLineOfSight = occupied && building.BlocksLineOfSight;
            cube.ContainsBurrowableBuilding = occupied && building.IsBurrowable;
            cube.VertexRebuildNeeded = true;
        }
    }

    public Building GetBuildingAt(IntVector2 pos)
    {
        for (int i = 0; i < m_buildings.Count; i++)
        {
            Building b = m_buildings[i];
            // The footprint's upper bounds are exclusive; the first building in list order that
            // covers the tile wins.
            if (pos.x >= b.Tile.x && pos.y >= b.Tile.y && pos.x < b.Tile.x + b.TileFootprint.x && pos.y < b.Tile.y + b.TileFootprint.y)
                return b;
        }
        return null;
    }

    public Building GetDungeonHeart()
    {
        return m_buildings.Find(b => b.StrippedType == "dungeon_heart");
    }

    public List<Building> GetAllBuildingsOfType(string type)
    {
        return m_buildings.FindAll(b => b.Type == type || b.StrippedType == type);
    }

    public List<Building> GetBuildingsInArea(IntVector2 min, IntVector2 max, bool attackableOnly)
    {
        List<Building> found = new List<Building>();
        foreach (Building b in m_buildings)
        {
            // The area corners are inclusive, and footprints are half-open: a 2-wide building at x
            // 4 covers x 4..5 and overlaps an area whose min.x is 5.
            bool overlaps = b.Tile.x <= max.x && b.Tile.y <= max.y && b.Tile.x + b.TileFootprint.x > min.x && b.Tile.y + b.TileFootprint.y > min.y;
            if (overlaps && (!attackableOnly || b.IsAttackable))
                found.Add(b);
        }
        return found;
    }

    // Entrances for attacking raiders: the standing buildings of that type that a creature can reach the heart from.
    public List<Building> GetValidEntrances(string type)
    {
        Building heart = GetDungeonHeart();
        // The heart's own tile holds a building, so the path check allows a blocked end. When
        // there is no heart, every standing building of the type counts.
        return GetAllBuildingsOfType(type).FindAll(b => !b.Dead && (heart == null || m_pathGrid.HasPath(b.Tile, heart.Tile, true, DungeonPathGrid.CanBurrow.DISALLOW_BURROW)));
    }

    public int RearmAllTrapsCost()
    {
        int cost = 0;
        foreach (Building b in m_buildings)
        {
            // Only traps that have been set off add their tier's gold rearm cost.
            BuildingData data = b.IsConsumedTrap ? b.TierData : null;
            if (data != null)
                cost += data.gold_rearm_cost;
        }
        return cost;
    }

    public void SetTileType(IntVector2 pos, DungeonTileType type)
    {
        DungeonCube cube = this[pos];
        // The indexer gives null off the grid, so pos must lie inside it.
        cube.SetTileType(type);
        OnCubeChanged(cube);
    }

    public void RaiseCube(IntVector2 pos)
    {
        SetTileType(pos, DungeonTileType.DTT_SOFT_ROCK);
    }

    public void OnCubeChanged(DungeonCube cube)
    {
        // The changed cube and all eight neighbours are flagged, then CubeStateChanged fires.
        cube.VertexRebuildNeeded = true;
        foreach (DungeonCube neighbor in GetSurroundingCubes(cube.Position))
            neighbor.VertexRebuildNeeded = true;
        if (CubeStateChanged != null)
            CubeStateChanged(cube);
    }

    public void RequestPath(Creature creature, IntVector2 target)
    {
        // Keeps one pending request per creature: a new target replaces the earlier one.
        m_pathRequests.RemoveAll(r => r.Key == creature);
        m_pathRequests.Add(new KeyValuePair<Creature, IntVector2>(creature, target));
    }

    public void ClearPathRequests()
    {
        // Drops only requests from creatures that have died; living creatures keep theirs.
        m_pathRequests.RemoveAll(r => r.Key.Dead);
    }

    public void ExecuteQueuedPathRequests()
    {
        // Works on a copy and empties the queue first, so requests made while paths are being set
        // go into the next batch and do not change the list being looped over.
        List<KeyValuePair<Creature, IntVector2>> requests = new List<KeyValuePair<Creature, IntVector2>>(m_pathRequests);
        m_pathRequests.Clear();
        foreach (KeyValuePair<Creature, IntVector2> request in requests)
        {
            Creature creature = request.Key;
            // The creature's attack range is the stopping distance, and its tier data chooses flat
            // cubes over passable ones. The path can be null when the target cannot be reached,
            // and it is passed on unchanged.
            List<IntVector2> path = m_pathGrid.GetCombatPath(creature.Tile, request.Value, 1, creature.AttackRange, creature.TieredCreatureData.ignore_buildings);
            creature.SetPath(path);
        }
    }
}

public class DungeonLayoutController : MonoBehaviour
{
    public DungeonLayout Layout { get; private set; }
    // the dungeon laid out: the one the scene gives (a raid's), else the shown one
    public DungeonData Dungeon { get; set; }

    private void Awake()
    {
        // A Dungeon set on the controller wins; otherwise the game's current dungeon data is laid
        // out.
        DungeonData data = Dungeon ?? GameManager.DungeonData;
        Layout = new DungeonLayout(data.rocks);
        // The layout is published before buildings are added, so BuildingAdded handlers can
        // already reach it through GameManager.
        GameManager.Layout = Layout;
        foreach (DungeonData.CubeResource found in data.resources)
        {
            DungeonCube cube = Layout[new IntVector2(found.x, found.y)];
            // Resource records that lie outside the grid are ignored.
            if (cube != null)
            {
                cube.ResourceType = found.resource_type;
                cube.ResourceAmount = found.amount;
            }
        }
        foreach (DungeonData.Building record in data.buildings)
            Layout.AddBuilding(new Building(record));
    }
}
