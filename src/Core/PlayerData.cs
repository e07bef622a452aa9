/*
 * Holds the player's state as deserialized from the server's snake_case fields and applies local
 * changes to it. Resource changes go through ChangeResource, which works in long arithmetic,
 * clamps into range and raises the matching change event. The PascalCase properties set the same
 * fields and raise the same events. Spell research and creature training are finished by polling
 * UpdateSpellResearch and UpdateTrainingCreature, which check their timers and clear the
 * in-progress state. Raid results and resupply go through the same resource calls, while boosts
 * and achievements append to their lists and raise their events.
 */
using System;
using System.Collections.Generic;
using dkprotocol;

// The player as the server sends it (snake_case fields) with the change events the HUD follows.
// gold/Gold, stone/Stone, dreadstones/Dreadstones ... are one storage under two names.
public class PlayerData
{
    public delegate void AchievementUnlockedHandler(string key, uint rank);
    public delegate void PowerRatingUpdatedHandler(uint powerRating);

    /// <summary>
    /// Looked up by type plus raid_name; HasCompletedPVERaid reads victory from it.
    /// </summary>
    public class CompletedPVERaidRecord
    {
        public RaidType type;
        public string raid_name;
        public uint gold_plundered;
        public uint stone_plundered;
        public bool immortal_captured;
        public bool victory;
    }

    public class Portal
    {
        public string creature_type;
        public AdjustableTimer summon_timer = new AdjustableTimer();
    }

    public class SpellTier
    {
        public string spell;
        public int tier;
        public uint experience;
    }

    public class ActivePerkData
    {
        public uint id;
        public uint level;
    }

    public class ActiveBoost
    {
        public uint boost_id;
        public BoostType type;
        /// <summary>
        /// Compared with SyncClock.Current by IsBoostActive, so an expired entry stays in the list
        /// but no longer counts.
        /// </summary>
        public long end_time_ms;
    }

    public class League
    {
        public string name;
        public string icon;
        public uint min_elo;
        public bool was_promoted;
        public bool was_demoted;
    }

    public class ChallengeOverrides
    {
        public int mana;
    }

    public class CachedAchievement
    {
        public string key;
        public uint rank;
    }

    public class CreatureTier
    {
        public string creature;
        public uint tier;
    }

    public ulong id;
    public string dungeon_name = string.Empty;
    public uint experience;
    public uint gems;
    /// <summary>
    /// Writing this field directly raises no event; Gold or AddResource write it and notify
    /// listeners.
    /// </summary>
    public uint gold;
    public uint stone;
    /// <summary>
    /// Mana has no property, so ChangeResource raises ManaChanged itself after writing the field.
    /// </summary>
    public uint mana;
    public uint dreadstones;
    public uint max_gold;
    public uint max_stone;
    public uint max_mana;
    public uint elo_rating;
    public uint power_rating;
    public uint combat_points;
    public uint combat_points_deductable;
    public uint combat_points_lifetime;
    public uint dungeon_hearts_destroyed;
    public uint win_streak;
    public uint daily_raid_bonus_gems_remaining;
    public int num_imps;
    public TutorialSequenceID saved_tutorial_sequence;
    public bool completed_tutorial_attack_raid;
    public bool completed_tutorial_defense_raid;
    public bool m_playerIsSeekingRevenge;
    public bool is_pve_attack_raid_player;

    /// <summary>
    /// -1 means no offer is running; SpenderConversionOfferTimeRemainingMS returns 0 in that case.
    /// </summary>
    public long spender_conversion_offer_start_time = -1;
    public long spender_conversion_offer_duration_ms;
    public bool acknowledged_spender_conversion_offer;
    public uint cached_total_spent_dpm;
    public uint highest_friend_count;
    public long last_daily_login_claimed_timestamp_ms;

    public uint guild_icon;
    public string guild_name = string.Empty;
    public League league = new League();
    public ChallengeOverrides challenge_overrides = new ChallengeOverrides();

    public string research_spell = string.Empty;
    public long research_spell_start_time;
    public string train_creature = string.Empty;
    /// <summary>
    /// UpdateTrainingCreature completes training only once this timer reports HasElapsed.
    /// </summary>
    public AdjustableTimer train_creature_timer = new AdjustableTimer();
    public AdjustableTimer guild_minion_withdrawl_cooldown_timer = new AdjustableTimer();
    public List<Portal> portals = new List<Portal>();
    public List<string> summon_queue = new List<string>();

    public ArmyData army = new ArmyData();
    public DungeonData dungeon;
    public List<SpellTier> spells = new List<SpellTier>();
    public List<CreatureTier> creature_tiers = new List<CreatureTier>();
    public List<ActivePerkData> active_perks = new List<ActivePerkData>();
    public List<ActiveBoost> active_boosts = new List<ActiveBoost>();
    /// <summary>
    /// Extra speed per timer type in percent, added to 100 by CalcTimerSpeed.
    /// </summary>
    public Dictionary<AdjustableTimer.TimerType, int> timer_speed_bonus_percent = new Dictionary<AdjustableTimer.TimerType, int>();
    public List<CompletedPVERaidRecord> completed_pve_raids = new List<CompletedPVERaidRecord>();
    public List<CombatSummary> combat_summaries = new List<CombatSummary>();
    public List<CachedAchievement> cached_achievements = new List<CachedAchievement>();
    /// <summary>
    /// Written by UnlockAchievement. cached_achievements is a separate list that
    /// GetCachedAchievements returns.
    /// </summary>
    public List<CachedAchievement> achievements = new List<CachedAchievement>();
    public List<string> completed_challenges = new List<string>();
    public List<NotificationData.Message> notifications = new List<NotificationData.Message>();

    public event Action<uint> GemsChanged;
    public event Action<uint> GoldChanged;
    public event Action<uint> StoneChanged;
    public event Action<uint> ManaChanged;
    public event Action<uint> DreadstonesChanged;
    public event Action<uint> MaxGoldChanged;
    public event Action<uint> MaxStoneChanged;
    public event Action<uint> MaxManaChanged;
    public event Action<uint> ELORatingChanged;
    public event Action<uint> CombatPointsDeductableChanged;
    public event Action<uint> CombatPointsChanged;
    public event PowerRatingUpdatedHandler PowerRatingUpdated;
    public event AchievementUnlockedHandler AchievementUnlocked;
    public event Action<uint, ulong, long> BoostGranted;
    public event Action ResearchSpellStarted;
    public event Action ResearchSpellEnded;
    public event Action<string> TrainCreatureStarted;
    public event Action<string> TrainCreatureEnded;
    public event Action<IntVector2, uint, uint, uint> DigResourceUpdated;

    /// <summary>
    /// JsonIgnore keeps these properties out of Newtonsoft serialization, so each value is written
    /// once, under its snake_case field.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public DungeonData Dungeon { get { return dungeon; } set { dungeon = value; } }

    [Newtonsoft.Json.JsonIgnore] public uint Gold { get { return gold; } set { gold = value; Raise(GoldChanged, value); } }
    [Newtonsoft.Json.JsonIgnore] public uint Stone { get { return stone; } set { stone = value; Raise(StoneChanged, value); } }
    [Newtonsoft.Json.JsonIgnore] public uint Dreadstones { get { return dreadstones; } set { dreadstones = value; Raise(DreadstonesChanged, value); } }
    [Newtonsoft.Json.JsonIgnore] public uint CombatPoints { get { return combat_points; } set { combat_points = value; Raise(CombatPointsChanged, value); } }
    [Newtonsoft.Json.JsonIgnore] public uint MaxGold { get { return max_gold; } set { max_gold = value; Raise(MaxGoldChanged, value); } }
    [Newtonsoft.Json.JsonIgnore] public uint MaxStone { get { return max_stone; } set { max_stone = value; Raise(MaxStoneChanged, value); } }
    [Newtonsoft.Json.JsonIgnore] public uint MaxMana { get { return max_mana; } set { max_mana = value; Raise(MaxManaChanged, value); } }

    [Newtonsoft.Json.JsonIgnore] public uint Level
    {
        // Level comes from experience through CoreData, and is 1 while CoreData is not loaded.
        get { return GameManager.CoreData != null ? GameManager.CoreData.CalculateLevel(experience) : 1u; }
    }

    [Newtonsoft.Json.JsonIgnore] public bool IsPVEAttackRaidPlayer { get { return is_pve_attack_raid_player; } }

    // Time left on the spender offer; 0 when none runs.
    [Newtonsoft.Json.JsonIgnore] public long SpenderConversionOfferTimeRemainingMS
    {
        get
        {
            if (spender_conversion_offer_start_time < 0) return 0;
            // With start 10,000, duration 60,000 and now 50,000, 20,000 ms remain. Once past the
            // end the result stays at 0.
            return Math.Max(0L, spender_conversion_offer_start_time + spender_conversion_offer_duration_ms - SyncClock.Current);
        }
    }

    private static void Raise(Action<uint> handler, uint value)
    {
        if (handler != null) handler(value);
    }

    private static uint Clamp(long value, uint max)
    {
        // Converts a long into the 0 to max range: -100 becomes 0, and 1,200 with a max of 1,000
        // becomes 1,000.
        return (uint)Math.Max(0L, Math.Min(value, (long)max));
    }

    // Gold, stone and mana stop at their storage; gems, points and dreadstones have no cap.
    public void AddResource(ResourceMeter.Resource resource, uint amount, string source)
    {
        ChangeResource(resource, amount);
    }

    public void DeductResource(ResourceMeter.Resource resource, uint amount, string source)
    {
        // The amount is negated as a long, so even a uint near its maximum becomes a valid
        // negative delta.
        ChangeResource(resource, -(long)amount);
    }

    /// <summary>
    /// Unknown resource types fall through the switch and change nothing.
    /// </summary>
    private void ChangeResource(ResourceMeter.Resource resource, long delta)
    {
        switch (resource)
        {
            case ResourceMeter.Resource.Gems: gems = Clamp(gems + delta, uint.MaxValue); Raise(GemsChanged, gems); break;
            // The cap is max_gold when adding, so 900 + 300 with a 1,000 store gives 1,000. When
            // deducting, the cap is the current amount, so 1,500 held over a 1,000 store minus 200
            // keeps 1,300.
            case ResourceMeter.Resource.Gold: Gold = Clamp(gold + delta, Math.Max(max_gold, delta < 0 ? gold : 0u)); break;
            case ResourceMeter.Resource.Stone: Stone = Clamp(stone + delta, Math.Max(max_stone, delta < 0 ? stone : 0u)); break;
            case ResourceMeter.Resource.Mana: mana = Clamp(mana + delta, Math.Max(max_mana, delta < 0 ? mana : 0u)); Raise(ManaChanged, mana); break;
            case ResourceMeter.Resource.Dreadstones: Dreadstones = Clamp(dreadstones + delta, uint.MaxValue); break;
            case ResourceMeter.Resource.Battle:
                // Battle changes only the deductable points, not combat_points or the lifetime
                // count.
                combat_points_deductable = Clamp(combat_points_deductable + delta, uint.MaxValue);
                Raise(CombatPointsDeductableChanged, combat_points_deductable);
                break;
            case ResourceMeter.Resource.ELORating: elo_rating = Clamp(elo_rating + delta, uint.MaxValue); Raise(ELORatingChanged, elo_rating); break;
            case ResourceMeter.Resource.PowerRating:
                power_rating = Clamp(power_rating + delta, uint.MaxValue);
                if (PowerRatingUpdated != null) PowerRatingUpdated(power_rating);
                break;
        }
    }

    // What a dug-out cube held lands on the player; DigResourceUpdated shows the find.
    public void AddDigResource(IntVector2 position, DungeonCubeResourceType type, uint amount)
    {
        // Only gold and stone finds pay out. Any other type adds nothing, yet DigResourceUpdated
        // still fires, with zeros.
        uint gold = type == DungeonCubeResourceType.DCRT_GOLD ? amount : 0u;
        uint stone = type == DungeonCubeResourceType.DCRT_STONE ? amount : 0u;
        if (gold > 0) AddResource(ResourceMeter.Resource.Gold, gold, "dig");
        if (stone > 0) AddResource(ResourceMeter.Resource.Stone, stone, "dig");
        if (DigResourceUpdated != null) DigResourceUpdated(position, gold, stone, 0u);
    }

    public uint GetRefillManaCost()
    {
        if (GameManager.CoreData == null || mana >= max_mana) return 0;
        // Charges only for the missing mana: max 500 with 320 held asks CoreData for the cost of
        // 180.
        return GameManager.CoreData.GetRefillManaGemCost(max_mana - mana);
    }

    public SpellTier GetSpellTierProgress(string spell)
    {
        // Returns the first entry for the spell, or null when it is unknown.
        return spells.Find(s => s.spell == spell);
    }

    public bool SpellKnown(string spell)
    {
        return GetSpellTierProgress(spell) != null;
    }

    public int GetSpellTier(string spell)
    {
        SpellTier progress = GetSpellTierProgress(spell);
        // Unknown spells report tier 0, the same as a learned spell at tier 0; SpellKnown tells
        // the two apart.
        return progress != null ? progress.tier : 0;
    }

    public SpellData GetCurrentSpellData(string spell)
    {
        return GameManager.CoreData != null ? GameManager.CoreData.GetSpellData(spell, GetSpellTier(spell)) : null;
    }

    public uint GetCreatureTier(string creature)
    {
        CreatureTier entry = creature_tiers.Find(c => c.creature == creature);
        return entry != null ? entry.tier : 0u;
    }

    public int CalcTimerSpeed(AdjustableTimer.TimerType type)
    {
        int bonus;
        timer_speed_bonus_percent.TryGetValue(type, out bonus);
        // A missing entry leaves bonus at 0, giving 100. A bonus of 25 gives 125.
        return 100 + bonus;
    }

    public CompletedPVERaidRecord GetCompletedPveRecord(RaidType type, string raidName)
    {
        return completed_pve_raids.Find(r => r.type == type && r.raid_name == raidName);
    }

    // Won, or opened by winning the raid before it in its campaign: the raid list and the PvE button take it as reached.
    public bool HasCompletedPVERaid(RaidType type, string raidName)
    {
        CompletedPVERaidRecord record = GetCompletedPveRecord(type, raidName);
        if (record != null && record.victory)
            return true;
        // Without CoreData the loop runs over an empty list, so only a recorded victory counts.
        foreach (List<PVERaid> campaign in GameManager.CoreData != null ? GameManager.CoreData.pve_campaigns : new List<List<PVERaid>>())
        {
            int index = campaign.FindIndex(r => r.type == type && r.raid_name == raidName);
            // Index 0 (the first raid) and -1 (not in this campaign) have no predecessor. For the
            // third raid, a victory in the second unlocks it.
            CompletedPVERaidRecord previous = index > 0 ? GetCompletedPveRecord(campaign[index - 1].type, campaign[index - 1].raid_name) : null;
            if (previous != null && previous.victory)
                return true;
        }
        return false;
    }

    // A boost the server granted, of its CoreData type: active until endTime (ms); the raid's boost bar slides out.
    public void GrantBoost(uint boostId, ulong endTime, long cooldown)
    {
        Boost granted = GameManager.CoreData != null && GameManager.CoreData.Boosts != null ? GameManager.CoreData.GetBoost(boostId) : null;
        // If CoreData is missing or does not know the id, the boost is stored with the default
        // BoostType. Granting the same id twice adds two entries.
        active_boosts.Add(new ActiveBoost { boost_id = boostId, type = granted != null ? granted.type : default(BoostType), end_time_ms = (long)endTime });
        if (BoostGranted != null) BoostGranted(boostId, endTime, cooldown);
    }

    public bool IsBoostActive(BoostType type)
    {
        // Only boosts whose end time is still in the future on the server clock count.
        return active_boosts.Exists(b => b.type == type && b.end_time_ms > SyncClock.Current);
    }

    public DungeonData.Building GetDungeonHeart()
    {
        return dungeon != null ? dungeon.GetDungeonHeart() : null;
    }

    public List<CachedAchievement> GetCachedAchievements()
    {
        // Returns the list itself, so changes made by the caller change this player's data.
        return cached_achievements;
    }

    // The server reports an achievement rank (1-based) the player reached.
    public void UnlockAchievement(string key, uint rank)
    {
        CachedAchievement reached = achievements.Find(a => a.key == key);
        if (reached == null) achievements.Add(new CachedAchievement { key = key, rank = rank });
        else if (rank > reached.rank) reached.rank = rank;
        if (AchievementUnlocked != null) AchievementUnlocked(key, rank);
    }

    // The highest rank (1-based) of the achievement the player has reached; 0 for none.
    public uint GetAchievementRank(string key)
    {
        CachedAchievement reached = achievements.Find(a => a.key == key);
        return reached != null ? reached.rank : 0;
    }

    // The notifications whose time window holds the current server time.
    public List<NotificationData.Message> CollectAllNotificationMessages()
    {
        List<NotificationData.Message> result = new List<NotificationData.Message>();
        long now = SyncClock.Current;
        foreach (NotificationData.Message message in notifications)
        {
            long start = message.GetStartTimeMS();
            long end = message.GetEndTimeMS();
            // A start or end of 0 or less means no bound on that side. The end is exclusive, so a
            // message ending exactly now is left out.
            if ((start <= 0 || start <= now) && (end <= 0 || now < end))
            {
                result.Add(message);
            }
        }
        return result;
    }

    // A finished research teaches the spell (or its next tier).
    public void UpdateSpellResearch()
    {
        if (string.IsNullOrEmpty(research_spell) || GameManager.CoreData == null) return;
        TieredSpellData data = GameManager.CoreData.GetTieredSpellData(research_spell);
        // The research time is given in minutes: 30 becomes 1,800,000 ms. Without tiered data the
        // duration is 0, so the first call after the start completes it.
        long durationMS = data != null ? (long)data.research_time_m * 60L * 1000L : 0L;
        if (SyncClock.Current < research_spell_start_time + durationMS) return;
        SpellTier progress = GetSpellTierProgress(research_spell);
        // A newly learned spell enters at tier 0; an already known spell goes up one tier.
        if (progress == null) spells.Add(new SpellTier { spell = research_spell, tier = 0 });
        else progress.tier++;
        research_spell = string.Empty;
        research_spell_start_time = 0;
        if (ResearchSpellEnded != null) ResearchSpellEnded();
    }

    // A finished training raises the creature's tier.
    public void UpdateTrainingCreature()
    {
        if (string.IsNullOrEmpty(train_creature) || !train_creature_timer.HasElapsed) return;
        // The name is copied before train_creature is cleared, so the lookup and
        // TrainCreatureEnded still get it.
        string creature = train_creature;
        CreatureTier entry = creature_tiers.Find(c => c.creature == creature);
        // A first training stores tier 1, since untrained creatures already read as 0 through
        // GetCreatureTier.
        if (entry == null) creature_tiers.Add(new CreatureTier { creature = creature, tier = 1 });
        else entry.tier++;
        train_creature = string.Empty;
        train_creature_timer.Clear();
        if (TrainCreatureEnded != null) TrainCreatureEnded(creature);
    }

    // A replayed opponent shows its storage as exactly what it holds (plus padding).
    public void SetMaxResourcesToCurrent(uint padding)
    {
        // Goes through the properties, so MaxGoldChanged, MaxStoneChanged and MaxManaChanged fire
        // for listeners.
        MaxGold = gold + padding;
        MaxStone = stone + padding;
        MaxMana = mana + padding;
    }

    // Resupply puts back the mana and the troops spent in the raid.
    public void DoResupply(ResupplyData data)
    {
        if (data == null) return;
        // Uses AddResource, so restored mana still stops at max_mana.
        AddResource(ResourceMeter.Resource.Mana, data.mana, "resupply");
        foreach (KeyValuePair<string, uint> kvp in data.army_creatures) army.Add(kvp.Key, kvp.Value, ArmyType.ARMY_HOME);
        foreach (KeyValuePair<string, uint> kvp in data.guild_creatures) army.Add(kvp.Key, kvp.Value, ArmyType.ARMY_GUILD);
        if (!string.IsNullOrEmpty(data.active_immortal)) army.active_immortal = data.active_immortal;
        if (data.captured_immortal != null) army.captured_immortal = data.captured_immortal;
    }

    // The raid's result lands on the player: loot, trophies, the win streak (counted in PvP raids) and the army it used up.
    public void PostRaidUpdate(CombatSummary summary)
    {
        if (summary == null) return;
        // Loot passes through AddResource, so gold and stone are capped by storage while gems and
        // dreadstones are not.
        if (summary.gold > 0) AddResource(ResourceMeter.Resource.Gold, (uint)summary.gold, "raid");
        if (summary.stone > 0) AddResource(ResourceMeter.Resource.Stone, (uint)summary.stone, "raid");
        if (summary.gems > 0) AddResource(ResourceMeter.Resource.Gems, (uint)summary.gems, "raid");
        if (summary.dreadstone > 0) AddResource(ResourceMeter.Resource.Dreadstones, (uint)summary.dreadstone, "raid");
        if (summary.elo_delta > 0) AddResource(ResourceMeter.Resource.ELORating, (uint)summary.elo_delta, "raid");
        else if (summary.elo_delta < 0) DeductResource(ResourceMeter.Resource.ELORating, (uint)(-summary.elo_delta), "raid");
        // Only PvP raids touch the streak: a win adds one, a loss resets it to 0.
        if (GameManager.CombatType == CombatType.CT_PVP) win_streak = summary.victory ? win_streak + 1 : 0;
        // Each creature the summary lists is taken from the home army by the count used.
        foreach (KeyValuePair<string, uint> used in summary.creatures) army.Remove(used.Key, (int)used.Value, ArmyType.ARMY_HOME);
    }
}
