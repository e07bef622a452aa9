using UnityEngine;
using System.Collections.Generic;
using System;

////////////////////////////////////////////////////////////////////////////////////////////
//
// server-based game-play constants
//
////////////////////////////////////////////////////////////////////////////////////////////
public class CoreData
{
    public uint replay_version;

    public uint mine_time_soft_rock = 1;    // time in seconds to mine a soft piece of rock
    public uint mine_time_alt_rock = 1;     // time in seconds to mine a alt piece of rock
    public uint mine_time_hard_rock = 1;    // time in seconds to mine a hard piece of rock
    public uint mine_time_golden_oldie = 1; // time in seconds to mine a golden_oldie piece of rock
    public uint mine_time_punk_rock = 1;    // time in seconds to mine a punk_rock piece of rock

    public uint health_soft_rock = 100;    // health of a soft piece of rock
    public uint health_alt_rock = 150;     // health of an alt piece of rock
    public uint health_hard_rock = 200;    // health of a hard piece of rock
    public uint health_golden_oldie_rock = 250;    // health of a golden_oldie piece of rock
    public uint health_punk_rock = 300;    // health of a punk_rock piece of rock

    public uint heart_req_alt_rock = 3; //  #num heart to dig into alt_rock
    public uint heart_req_hard_rock = 6; // #num heart to dig into hard_rock

    public uint working_imp_move_speed = 400;  // move speed of an imp dashing

    public uint[] imp_gem_costs;                    // cost of subsequently hiring imps
    public uint[] imp_slap_durations_m;             // slap duration per imp (in minutes). If there's N imps in the vector, the (N+1)th imp adds 0 slap time
    public uint rename_dungeon_gem_cost;            // gem cost of renaming dungeon
    public uint spender_package_enabled;

    public uint tutorial_defense_raid_reward_gold_amount;   // gold gift when triggering first a defense raid
    public uint tutorial_defense_raid_reward_stone_amount;  // stone gift when triggering first a defense raid
    public uint tutorial_attack_raid_reward_gold_amount;    // gold gift when triggering first an attack raid
    public uint tutorial_attack_raid_reward_stone_amount;   // stone gift when triggering first an attack raid

    public uint[] rush_gems_at_m;
    public uint[] rush_gems_h_multiply;
    public uint[] rush_gems_add;

    public uint[] purchase_resources_at;
    public uint[] purchase_resources_divide;
    public uint[] purchase_resources_add;

    public int starting_gems;

    public uint[] matchmaking_gold_cost;

    public uint refill_mana_gem_cost_base;
    public float refill_mana_gem_cost_per_mana = 1.0f;

    public uint capture_immortal_gold_cost;
    public uint capture_immortal_gem_cost;
    public uint capture_knockdown_time_mult;

    public uint cancel_building_refund_percent;     // % of original gold/stone cost for funding a building that's refundable when cancelling the request
    public uint research_spell_refund_percent;      // % of original gold/stone cost for researching a spell that's refundable when cancelling the request
    public uint train_creature_refund_percent;      // % of original gold/stone cost for training a creature that's refundable when cancelling the request

    public uint percent_gold_in_treasuries;
    public uint percent_stone_in_warehouses;
    public uint percent_gold_from_collectors;
    public uint percent_stone_from_collectors;

    public float rush_timer_s = 2.0f;
    public uint rush_timer_min_gems = 100;
    public uint test_your_dungeon_gold_cost = 200; // gold cost of testing a player's dungeon raid

    public uint daily_raid_bonus_gems_per_day;      // # of gems for winning a raid on a daily basis for eg. x gems daily

    public uint daily_raid_bonus_gems_per_star;     // # of gems for winning a raid per star; # of gems increases for each star earned (regardless of whether it's same raid on same day, eg. x gems for 1 star; 2x gems for 2 stars, 3x gem for 3 stars)

    public uint revenge_bonus_gems_per_star;        // # of gems for winning a revenge raid (regardless of whether it's same raid on same day, eg. x gems for 1 star; 2x gems for 2 stars, 3x gem for 3 stars)

    public long unlock_leaderboard_min_account_age_h;

    public uint unlock_leaderboard_min_trophies;

    public long unlock_notifications_min_account_age_h;

    public uint tournament_start_lead_time_h;
    public uint tournament_end_lead_time_h;

    public uint pre_combat_first_strike_boost_id;   // id of first strike pre-combat boost
    public uint pre_combat_scouting_boost_id;       // id of scouting pre-combat boost
    public uint post_combat_premium_boost_id = uint.MaxValue;

    /// <summary>
    /// 0 when no imp prices are loaded.
    /// </summary>
    public uint max_imps { get { return (imp_gem_costs != null ? (uint)imp_gem_costs.Length : 0); } }

    public uint dungeon_name_min_length = 2;
    public uint dungeon_name_max_length = 16;
    public uint guild_name_min_length = 3;
    public uint guild_name_max_length = 32;
    public uint num_default_dungeon_names;

    public uint form_message_character_limit = 4096;
    public uint form_email_character_limit = 64;

    public float raid_duration_s = 60;

    public uint enable_non_active_friends;
    public uint building_level_badge_min_level;

    public uint[] level_thresholds;
    public uint days_to_delay_rate_my_app = 5;
    public uint num_raids_to_supress_rate_my_app = 3;
    public bool HaveAllCreatures() { return HaveAllDefs(creatures, m_creatureDefs); }
    public bool HaveAllBuildings() { return HaveAllDefs(buildings, m_buildingDefs); }
    public bool HaveAllSpells() { return HaveAllDefs(spells, m_spellDefs); }
    public bool HaveAllStatuses() { return HaveAllDefs(statuses, m_statusDefs); }
    public bool HaveAllDefenseRaidSummaries() { return HaveAllDefs(defense_raids, m_defenseRaidSummaries); }
    public bool HaveAllAttackRaidSummaries() { return HaveAllDefs(attack_raids, m_attackRaidSummaries); }
    /// <summary>
    /// Every listed creature, building, spell, status and raid name must resolve, and achievements,
    /// guild achievements and the store must be present. The other data properties are not checked.
    /// </summary>
    public bool HaveAllData() { return HaveAllCreatures()
                                && HaveAllBuildings()
                                && HaveAllSpells()
                                && HaveAllStatuses()
                                && HaveAllDefenseRaidSummaries()
                                && HaveAllAttackRaidSummaries()
                                && Achievements != null
                                && GuildAchievements != null
                                && Store != null; }

    public List<string> creatures = new List<string>();
    public List<string> additional_creature_skins = new List<string>();
    public List<string> buildings = new List<string>();
    public List<string> spells = new List<string>();
    public List<string> statuses = new List<string>();

    public List<string> defense_raids = new List<string>();
    public List<string> attack_raids = new List<string>();
    public List<List<PVERaid>> pve_campaigns = new List<List<PVERaid>>();

    public uint[] boosts_in_shop = { };

    public CombatScoreVars combat_score_variables = new CombatScoreVars();
    public class CombatScoreVars
    {
        public uint combat_score_power_rating_percent_tenths;   // 1-billion scaled percentage to boost the importance of your gear and skills in the combat score calculation. 1=0.001%, 1000=1%, 10,500 = 10.5%
    }

    public GuildVariables guild_variables = new GuildVariables();
    public class GuildVariables
    {
        public List<string>     guild_creatures = new List<string>();           // list of guild creatures

        public uint[]           population_cap_per_guild_level;                 // points that each guild level extends the creature limit for

        public uint             deposit_cooldown_time_secs = 1200;              // seconds before a troop that was deposited can be withdrawn
        public uint             withdrawl_cooldown_time_secs = 1200;            // seconds before a troop that was withdrawn can be re-hired
        public uint             donation_travel_time_secs = 60;                 // seconds before a donated troop arrives at the destination location
        public uint             max_troop_deposit_amount = 5;                   // maximum number of troops a donation is allowed to donate

        public uint             withdrawal_accelerate_cost = 200;               // cost of instantly completing a withdrawal
        public uint             donation_accelerate_cost = 200;                 // cost of instantly completing a donation
    }

    public List<WinStreakRaidBonus> win_streak_raid_bonuses = new List<WinStreakRaidBonus>();
    public class WinStreakRaidBonus
    {
        public uint streak;         // number of raids won in a row
        public uint bonus_percent;  // percentage attack/defense bonus
    }

    public MoreFriendsReward more_friends_reward;
    public class MoreFriendsReward
    {
        public uint gems;
        public uint dreadstone;
    }

    public List<DailyLoginReward> daily_login_rewards;
    public class DailyLoginReward
    {
        public uint min_friends;
        public uint gems;
        public uint dreadstone;
    }

    public List<SpenderPackage> spender_packages;
    public class SpenderPackage
    {
        public uint imp_num;
        public uint num_gems;
        public uint next_offer_delay_h;
    }

    public uint social_incentive_gem_rewards = 10;
    public int social_incentive_login_count = 8;

    public List<WhatsNewEntry> new_features = new List<WhatsNewEntry>();
    public class WhatsNewEntry
    {
        public string icon;
        public string title;
        public string desc;

        public string func;
        public string param;
    }

    public uint email_sign_up_gem_reward_amount = 5;

    public ulong spender_conversion_offer_duration_h = 72;
    public ulong spender_conversion_offer_visible_h = 24;   // # hours before the offer expires that we show a message letting the user know that they are losing out on a deal if they don't buy things

    public uint guild_creation_gem_cost = 200;

    public uint days_between_combat_reminders = 3;

    public void AddCreature(TieredCreatureData creature) { AddDef(creature, creature.unit_name, m_creatureDefs); }
    public void AddBuilding(TieredBuildingData building) { AddDef(building, building.building_name, m_buildingDefs); }
    public void AddSpell(TieredSpellData spell) { AddDef(spell, spell.spell_name, m_spellDefs); }
    public void AddStatus(StatusData status) { AddDef(status, status.status_name, m_statusDefs); }
    public void AddDefenseRaidSummary(DefenseRaidSummary raid) { AddDef(raid, raid.raid_name, m_defenseRaidSummaries); }
    public void AddAttackRaidSummary(PVEAttackRaidSummary raid) { AddDef(raid, raid.dungeon_name, m_attackRaidSummaries); }

    public TieredCreatureData GetTieredCreatureData(string name)    { return GetDef(name, m_creatureDefs); }
    public TieredBuildingData GetTieredBuildingData(string name)    { return GetDef(name, m_buildingDefs); }
    public TieredSpellData GetTieredSpellData(string name)          { return GetDef(name, m_spellDefs); }
    public StatusData GetStatusData(string name)                    { return GetDef(name, m_statusDefs); }
    public DefenseRaidSummary GetDefenseRaidSummary(string name)    { return GetDef(name, m_defenseRaidSummaries); }
    public PVEAttackRaidSummary GetAttackRaidSummary(string name)   { return GetDef(name, m_attackRaidSummaries); }

    public AchievementsData Achievements { get; set; }
    public GuildAchievementsData GuildAchievements { get; set; }
    public BoostData Boosts { get; set; }
    public StoreData Store { get; set; }
    public GuildPerkData GuildPerks { get; set; }
    public ScheduledEventData ScheduledEvents { get; set; }
    public ScheduledTournamentData ScheduledTournaments { get; set; }
    public LeagueData League { get; set; }
    public Challenges Challenges { get; set; }
    public QuestData Quests { get; set; }
    
    /// <summary>
    /// The data properties are overwritten outright, even with null. The definition maps are merged
    /// instead: entries from mergeWith replace same-named ones and keep the rest.
    /// </summary>
    public void MergeWith(CoreData mergeWith)
    {
        Achievements = mergeWith.Achievements;
        GuildAchievements = mergeWith.GuildAchievements;
        Boosts = mergeWith.Boosts;
        Store = mergeWith.Store;
		GuildPerks = mergeWith.GuildPerks;
        ScheduledEvents = mergeWith.ScheduledEvents;
        ScheduledTournaments = mergeWith.ScheduledTournaments;
        League = mergeWith.League;
        Challenges = mergeWith.Challenges;
        Quests = mergeWith.Quests;

        foreach (KeyValuePair<string, TieredCreatureData> kvp in mergeWith.m_creatureDefs)
        {
            AddCreature(kvp.Value);
        }
        foreach (KeyValuePair<string, TieredBuildingData> kvp in mergeWith.m_buildingDefs)
        {
            AddBuilding(kvp.Value);
        }
        foreach (KeyValuePair<string, TieredSpellData> kvp in mergeWith.m_spellDefs)
        {
            AddSpell(kvp.Value);
        }
        foreach (KeyValuePair<string, StatusData> kvp in mergeWith.m_statusDefs)
        {
            AddStatus(kvp.Value);
        }
        foreach (KeyValuePair<string, DefenseRaidSummary> kvp in mergeWith.m_defenseRaidSummaries)
        {
            AddDefenseRaidSummary(kvp.Value);
        }
        foreach (KeyValuePair<string, PVEAttackRaidSummary> kvp in mergeWith.m_attackRaidSummaries)
        {
            AddAttackRaidSummary(kvp.Value);
        }
    }

    /// <summary>
    /// True only when every listed name has a non-null def. An empty list is true. Defs whose names
    /// are not listed are not checked.
    /// </summary>
    private bool HaveAllDefs<T>(List<string> keys, Dictionary<string, T> defs) where T : class
    {
        foreach (string key in keys)
        {
            T def = null;
            defs.TryGetValue(key, out def);

            if (def == null)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// A null def is ignored, so the name stays unresolved and HaveAllData reports false. An
    /// existing key is replaced, so the latest definition wins.
    /// </summary>
    private void AddDef<T>(T def, string key, Dictionary<string, T> defs) where T : class
    {
        if (def != null)
        {
            if (defs.ContainsKey(key)) defs.Remove(key); // Only a case for the Editor server, because of hot updates.
            defs.Add(key, def);
        }
    }
    private T GetDef<T>(string key, Dictionary<string, T> defs) where T : class
    {
        T def = null;
        if (defs.TryGetValue(key, out def))
        {
            return def;
        }
        return null;
    }

    /// <summary>
    /// Null when no scheduled event data has been loaded.
    /// </summary>
    public ScheduledEventData.ScheduledEvent CurrentEvent { get { return ScheduledEvents != null ? ScheduledEvents.CurrentEvent : null; } }

    Dictionary<string, TieredCreatureData> m_creatureDefs = new Dictionary<string, TieredCreatureData>();
    Dictionary<string, TieredBuildingData> m_buildingDefs = new Dictionary<string, TieredBuildingData>();
    Dictionary<string, TieredSpellData> m_spellDefs = new Dictionary<string, TieredSpellData>();
    Dictionary<string, StatusData> m_statusDefs = new Dictionary<string, StatusData>();

    Dictionary<string, DefenseRaidSummary> m_defenseRaidSummaries = new Dictionary<string, DefenseRaidSummary>();
    Dictionary<string, PVEAttackRaidSummary> m_attackRaidSummaries = new Dictionary<string, PVEAttackRaidSummary>();

    List<string> m_strippedCreatures = new List<string>();
    List<string> m_strippedBuildings = new List<string>();
    List<string> m_strippedSpells = new List<string>();

    /// <summary>
    /// Filled lazily on first read and cached. Later changes to creatures are not seen. If every
    /// type is filtered out, the list stays empty and is rebuilt on each read.
    /// </summary>
    public List<string> CreatureTypes
    {
        get
        {
            if (m_strippedCreatures.Count == 0)
            {
                PopulateStrippedTypes(creatures, m_strippedCreatures);
            }
            return m_strippedCreatures;
        }
    }
    /// <summary>
    /// Same lazy cache as CreatureTypes, built from buildings.
    /// </summary>
    public List<string> BuildingTypes
    {
        get
        {
            if (m_strippedBuildings.Count == 0)
            {
                PopulateStrippedTypes(buildings, m_strippedBuildings);
            }
            return m_strippedBuildings;
        }
    }
    /// <summary>
    /// Same lazy cache as CreatureTypes, built from spells.
    /// </summary>
    public List<string> SpellTypes
    {
        get
        {
            if (m_strippedSpells.Count == 0)
            {
                PopulateStrippedTypes(spells, m_strippedSpells);
            }
            return m_strippedSpells;
        }
    }
    /// <summary>
    /// Clears first so a rebuild never appends duplicates.
    /// </summary>
    void PopulateStrippedTypes(List<string> types, List<string> strippedTypes)
    {
        strippedTypes.Clear();
        foreach (string type in types)
        {
            if (!DkUtil.IsPVEOrFTUEType(type))
            {
                strippedTypes.Add(type);
            }
        }
    }
    /// <summary>
    /// Zero mana is free. Any other amount costs the base plus at least 1 gem, even when the float
    /// product truncates to 0. For example, 5 mana at 0.1 gems per mana gives 0, which is raised to
    /// 1.
    /// </summary>
    public uint GetRefillManaGemCost(uint manaToFill)
    {
        if (manaToFill == 0)
        {
            return 0;
        }
        uint gemCostFromMana = (uint)(manaToFill * refill_mana_gem_cost_per_mana);
        gemCostFromMana = System.Math.Max(1, gemCostFromMana);
        return refill_mana_gem_cost_base + gemCostFromMana;
    }

    /// <summary>
    /// numImps is the number of imps already hired, so it indexes the next hire's price. Counts
    /// past the table give 0, and max_imps equals the table length.
    /// </summary>
    public uint GetImpGemCost(int numImps) { return numImps < imp_gem_costs.Length ? imp_gem_costs[numImps] : 0; }
    /// <summary>
    /// Counts past the table add no slap time, as the field comment on imp_slap_durations_m
    /// describes.
    /// </summary>
    public uint GetImpSlapDurationM(int numImps) { return numImps < imp_slap_durations_m.Length ? imp_slap_durations_m[numImps] : 0; }

    /// <summary>
    /// A tutorial dig-time override wins over the per-rock values. Tile types not listed return 0.
    /// </summary>
    public uint GetRockMineTimeMS(DungeonTileType tileType)
    {
        uint time = 0; // invalid

        int maxDigTimeOverrideValue;
        // The override is in seconds, like the mine_time fields, and is converted to ms.
        if (DkUtil.InAnyTutorial && MonoSingleton<TutorialController>.Instance.TryGetDigTimeOverride(out maxDigTimeOverrideValue))
        {
            return (uint)(maxDigTimeOverrideValue * 1000);
        }

        switch (tileType)
        {
            case DungeonTileType.DTT_SOFT_ROCK: time = mine_time_soft_rock * 1000; break;       // multiply by 1000 since time is specified in seconds
            case DungeonTileType.DTT_ALT_ROCK: time = mine_time_alt_rock * 1000; break;
            case DungeonTileType.DTT_HARD_ROCK: time = mine_time_hard_rock * 1000; break;
            case DungeonTileType.DTT_GOLDEN_OLDIE: time = mine_time_golden_oldie * 1000; break;
            case DungeonTileType.DTT_PUNK_ROCK: time = mine_time_punk_rock * 1000; break;
        }

        return time;
    }

    /// <summary>
    /// Tile types not listed return 0 health.
    /// </summary>
    public uint GetRockHealth(DungeonTileType tileType)
    {
        uint healthOut = 0;

        switch (tileType)
        {
            case DungeonTileType.DTT_SOFT_ROCK: healthOut = health_soft_rock; break;
            case DungeonTileType.DTT_ALT_ROCK: healthOut = health_alt_rock; break;
            case DungeonTileType.DTT_HARD_ROCK: healthOut = health_hard_rock; break;
            case DungeonTileType.DTT_GOLDEN_OLDIE: healthOut = health_golden_oldie_rock; break;
            case DungeonTileType.DTT_PUNK_ROCK: healthOut = health_punk_rock; break;
        }

        return healthOut;
    }

    /// <summary>
    /// Requires Boosts to be set. Returns null when no boost has the id.
    /// </summary>
    public Boost GetBoost(uint id)
    {
        return Boosts.boosts.Find(b => b.id == id);
    }
    /// <summary>
    /// Picks a price tier from rush_gems_at_m, whose minute thresholds must be ascending. The scan
    /// starts at index 1, so entry 0 is never compared and acts as the floor tier. The last tier
    /// whose threshold is at or below the time left is used. An empty or one-entry table always
    /// uses tier 0.
    /// </summary>
    public uint GetRushGems(long timeLeftMS)
    {
        // subtract a millisecond to make sure that when, the timer flips to 1 hours, 0minutes, the cost is like 120 gems not 180, and when it flips to 0 hours, 0 minutes, the cost is like 60 gems not 120
        if (timeLeftMS > 0)
            timeLeftMS -= 1;

        // Stops at the first threshold above the time left, then steps back one. For example, with
        // thresholds {0, 60} minutes and 3,600,000 ms left (3,599,999 after the subtraction), the
        // loop breaks at index 1 and tier 0 is used.
        int rushGemsIdx = 1;
        for (; rushGemsIdx < rush_gems_at_m.Length; ++rushGemsIdx)
        {
            if (timeLeftMS < (rush_gems_at_m[rushGemsIdx] * 60 * 1000))
            {
                break;
            }
        }
        --rushGemsIdx;
        // The multiply and add tables must have an entry for every tier reachable from
        // rush_gems_at_m. Otherwise the cost is 0.
        if (rushGemsIdx < rush_gems_h_multiply.Length && rushGemsIdx < rush_gems_add.Length)
        {
            // Widened to ulong before multiplying, so gems-per-hour times milliseconds does not
            // wrap in 32 bits.
            ulong gems = (rush_gems_h_multiply[rushGemsIdx] * (ulong)timeLeftMS);
            // For example, multiplier 60 and 3,599,999 ms give 215,999,940 / 3,600,000 = 59.
            // Adding rush_gems_add 60 gives 119.
            gems /= (60 * 60 * 1000); // divide by ms / h
            gems += rush_gems_add[rushGemsIdx];
            // Any valid tier costs at least 1 gem. Only a missing tier yields 0.
            return Math.Max((uint)gems, 1u);
        }
        return 0;
    }
    /// <summary>
    /// Same tier lookup as GetRushGems. purchase_resources_at must be ascending, and its entry 0 is
    /// the floor tier. For example, with at {0, 1000}, divide {10, 20} and add {5, 0}, buying 1500
    /// resources uses tier 1 and costs 1500/20 + 0 = 75.
    /// </summary>
    public uint GetResourceCost(uint resources)
    {
        int purchaseIdx = 1;
        for (; purchaseIdx < purchase_resources_at.Length; ++purchaseIdx)
        {
            if (resources < purchase_resources_at[purchaseIdx])
            {
                break;
            }
        }
        --purchaseIdx;
        // A zero divisor or a missing tier entry returns 0 instead of dividing.
        if (purchaseIdx < purchase_resources_divide.Length && purchaseIdx < purchase_resources_add.Length && purchase_resources_divide[purchaseIdx] != 0)
        {
            return resources/purchase_resources_divide[purchaseIdx] + purchase_resources_add[purchaseIdx];
        }
        return 0;
    }

    /// <summary>
    /// level_thresholds[i] is the experience needed to reach level i+1, and must be ascending. For
    /// example, with {0, 100, 250}, 120 experience gives level 2. Past the table the requirement is
    /// uint.MaxValue, which ends the loop.
    /// </summary>
    public uint CalculateLevel(uint experience)
    {
        uint level = 1;
        while (experience >= GetRequiredExperience(level + 1))
        {
            level++;
        }
        return level;
    }

    /// <summary>
    /// Level 0 or below needs 0. Level 1 needs level_thresholds[0]. A level beyond the table, or a
    /// missing table, needs uint.MaxValue.
    /// </summary>
    public uint GetRequiredExperience(uint level)
    {
        int index = (int)level - 1;
        if (index < 0) return 0;
        if (level_thresholds == null || index >= level_thresholds.Length) return uint.MaxValue;
        return level_thresholds[index];
    }

    /// <summary>
    /// Requires spender_packages to be set. Returns the first package for that imp count, or null.
    /// </summary>
    public SpenderPackage GetSpenderPackage(uint numImps)
    {
        foreach (SpenderPackage package in spender_packages)
        {
            if (package.imp_num == numImps)
            {
                return package;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for an unknown name. The tier is resolved by TieredCreatureData.
    /// </summary>
    public CreatureData GetCreatureData(string name, int tier)
    {
        TieredCreatureData tiered = GetTieredCreatureData(name);
        if(tiered != null)
        {
            return tiered.GetTier(tier);
        }
        return null;
    }
    public BuildingData GetBuildingData(string name, int tier)
    {
        TieredBuildingData tiered = GetTieredBuildingData(name);
        if (tiered != null)
        {
            return tiered.GetTier(tier);
        }
        return null;
    }
    public SpellData GetSpellData(string name, int tier)
    {
        TieredSpellData tiered = GetTieredSpellData(name);
        if (tiered != null)
        {
            return tiered.GetTier(tier);
        }
        return null;
    }

    /// <summary>
    /// daily_login_rewards must be sorted by ascending min_friends and must be set. The result is
    /// the gems of the last entry whose min_friends is at or below numFriends, or 0 if the first
    /// entry is not reached. For example, with entries {0, 1 gem} and {5, 3 gems}, 4 friends gives
    /// 1 gem.
    /// </summary>
    public uint GetTributeGems(int numFriends)
    {
        uint gems = 0;
        foreach (DailyLoginReward reward in daily_login_rewards)
        {
            if (numFriends < reward.min_friends)
            {
                return gems;
            }
            gems = reward.gems;
        }
        return gems;
    }

    /// <summary>
    /// Same rule as GetTributeGems, applied to the dreadstone amount.
    /// </summary>
    public uint GetTributeDreadstones(int numFriends)
    {
        uint stones = 0;
        foreach (DailyLoginReward reward in daily_login_rewards)
        {
            if (numFriends < reward.min_friends)
            {
                return stones;
            }
            stones = reward.dreadstone;
        }
        return stones;
    }

}
