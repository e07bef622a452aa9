using System.Collections.Generic;

// The result of one raid as the server keeps it (also the entries of the player's replay list).
public class CombatSummary
{
    public class ResourceBonus
    {
        public string type;
        public uint gold;
        public uint stone;
        public uint points;
        public uint gems;
    }

    public bool victory;
    public int gold;
    public int stone;
    public uint gems;
    public uint revive_gems; // paid during the raid, charged by the server with the result
    public uint dreadstone;
    public uint battle_points_delta;
    public uint damage_percent;
    public bool destroyed_heart;
    public bool allow_revenge;
    public ulong player_id;
    public string player_name;
    public uint player_elo;
    public int elo_delta;
    public uint guild_icon;
    public string guild_name;
    public uint attacker_guild_icon;
    public long attack_time;
    public long replay_exp;
    public uint replay_version;
    public uint client_replay_version;
    public string replay_name;
    public RaidType raid_type;
    public bool resource_bonus_awarded;
    public bool bp_bonus_awarded;
    public int bonus_gold;
    public int bonus_stone;
    public int bonus_bp;
    public string active_immortal_used;
    public bool active_immortal_knocked_down; // it fell and was not revived: the server starts its recovery
    public string captured_immortal_used;
    public string guild_banner_used;
    public string captured_target_immortal;
    public Dictionary<string, uint> creatures = new Dictionary<string, uint>();
    public Dictionary<string, uint> spells = new Dictionary<string, uint>();
    public List<ResourceBonus> resource_bonuses = new List<ResourceBonus>();

    public bool UsedActiveImmortal() { return !string.IsNullOrEmpty(active_immortal_used); }
    public bool UsedCapturedImmortal() { return !string.IsNullOrEmpty(captured_immortal_used); }
    public bool UsedGuildBanner() { return !string.IsNullOrEmpty(guild_banner_used); }
    public bool CapturedTargetImmortal() { return !string.IsNullOrEmpty(captured_target_immortal); }
}
