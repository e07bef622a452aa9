/*
 * Holds one dungeon's state as plain fields (rock tile grid, buried cube resources, buildings and
 * dig tags) and answers queries over the building list. Building lookups match on the type string.
 * The tier-based sums and the matchmaking cost read tier tables from GameManager.CoreData, so that
 * data must be loaded before they are called.
 */
using System.Collections.Generic;

// A dungeon as the server sends it: rock tiles, buildings, dig tags.
public class DungeonData
{
    public class Building
    {
        public string type;
        /// <summary>
        /// A tier below zero means no tier data: SumTierData skips such buildings and
        /// HasCompletedBuildingOfType does not count them.
        /// </summary>
        public int tier = -1;
        public int x;
        public int y;
        public long build_start_time;
        public long last_collect_time;
        public bool consumed;
    }

    public class DigTag
    {
        public IntVector2 position;
        public long start_time;
        public uint duration_ms;

        public uint DurationMS { get { return duration_ms; } }
    }

    // Gold or stone buried in a rock cube, found when the cube is dug out.
    public class CubeResource
    {
        public int x;
        public int y;
        public DungeonCubeResourceType resource_type;
        public uint amount;
    }

    public DungeonTileType[,] rocks;
    public List<CubeResource> resources = new List<CubeResource>();
    public List<Building> buildings = new List<Building>();
    public List<DigTag> dig_tags = new List<DigTag>();

    public List<Building> GetBuildingsByType(string type)
    {
        return buildings.FindAll(b => b.type == type);
    }

    public Building GetDungeonHeart()
    {
        // Returns the first building typed "dungeon_heart", or null when there is none.
        return buildings.Find(b => b.type == "dungeon_heart");
    }

    public int GetBuildingCount(string type)
    {
        return GetBuildingsByType(type).Count;
    }

    public bool HasCompletedBuildingOfType(string type)
    {
        // A building counts as completed only when it has a tier of 0 or more and its
        // build_start_time is 0.
        return buildings.Exists(b => b.type == type && b.tier >= 0 && b.build_start_time == 0);
    }

    public uint GetMatchmakingGoldCost()
    {
        uint[] costs = GameManager.CoreData.matchmaking_gold_cost;
        if (costs == null || costs.Length == 0)
            return 0;
        Building heart = GetDungeonHeart();
        int tier = heart != null ? heart.tier : 0;
        // The heart's tier is clamped into the table. With 3 costs, a tier-5 heart reads costs[2],
        // a missing heart reads costs[0] and a tier of -1 also reads costs[0].
        return costs[System.Math.Max(0, System.Math.Min(tier, costs.Length - 1))];
    }

    public uint PopCap { get { return SumTierData(d => d.pop_cap); } }
    public uint GuildPopCap { get { return SumTierData(d => d.guild_pop_cap); } }

    private uint SumTierData(System.Func<BuildingData, uint> value)
    {
        uint sum = 0;
        foreach (Building b in buildings)
        {
            // Buildings without a tier, and tiers that CoreData has no data for, add nothing to
            // the sum.
            BuildingData data = b.tier >= 0 ? GameManager.CoreData.GetBuildingData(b.type, b.tier) : null;
            if (data != null)
                sum += value(data);
        }
        return sum;
    }
}
