/*
 * Tracks one raid from its first action to its result. StartCombat sets Started once and raises
 * OnCombatStart. Deploys and spells are counted per type, while damage percent, heart state and
 * taken resources are recomputed from the live buildings whenever they are asked for. EndCombat
 * freezes a CombatSummary from those values and passes it to SendCombatEnd, which runs at most
 * once. With a server session the summary goes out as a CombatEnd message, and OnCombatResults
 * fires when the reply arrives; in a test combat or a replay it fires at once. Most outside state
 * comes through GameManager statics such as Layout, PvpPlayer and CurrentPlayer.
 */
using System;
using System.Collections.Generic;
using dkprotocol;

// One raid: start and end, damage percent and stars, the heart, the resources and combat points
// taken, the units and spells used, the end conditions, and the CombatSummary sent to the server.
public class CombatManager
{
    /// <summary>
    /// GetDamagePercent takes this mode, but TOTAL is the only value there is.
    /// </summary>
    public enum CalculateDamagePercentMode { TOTAL }
    public enum CombatStartReason { DEPLOY, CAST_SPELL }

    /// <summary>
    /// Raised only by the first StartCombat call; CombatController hides the start banner on it.
    /// </summary>
    public event Action OnCombatStart;
    /// <summary>
    /// Raised by EndCombat after the summary is built and before it is sent, so a listener that
    /// calls GetCombatSummary already gets the final local summary.
    /// </summary>
    public event Action OnCombatEnd;
    /// <summary>
    /// Raised once the result is final: either when the server replies, or straight from
    /// SendCombatEnd when there is no server session.
    /// </summary>
    public event Action OnCombatResults;
    // A building gave up more of a resource: the building, the resource and the amount more.
    public event Action<Building, DungeonCubeResourceType, int> ResourcesCollected;

    /// <summary>
    /// Counts per spell type. TryGetValue leaves a new key at 0, so the first cast stores 1.
    /// </summary>
    private readonly Dictionary<string, uint> m_spellsUsed = new Dictionary<string, uint>();
    /// <summary>
    /// Counts per creature type, immortals included; BuildSummary copies it and GetResupplyData
    /// reads it.
    /// </summary>
    private readonly Dictionary<string, uint> m_creaturesDeployed = new Dictionary<string, uint>();
    /// <summary>
    /// Total taken per resource. Each UpdateCollectedResources pass overwrites it; nothing is added
    /// to it.
    /// </summary>
    private readonly Dictionary<DungeonCubeResourceType, int> m_collected = new Dictionary<DungeonCubeResourceType, int>();
    /// <summary>
    /// The last share computed for each building and resource pair, so the next pass can report
    /// only the increase through ResourcesCollected.
    /// </summary>
    private readonly Dictionary<KeyValuePair<Building, DungeonCubeResourceType>, long> m_collectedFrom = new Dictionary<KeyValuePair<Building, DungeonCubeResourceType>, long>();
    /// <summary>
    /// Makes EndCombat idempotent.
    /// </summary>
    private bool m_ended;
    /// <summary>
    /// Set before anything is sent, so the summary reaches the server or OnCombatResults at most
    /// once.
    /// </summary>
    private bool m_sentEnd;
    /// <summary>
    /// Built by EndCombat or lazily by SendCombatEnd; a server reply that is not null replaces it.
    /// </summary>
    private CombatSummary m_summary;

    public bool Started { get; private set; }
    /// <summary>
    /// Set on every StartCombat call, including calls made after the combat has already started.
    /// </summary>
    public bool UserTookAction { get; private set; }
    /// <summary>
    /// False in a test combat or a PvP replay; the result then stays local and no CombatEnd message
    /// is sent.
    /// </summary>
    public bool HaveServerSession { get { return !GameManager.IsCombatTypeTest() && !DkUtil.IsCurrentGameState<PvpReplayState>(); } }
    /// <summary>
    /// Set by OnCreatureDeployed for an active immortal; CreatureManager points it at the new copy
    /// when that immortal is revived.
    /// </summary>
    public Creature PlayerImmortal { get; set; }

    public void StartCombat(CombatStartReason reason)
    {
        // Set before the Started check, so each deploy or spell marks a user action even once the
        // combat is running.
        UserTookAction = true;
        // Later calls stop here, so OnCombatStart fires at most once for this manager.
        if (Started)
            return;
        Started = true;
        if (OnCombatStart != null)
            OnCombatStart();
    }

    public void OnCreatureDeployed(Creature creature)
    {
        // The first deploy starts the combat if no spell has started it already.
        StartCombat(CombatStartReason.DEPLOY);
        uint count;
        m_creaturesDeployed.TryGetValue(creature.Type, out count);
        m_creaturesDeployed[creature.Type] = count + 1;
        // The active immortal is remembered so the summary, the resupply offer and telemetry can
        // report whether it fell.
        if (creature.MinionType == MinionType.MT_ACTIVE_IMMORTAL)
            PlayerImmortal = creature;
    }

    public void AddSpellUsed(Spell spell)
    {
        // Casting a spell starts the combat just as a deploy does.
        StartCombat(CombatStartReason.CAST_SPELL);
        uint count;
        m_spellsUsed.TryGetValue(spell.Type, out count);
        m_spellsUsed[spell.Type] = count + 1;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so spells cast later show up in it.
    /// </summary>
    public Dictionary<string, uint> GetSpellsUsed() { return m_spellsUsed; }

    public int GetMinionsDeployed()
    {
        // Sums the counts of every type, immortals included: 3 goblins and 1 immortal give 4.
        int total = 0;
        foreach (uint count in m_creaturesDeployed.Values)
            total += (int)count;
        return total;
    }

    public int GetCollectedResource(DungeonCubeResourceType type)
    {
        int amount;
        return m_collected.TryGetValue(type, out amount) ? amount : 0;
    }

    public uint GetCollectedCombatPoints()
    {
        PlayerData defender = GameManager.PvpPlayer;
        // The defender's deductable points are scaled by damage, multiplying before dividing and
        // rounding down: 1200 points at 37% give 1200 * 37 / 100 = 444. Without a PvP defender the
        // result is 0.
        return defender != null ? (uint)(defender.combat_points_deductable * (ulong)GetDamagePercent(CalculateDamagePercentMode.TOTAL) / 100) : 0;
    }

    /// <summary>
    /// Selects the buildings that count for damage and total destruction. They must be attackable
    /// and have hit points, and they must not be flagged ignore_for_scoring; a building with no
    /// tier data counts. The lazy iterator re-reads Layout each time it is enumerated.
    /// </summary>
    private IEnumerable<Building> ScoredBuildings()
    {
        foreach (Building b in GameManager.Layout.Buildings)
        {
            TieredBuildingData data = b.TieredData;
            if (b.IsAttackable && b.MaxHitPoints > 0 && (data == null || !data.ignore_for_scoring))
                yield return b;
        }
    }

    public int GetDamagePercent(CalculateDamagePercentMode mode)
    {
        if (GameManager.Layout == null)
            return 0;
        // Damage is the share of total hit points lost, not the share of buildings hit. Buildings
        // of 1000 and 200 HP that lost 500 and 200 give 700 * 100 / 1200 = 58, rounded down. The
        // sums are kept as long.
        long total = 0, lost = 0;
        foreach (Building b in ScoredBuildings())
        {
            total += b.MaxHitPoints;
            lost += b.MaxHitPoints - b.HitPoints;
        }
        // With no scored buildings the result is 0, not a division by zero.
        return total > 0 ? (int)(lost * 100 / total) : 0;
    }

    public bool DestroyedHeart()
    {
        Building heart = GameManager.Layout != null ? GameManager.Layout.GetDungeonHeart() : null;
        // With no heart in the layout this returns false.
        return heart != null && heart.Dead;
    }

    public bool AchievedVictory()
    {
        // In a defense raid the player wins by keeping the heart standing until every wave is
        // completed; otherwise any star from CalculateStars counts as a victory.
        if (GameManager.DefenseRaid != null)
            return !DestroyedHeart() && GameManager.DefenseRaid.NumWavesCompleted >= GameManager.DefenseRaid.waves.Count;
        return DkUtil.CalculateStars((uint)GetDamagePercent(CalculateDamagePercentMode.TOTAL), DestroyedHeart()) > 0;
    }

    // Attackers run out when every unit of the army was deployed and none stands.
    public bool CheckForArmyDestroyed()
    {
        // Before the combat starts, the army cannot count as used up.
        if (!Started || GameManager.CreatureManager == null)
            return false;
        // One living attacker on the field is enough for the raid to go on.
        if (GameManager.CreatureManager.Creatures.Exists(c => c.Team == Creature.TeamType.Offensive && !c.Dead))
            return false;
        ArmyData army = GameManager.CurrentPlayer.army;
        // The available total is the home army, plus the guild army, plus one slot when the army
        // has an active immortal: 10 + 3 + 1 = 14. Once 14 units are deployed and all of them have
        // fallen, this returns true.
        int available = 0;
        foreach (ArmyData.ArmyCreature creature in army.army_list)
            available += (int)creature.count;
        foreach (ArmyData.ArmyCreature creature in army.guild_army_list)
            available += (int)creature.count;
        if (army.HasAvailableActiveImmortal())
            available++;
        return GetMinionsDeployed() >= available;
    }

    public bool CheckForTotalDestruction()
    {
        if (!Started || GameManager.Layout == null)
            return false;
        // With no scored buildings this stays false, so an empty layout never counts as totally
        // destroyed.
        bool any = false;
        foreach (Building b in ScoredBuildings())
        {
            any = true;
            // The first building still standing ends the check early.
            if (!b.Dead)
                return false;
        }
        return any;
    }

    // Resource buildings give up their share of the defender's gold/stone (what he held as the raid began, his max) as
    // they lose hit points; what he still holds falls with it (the enemy meters).
    public void UpdateCollectedResources()
    {
        PlayerData defender = GameManager.PvpPlayer;
        // Runs only in a started raid that has a defender and a layout.
        if (!Started || defender == null || GameManager.Layout == null)
            return;
        // Groups buildings by each resource they hold; a building that lists two resources goes
        // into both lists.
        Dictionary<DungeonCubeResourceType, List<Building>> holders = new Dictionary<DungeonCubeResourceType, List<Building>>();
        foreach (Building b in GameManager.Layout.Buildings)
        {
            TieredBuildingData data = b.TieredData;
            // Skipping buildings with 0 max hit points keeps the share division below from
            // dividing by zero.
            if (data == null || b.MaxHitPoints == 0)
                continue;
            foreach (DungeonCubeResourceType type in data.resources_to_steal)
            {
                if (!holders.ContainsKey(type))
                    holders[type] = new List<Building>();
                holders[type].Add(b);
            }
        }
        foreach (KeyValuePair<DungeonCubeResourceType, List<Building>> entry in holders)
        {
            // The pool is the part of the defender's max gold or stone held in treasuries or
            // warehouses, set by the CoreData percents. Any resource type other than gold uses the
            // stone figures.
            long pool = entry.Key == DungeonCubeResourceType.DCRT_GOLD
                ? (long)defender.MaxGold * GameManager.CoreData.percent_gold_in_treasuries / 100
                : (long)defender.MaxStone * GameManager.CoreData.percent_stone_in_warehouses / 100;
            long taken = 0;
            foreach (Building b in entry.Value)
            {
                // The pool is split evenly among holders, then scaled by lost hit points,
                // evaluated left to right with truncation. A pool of 10000 over 4 buildings gives
                // 2500 each; a building that lost 400 of 1000 HP yields 2500 * 400 / 1000 = 1000.
                long share = pool / entry.Value.Count * (b.MaxHitPoints - b.HitPoints) / b.MaxHitPoints;
                taken += share;
                KeyValuePair<Building, DungeonCubeResourceType> key = new KeyValuePair<Building, DungeonCubeResourceType>(b, entry.Key);
                long before;
                m_collectedFrom.TryGetValue(key, out before);
                // The share is stored rather than added, because it is recomputed from hit points
                // each pass. ResourcesCollected fires only for the amount above the last pass.
                m_collectedFrom[key] = share;
                if (share > before && ResourcesCollected != null)
                    ResourcesCollected(b, entry.Key, (int)(share - before));
            }
            // Overwrites the total for this resource with the sum of the current shares.
            m_collected[entry.Key] = (int)taken;
        }
        // The defender's holdings are shown as max minus taken, floored at 0. The setters run only
        // when the value actually changes.
        uint gold = (uint)Math.Max(0L, defender.MaxGold - (long)GetCollectedResource(DungeonCubeResourceType.DCRT_GOLD));
        uint stone = (uint)Math.Max(0L, defender.MaxStone - (long)GetCollectedResource(DungeonCubeResourceType.DCRT_STONE));
        if (defender.gold != gold) defender.Gold = gold;
        if (defender.stone != stone) defender.Stone = stone;
    }

    public void EndCombat()
    {
        if (m_ended)
            return;
        // Set first, so a call made during the listeners below returns at once.
        m_ended = true;
        if (GameManager.Spellbook != null)
            GameManager.Spellbook.CancelActiveSpell();
        // The summary is built before OnCombatEnd, so listeners and the send use the same frozen
        // result.
        m_summary = BuildSummary();
        if (OnCombatEnd != null)
            OnCombatEnd();
        SendCombatEnd();
    }

    // The result goes to the server once, at the end (the turns pause then).
    public void UpdateCombatComplete()
    {
        // Does something only when the combat has ended and nothing has been sent yet; otherwise
        // it does nothing.
        if (m_ended && !m_sentEnd)
            SendCombatEnd();
    }

    public void SendCombatEnd()
    {
        if (m_sentEnd)
            return;
        m_sentEnd = true;
        // Covers a send made without EndCombat by building the summary here.
        if (m_summary == null)
            m_summary = BuildSummary();
        if (HaveServerSession)
        {
            // The handler is subscribed before the message goes out, so it is in place whenever
            // the reply arrives.
            ClientNet.OnCombatResultReceived += ClientNet_OnCombatResultReceived;
            ClientNet.SendMessageToUEP(MessageType.MsgType_CombatEnd, m_summary);
        }
        else if (OnCombatResults != null)
        {
            OnCombatResults();
        }
    }

    private void ClientNet_OnCombatResultReceived(CombatSummary summary)
    {
        // Unsubscribes first, so only one reply is handled per send.
        ClientNet.OnCombatResultReceived -= ClientNet_OnCombatResultReceived;
        // A null reply keeps the locally built summary.
        if (summary != null)
            m_summary = summary;
        if (OnCombatResults != null)
            OnCombatResults();
    }

    public CombatSummary GetCombatSummary()
    {
        // Before the end this builds a fresh summary on each call and does not store it.
        return m_summary ?? BuildSummary();
    }

    /// <summary>
    /// Builds the refill offer after a raid: the deployed creatures that are not immortal, a fallen
    /// player immortal, and the missing mana. It returns null before the combat starts or when
    /// there is nothing to refill.
    /// </summary>
    public ResupplyData GetResupplyData()
    {
        if (!Started)
            return null;
        ResupplyData data = new ResupplyData();
        foreach (KeyValuePair<string, uint> entry in m_creaturesDeployed)
        {
            TieredCreatureData tiered = GameManager.CoreData.GetTieredCreatureData(entry.Key);
            if (tiered != null && !tiered.immortal)
                data.army_creatures[entry.Key] = entry.Value;
        }
        if (PlayerImmortal != null && PlayerImmortal.Dead)
            data.active_immortal = PlayerImmortal.Type;
        PlayerData player = GameManager.CurrentPlayer;
        if (player != null && player.mana < player.MaxMana)
            data.mana = player.MaxMana - player.mana;
        uint gold = 0;
        foreach (KeyValuePair<string, uint> entry in data.army_creatures)
        {
            // Each creature is priced at the player's current tier of it: 5 deployed at a
            // gold_cost of 40 give 200 gold, which GetResourceCost turns into gems on top of the
            // mana refill gems.
            CreatureData tier = GameManager.CoreData.GetCreatureData(entry.Key, (int)player.GetCreatureTier(entry.Key));
            if (tier != null)
                gold += tier.gold_cost * entry.Value;
        }
        data.gem_cost = GameManager.CoreData.GetResourceCost(gold) + GameManager.CoreData.GetRefillManaGemCost(data.mana);
        if (data.army_creatures.Count == 0 && data.mana == 0 && data.active_immortal == null)
            return null;
        return data;
    }

    public void LogEndRaidEarly()
    {
        PlayerData defender = GameManager.PvpPlayer;
        // Reports the attacker's immortal and the defender's active immortal, using empty strings
        // when either is missing.
        TelemetryManager.LogEndRaidEarly(PlayerImmortal != null ? PlayerImmortal.Type : string.Empty,
            defender != null ? defender.army.active_immortal : string.Empty,
            defender != null && defender.army.captured_immortal != null);
    }

    /// <summary>
    /// Removes every listener of the three combat events and the server reply handler, as when the
    /// manager is discarded.
    /// </summary>
    public void ClearDelegates()
    {
        OnCombatStart = null;
        OnCombatEnd = null;
        OnCombatResults = null;
        ClientNet.OnCombatResultReceived -= ClientNet_OnCombatResultReceived;
    }

    /// <summary>
    /// CreatureManager adds revive costs here; each summary takes the value it has at the moment
    /// the summary is built.
    /// </summary>
    public uint ReviveGemsSpent;

    private CombatSummary BuildSummary()
    {
        CombatSummary summary = new CombatSummary();
        summary.revive_gems = ReviveGemsSpent;
        PlayerData defender = GameManager.PvpPlayer;
        // Victory, damage and heart are read from the live buildings, so the summary reflects the
        // moment it is built.
        summary.victory = AchievedVictory();
        summary.damage_percent = (uint)GetDamagePercent(CalculateDamagePercentMode.TOTAL);
        summary.destroyed_heart = DestroyedHeart();
        summary.gold = GetCollectedResource(DungeonCubeResourceType.DCRT_GOLD);
        summary.stone = GetCollectedResource(DungeonCubeResourceType.DCRT_STONE);
        // a defense's loot is the reward of each wave it held off
        PVEDefenseRaidData defense = GameManager.DefenseRaid;
        if (defense != null)
        {
            // Only completed waves count, capped at the number of waves; a wave with no reward
            // adds nothing.
            for (int i = 0; i < defense.NumWavesCompleted && i < defense.waves.Count; i++)
            {
                PVEDefenseRaidData.Reward reward = defense.waves[i].reward;
                if (reward == null)
                    continue;
                summary.gold += (int)reward.gold;
                summary.stone += (int)reward.stone;
            }
        }
        summary.battle_points_delta = GetCollectedCombatPoints();
        // the trophies a PvP raid wins or loses, as the raid's trophy meters show them
        if (GameManager.CombatType == CombatType.CT_PVP)
            summary.elo_delta = summary.victory ? (int)GameManager.PvpTrophyGain : -(int)GameManager.PvpTrophyLoss;
        // Copied so that deploys after the summary is built do not change it.
        summary.creatures = new Dictionary<string, uint>(m_creaturesDeployed);
        summary.spells = new Dictionary<string, uint>(m_spellsUsed);
        summary.attack_time = SyncClock.Current;
        summary.replay_version = GameManager.CoreData.replay_version;
        summary.client_replay_version = GameManager.CoreData.replay_version;
        if (PlayerImmortal != null)
            summary.active_immortal_used = PlayerImmortal.Type;
        // True only if the immortal is dead when the summary is built; after a revive
        // PlayerImmortal is the new copy, which is not dead.
        summary.active_immortal_knocked_down = PlayerImmortal != null && PlayerImmortal.Dead;
        if (defender != null)
        {
            summary.player_name = defender.dungeon_name;
            summary.player_elo = defender.elo_rating;
            summary.guild_icon = defender.guild_icon;
            summary.guild_name = defender.guild_name;
        }
        return summary;
    }
}
