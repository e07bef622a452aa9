/*
 * Finds paths by breadth-first search over the layout's cubes, keeps per-tile lists of creatures
 * and one tombstone per tile, and offers small integer helpers. DungeonPathGrid reads cube state
 * only through the layout's indexer, which returns null off the grid; that null is what stops the
 * search at the edges. Every public path query funnels into FindPath. HasPath variants use a range
 * of zero, so they need the exact end tile. GetCombatPath stops as soon as an open tile lies
 * within range of the end.
 */
using System;
using System.Collections.Generic;

// Breadth-first paths over the layout's cubes (4 directions); overrides mark cubes as open or closed for one query.
public class DungeonPathGrid
{
    public enum CanBurrow { DISALLOW_BURROW, ALLOW_BURROW }

    private static readonly IntVector2[] s_directions = { new IntVector2(1, 0), new IntVector2(-1, 0), new IntVector2(0, 1), new IntVector2(0, -1) };
    private readonly DungeonLayout m_layout;

    public DungeonPathGrid(DungeonLayout layout)
    {
        m_layout = layout;
    }

    public bool HasPath(IntVector2 start, IntVector2 end, bool allowBlockedEnd, CanBurrow canBurrow)
    {
        return FindPath(start, end, 0, allowBlockedEnd, false, canBurrow, null, null) != null;
    }

    public bool HasPathWithOverrides(IntVector2 start, IntVector2 end, bool allowBlockedEnd, IntVector2[] passable, IntVector2[] blocked)
    {
        return FindPath(start, end, 0, allowBlockedEnd, false, CanBurrow.DISALLOW_BURROW, passable, blocked) != null;
    }

    // The tiles from start (excluded) until a tile within range of end; null when no path exists.
    public List<IntVector2> GetCombatPath(IntVector2 start, IntVector2 end, int unitSize, int range, bool ignoreBuildings, CanBurrow canBurrow = CanBurrow.DISALLOW_BURROW)
    {
        return FindPath(start, end, range, true, ignoreBuildings, canBurrow, null, null);
    }

    /// <summary>
    /// Blocked overrides win over passable ones; after them, a burrowable cube is open when
    /// burrowing is allowed. Otherwise ignoring buildings only asks for a flat cube.
    /// </summary>
    private bool IsOpen(IntVector2 pos, bool ignoreBuildings, CanBurrow canBurrow, IntVector2[] passable, IntVector2[] blocked)
    {
        DungeonCube cube = m_layout[pos];
        if (cube == null || (blocked != null && Array.IndexOf(blocked, pos) >= 0))
            return false;
        if (passable != null && Array.IndexOf(passable, pos) >= 0)
            return true;
        if (canBurrow == CanBurrow.ALLOW_BURROW && cube.IsBurrowable)
            return true;
        return ignoreBuildings ? cube.IsFlat : cube.IsPassable;
    }

    /// <summary>
    /// Chebyshev distance: diagonal tiles count as 1 even though the search steps in only four
    /// directions, so a range of 1 includes the diagonal neighbours of the end.
    /// </summary>
    private static int Distance(IntVector2 a, IntVector2 b)
    {
        return Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y));
    }

    private List<IntVector2> FindPath(IntVector2 start, IntVector2 end, int range, bool allowBlockedEnd, bool ignoreBuildings, CanBurrow canBurrow, IntVector2[] passable, IntVector2[] blocked)
    {
        // With range 0 this returns an empty path only when start equals end; with a positive
        // range, for example start (0,0), end (1,1), range 1, the distance is 1 and no steps are
        // needed.
        if (Distance(start, end) <= range && (range > 0 || start == end))
            return new List<IntVector2>();
        Dictionary<IntVector2, IntVector2> cameFrom = new Dictionary<IntVector2, IntVector2>();
        Queue<IntVector2> open = new Queue<IntVector2>();
        cameFrom[start] = start;
        open.Enqueue(start);
        while (open.Count > 0)
        {
            IntVector2 current = open.Dequeue();
            foreach (IntVector2 dir in s_directions)
            {
                IntVector2 next = current + dir;
                // cameFrom doubles as the visited set, so each cube enters the queue at most once.
                if (cameFrom.ContainsKey(next) || m_layout[next] == null)
                    continue;
                bool isEnd = next == end;
                bool isOpen = IsOpen(next, ignoreBuildings, canBurrow, passable, blocked);
                // A closed cube is skipped unless it is the end and a blocked end is allowed; this
                // lets callers path up to a building standing on the target.
                if (!isOpen && !(isEnd && allowBlockedEnd))
                    continue;
                cameFrom[next] = current;
                // Range only counts for open tiles. Example: start (0,0), end (3,0), range 1, all
                // open: (1,0) is 2 away, then (2,0) is 1 away, so the path is [(1,0),(2,0)].
                bool reached = isEnd || (range > 0 && isOpen && Distance(next, end) <= range);
                if (reached)
                {
                    List<IntVector2> path = new List<IntVector2>();
                    for (IntVector2 step = next; step != start; step = cameFrom[step])
                        path.Add(step);
                    path.Reverse();
                    // A blocked end is dropped from the path, so the creature stops on the tile
                    // before it.
                    if (isEnd && !isOpen && path.Count > 0)
                        path.RemoveAt(path.Count - 1);
                    return path;
                }
                // A blocked end is never expanded, so no path runs through a closed cube.
                if (isOpen)
                    open.Enqueue(next);
            }
        }
        return null;
    }
}

// Which creatures stand on which tile; Creature.Tile keeps it current.
public class DungeonCreatureGrid
{
    private readonly Dictionary<IntVector2, List<Creature>> m_tiles = new Dictionary<IntVector2, List<Creature>>();

    /// <summary>
    /// A null from places a creature for the first time; a null to takes it off the grid. Lists
    /// stay in the dictionary once made, even when empty.
    /// </summary>
    public void Move(Creature creature, IntVector2? from, IntVector2? to)
    {
        List<Creature> list;
        if (from.HasValue && m_tiles.TryGetValue(from.Value, out list))
            list.Remove(creature);
        if (to.HasValue)
        {
            if (!m_tiles.TryGetValue(to.Value, out list))
                m_tiles[to.Value] = list = new List<Creature>();
            list.Add(creature);
        }
    }

    public List<Creature> GetCreaturesAt(IntVector2 tile, Creature.TeamType? team = null, Creature ignore = null)
    {
        List<Creature> list;
        // Returns null when nobody was ever on the tile, but an empty list when every creature
        // there is filtered out. Dead creatures are not filtered here.
        if (!m_tiles.TryGetValue(tile, out list) || list.Count == 0)
            return null;
        return list.FindAll(c => c != ignore && (team == null || c.Team == team.Value));
    }

    public List<Creature> GetCreaturesInArea(IntVector2 min, IntVector2 max, Creature.TeamType team)
    {
        List<Creature> found = new List<Creature>();
        foreach (KeyValuePair<IntVector2, List<Creature>> entry in m_tiles)
        {
            // Both corners are inclusive; only living creatures of the given team are gathered.
            if (entry.Key.x >= min.x && entry.Key.x <= max.x && entry.Key.y >= min.y && entry.Key.y <= max.y)
                found.AddRange(entry.Value.FindAll(c => c.Team == team && !c.Dead));
        }
        return found;
    }
}

public class Tombstone
{
    public IntVector3 Position { get; private set; }
    public IntVector2 Tile { get { return DkUtil.GetTileFromMovementGrid(Position); } }

    public Tombstone(IntVector3 position)
    {
        Position = position;
    }
}

// One tombstone per tile at most.
public class TombstoneGrid
{
    private readonly Dictionary<IntVector2, Tombstone> m_tombstones = new Dictionary<IntVector2, Tombstone>();

    public Tombstone TryAddTombstone(IntVector3 position)
    {
        Tombstone tombstone = new Tombstone(position);
        // The tombstone's tile comes from its movement-grid position, so two nearby positions can
        // map to the same tile; the second is refused with null.
        if (m_tombstones.ContainsKey(tombstone.Tile))
            return null;
        m_tombstones.Add(tombstone.Tile, tombstone);
        return tombstone;
    }
}

public static class MathI
{
    public static int RandomSign()
    {
        // Range over ints excludes its upper bound, so this draws 0 or 1 at even odds.
        return UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
    }

    public static int Sqrt(int value)
    {
        if (value <= 0)
            return 0;
        // Math.Sqrt works in doubles, so the two loops correct any rounding to the exact floor: 24
        // gives 4 and 25 gives 5. Zero and negative input give 0.
        int root = (int)Math.Sqrt(value);
        while (root * root > value) root--;
        while ((root + 1) * (root + 1) <= value) root++;
        return root;
    }
}
