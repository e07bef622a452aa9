// BuildingData lives in the namespace Dungeons, imported into every file by the global using below:
// UnitInfo.cs aliases the name BuildingData to ManifestData.Building, and an alias may not clash with
// a type of the global namespace, while it may shadow a type brought in by a using directive.
global using Dungeons;
using System.Collections.Generic;

namespace Dungeons
{
    // One tier of a building type, as CoreData holds it.
    public class BuildingData : ManifestData.Building
    {
        public uint gold_cost;
        public uint stone_cost;
        public uint dreadstone_cost;
        public uint combat_points_cost;
        public uint build_time_s;
        public uint hit_points;
        public uint pop_cap;
        public uint guild_pop_cap;
        public Dictionary<string, uint> capacity = new Dictionary<string, uint>();
        public Requirements requirements = new Requirements();
        public List<BehaviorBase> behaviors = new List<BehaviorBase>();
        public string defender;
        public int defender_level;
        public uint defender_active_quantity;
        public uint defender_max_spawns;
        public uint defender_respawn_timer;

        public uint ContributingCapacityTo(string building)
        {
            uint value;
            return capacity.TryGetValue(building, out value) ? value : 0;
        }

        public Currency GetCost()
        {
            if (dreadstone_cost > 0)
                return new Currency(dreadstone_cost, ResourceMeter.Resource.Dreadstones);
            if (combat_points_cost > 0)
                return new Currency(combat_points_cost, ResourceMeter.Resource.Battle);
            if (stone_cost > 0)
                return new Currency(stone_cost, ResourceMeter.Resource.Stone);
            return new Currency(gold_cost, ResourceMeter.Resource.Gold);
        }
    }
}
