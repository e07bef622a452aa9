/*
 * Describes a PvE defense raid as nested data: the raid holds waves, each wave holds delayed
 * sub-waves and a reward, and each sub-wave lists raider types, tiers, counts and entrance
 * indexes.
 */
using System.Collections.Generic;

// A PvE defense raid: waves of sub-waves of raiders coming in through the dungeon's entrances.
public class PVEDefenseRaidData
{
    public class Delay
    {
        public bool spawn_now;
        public uint time_ms;
    }

    public class Reward
    {
        public uint gold;
        public uint stone;
        public uint mana;
        public uint gem;
    }

    public class Wave
    {
        public class SubWave
        {
            public class PVERaiderInfo
            {
                public string creature_type;
                public int tier;
                public uint number_to_spawn;
                public int entrance;
            }

            public Delay delay;
            public PVERaiderInfo[] raiders;
        }

        public Delay delay;
        public List<SubWave> subwaves = new List<SubWave>();
        public Reward reward;
    }

    public string raid_name;
    public RaidType type = RaidType.RAID_DEFEND;
    public string model_suffix;
    public string schedule_key;
    public List<Wave> waves = new List<Wave>();

    /// <summary>
    /// JsonIgnore keeps Newtonsoft from reading or writing this progress counter, so it exists only
    /// at runtime.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public uint NumWavesCompleted { get; set; }
    /// <summary>
    /// A raid counts as scheduled exactly when schedule_key is non-null and non-empty.
    /// </summary>
    public bool IsScheduleRaid { get { return !string.IsNullOrEmpty(schedule_key); } }
}
