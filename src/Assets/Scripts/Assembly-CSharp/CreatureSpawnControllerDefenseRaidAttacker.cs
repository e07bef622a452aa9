/*
 * Spawns the attacking waves of a defense raid. When combat starts, it resets its state and
 * subscribes to turn ticks, creature deaths and building destruction. It collects gold mine and
 * stone quarry entrances and queues every raid wave in order. Each turn tick spawns queued waves
 * until one has to wait for the previous wave to be cleared. Every raider becomes a raid spawn
 * job, and the job's callback records the creature under its wave number. When deaths empty a wave
 * with nothing left queued, the wave's reward is granted and the wait is released. OnCombatEnd
 * drops every subscription.
 */
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

public class CreatureSpawnControllerDefenseRaidAttacker : MonoBehaviour
{
    /// <summary>
    /// NONE lets the next wave spawn. WAITING_FOR_CLEAR blocks the spawn loop until a wave is
    /// completed or the player expedites. CLEARED lets one blocked wave through, and SpawnWave then
    /// turns it back to NONE.
    /// </summary>
    protected enum WaitingState
    {
        NONE,
        WAITING_FOR_CLEAR,
        CLEARED
    }

    /// <summary>
    /// Counts spawn jobs that have been added but not yet reported back by OnSpawnJobFinished. A
    /// wave only counts as completed while this is zero.
    /// </summary>
    protected int m_queuedForSpawn;

    /// <summary>
    /// Keyed by the m_wavesSpawned value given to each job, so the first scheduled wave has key 1.
    /// RemoveKilledCreatureFromList uses key minus one as the index into DefenseRaid.waves.
    /// </summary>
    protected Dictionary<int, List<Creature>> m_spawnedCreatures = new Dictionary<int, List<Creature>>();

    /// <summary>
    /// Raiders pick a slot by entrance index modulo the count. OnBuildingDestroyed can overwrite a
    /// slot with a newly destroyed claimable building.
    /// </summary>
    protected List<Building> m_raidEntrances = new List<Building>();

    /// <summary>
    /// Pending waves in raid order. HandleTurnTick removes waves from the front as they are
    /// consumed.
    /// </summary>
    protected List<PVEDefenseRaidData.Wave> m_wavesToSpawn = new List<PVEDefenseRaidData.Wave>();

    /// <summary>
    /// Cleared once every wave has been handed out or an expedite is used. It is set again whenever
    /// a wave is completed by a death.
    /// </summary>
    private bool m_canExpedite = true;

    /// <summary>
    /// Number of waves whose raiders have been scheduled. While it is nonzero, a later wave without
    /// spawn_now must wait for a clear.
    /// </summary>
    protected int m_wavesSpawned;

    protected WaitingState m_waiting;

    /// <summary>
    /// Wraps the index so any raider entrance maps to a slot; with 3 entrances, index 4 gives slot
    /// 1. With no entrances, raiders come from the dungeon heart. Spawn jobs call this through
    /// their OnWantRaidEntrance event.
    /// </summary>
    protected Building GetEntrance(int index)
    {
        if (m_raidEntrances.Count > 0)
        {
            return m_raidEntrances[index % m_raidEntrances.Count];
        }

        return GameManager.Layout.GetDungeonHeart();
    }

    protected void HandleTurnTick(uint turnId, int turnTick)
    {
        if (m_waiting == WaitingState.WAITING_FOR_CLEAR || m_wavesToSpawn.Count == 0)
        {
            return;
        }

        int spawnedCount = 0;
        // Consumes front waves until SpawnWave refuses one. For example, with 3 pending waves at
        // raid start, the first spawns and the second (no spawn_now) sets WAITING_FOR_CLEAR, so
        // only one wave is removed.
        while (m_wavesToSpawn.Count > 0 && spawnedCount < m_wavesToSpawn.Count && SpawnWave(m_wavesToSpawn[spawnedCount]))
        {
            spawnedCount++;
        }

        m_wavesToSpawn.RemoveRange(0, spawnedCount);
        // With no waves left there is nothing to expedite.
        if (m_canExpedite && m_wavesToSpawn.Count == 0)
        {
            m_canExpedite = false;
        }

        if (GameManager.DefenseRaid != null)
        {
            // Shows the number of waves handed out; with 5 waves and 3 pending it shows 2.
            RaidTimerController.Instance.WaveCount.UpdateCurrentWave(GameManager.DefenseRaid.waves.Count - m_wavesToSpawn.Count);
        }
    }

    /// <summary>
    /// Returns true when the wave is consumed, whether spawned or skipped because it is null or has
    /// no subwaves. Returns false when it must wait for the previous wave to clear. The first wave
    /// never waits. A spawn_now delay lets a wave follow at once, so several such waves can chain
    /// within one tick.
    /// </summary>
    protected bool SpawnWave(PVEDefenseRaidData.Wave wave)
    {
        if (wave == null)
        {
            return true;
        }

        uint delayMs = 0u;
        PVEDefenseRaidData.Delay delay = wave.delay;
        if (delay != null)
        {
            if (m_wavesSpawned != 0 && !delay.spawn_now && m_waiting == WaitingState.NONE)
            {
                m_waiting = WaitingState.WAITING_FOR_CLEAR;
                return false;
            }

            delayMs = delay.time_ms;
        }
        else if (m_wavesSpawned != 0 && m_waiting == WaitingState.NONE)
        {
            m_waiting = WaitingState.WAITING_FOR_CLEAR;
            return false;
        }

        // A released wait lets exactly this wave through. Resetting to NONE makes the next wave in
        // the same loop wait again.
        if (m_waiting == WaitingState.CLEARED)
        {
            m_waiting = WaitingState.NONE;
        }

        // A wave without subwaves is consumed without counting toward m_wavesSpawned.
        if (wave.subwaves == null)
        {
            return true;
        }

        // Incremented before scheduling, so the jobs of the first wave carry wave number 1.
        m_wavesSpawned++;
        foreach (PVEDefenseRaidData.Wave.SubWave subWave in wave.subwaves)
        {
            // A subwave delay replaces the current value, and that value carries over to later
            // subwaves that have no delay of their own.
            delay = subWave.delay;
            if (delay != null)
            {
                delayMs = delay.time_ms;
            }

            if (subWave.raiders == null)
            {
                continue;
            }

            for (int i = 0; i < subWave.raiders.Length; i++)
            {
                PVEDefenseRaidData.Wave.SubWave.PVERaiderInfo raider = subWave.raiders[i];
                if (raider == null)
                {
                    continue;
                }

                TieredCreatureData tieredCreatureData = GameManager.CoreData.GetTieredCreatureData(raider.creature_type);
                // An out-of-range tier is clamped and written back into the raider entry. With 3
                // tiers, tier 5 becomes 2 and tier -1 becomes 0.
                if (tieredCreatureData != null && (raider.tier < 0 || raider.tier >= tieredCreatureData.tiers.Count))
                {
                    raider.tier = Mathf.Clamp(raider.tier, 0, Mathf.Max(tieredCreatureData.tiers.Count - 1, 0));
                }

                // Adds one job per creature, each timed from SyncClock.Current plus the delay and
                // counted in m_queuedForSpawn.
                for (int j = 0; j < raider.number_to_spawn; j++)
                {
                    GameManager.JobManager.AddRaidSpawnJob(raider.creature_type,
                        raider.tier, null,
                        SyncClock.Current,
                        delayMs,
                        Creature.TeamType.Offensive,
                        OnSpawnJobFinished,
                        GetEntrance,
                        raider.entrance,
                        m_wavesSpawned);

                    m_queuedForSpawn++;
                }
            }
        }

        return true;
    }

    private void Start()
    {
        if (GameManager.DefenseRaid != null && GameManager.CombatManager != null)
        {
            GameManager.CombatManager.OnCombatStart += OnCombatStart;
            GameManager.CombatManager.OnCombatEnd += OnCombatEnd;
        }
    }

    /// <summary>
    /// Removes all five subscriptions so no ticks, deaths or building events reach this controller
    /// after combat.
    /// </summary>
    protected void OnCombatEnd()
    {
        if (GameManager.DefenseRaid != null && GameManager.CombatManager != null)
        {
            GameManager.CombatManager.OnCombatStart -= OnCombatStart;
            GameManager.CombatManager.OnCombatEnd -= OnCombatEnd;
            GameManager.TurnManager.OnTurnTicked -= HandleTurnTick;
            GameManager.CreatureManager.CreatureDied -= OnCreatureDied;
            Building.SomeBuildingDestroyedDetailed -= OnBuildingDestroyed;
        }
    }

    protected void OnCombatStart()
    {
        if (GameManager.DefenseRaid == null)
        {
            return;
        }

        m_spawnedCreatures.Clear();
        m_raidEntrances.Clear();
        m_wavesToSpawn.Clear();
        GameManager.DefenseRaid.NumWavesCompleted = 0u;
        m_wavesSpawned = 0;
        GameManager.CreatureManager.CreatureDied += OnCreatureDied;
        GameManager.TurnManager.OnTurnTicked += HandleTurnTick;
        Building.SomeBuildingDestroyedDetailed += OnBuildingDestroyed;
        // Replaces the list object; gold mine entrances come first, then quarry entrances are
        // appended, which fixes the slot numbering.
        m_raidEntrances = GameManager.Layout.GetValidEntrances("gold_mine");
        m_raidEntrances.AddRange(GameManager.Layout.GetValidEntrances("stone_quarry"));
        foreach (PVEDefenseRaidData.Wave wave in GameManager.DefenseRaid.waves)
        {
            m_wavesToSpawn.Add(wave);
        }
    }

    private void OnSpawnJobFinished(string type, Creature.TeamType team, Creature creature, Building building, int wave)
    {
        if (creature != null)
        {
            // IndexOf gives -1 when the building is not a listed entrance, for example the dungeon
            // heart fallback. OnBuildingDestroyed ignores creatures with -1.
            creature.RaidEntrance = m_raidEntrances.IndexOf(building);
            List<Creature> waveCreatures = null;
            if (m_spawnedCreatures.ContainsKey(wave))
            {
                waveCreatures = m_spawnedCreatures[wave];
            }
            else
            {
                waveCreatures = new List<Creature>();
                m_spawnedCreatures.Add(wave, waveCreatures);
            }

            waveCreatures.Add(creature);
            // Clamped so the queued count cannot go below zero.
            m_queuedForSpawn = Mathf.Max(0, m_queuedForSpawn - 1);
        }
    }

    private int RemoveKilledCreatureFromList(Creature creature)
    {
        foreach (KeyValuePair<int, List<Creature>> spawnedCreature in m_spawnedCreatures)
        {
            // The creature is removed from whichever wave list holds it. Processing continues only
            // when that removal empties the list and no spawn is still queued; otherwise the empty
            // list stays in the dictionary.
            if (!spawnedCreature.Value.Remove(creature) || spawnedCreature.Value.Count != 0 || m_queuedForSpawn != 0)
            {
                continue;
            }

            RaidUIController.Instance.ShowRaidReward(GameManager.DefenseRaid.waves[spawnedCreature.Key - 1]);
            PVEDefenseRaidData.Reward reward = GameManager.DefenseRaid.waves[spawnedCreature.Key - 1].reward;
            if (reward != null && reward.mana > 0)
            {
                GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Mana, reward.mana, "mana");
            }

            if (GameManager.CombatManager != null && GameManager.CombatManager.HaveServerSession)
            {
                ClientNet.SendEmptyMessageToUEP(MessageType.MsgType_WaveComplete);
            }
            // For example, with 4 waves, combat ends when the fourth completion brings this to 4.
            GameManager.DefenseRaid.NumWavesCompleted++;
            // Releases a blocked wave so the next turn tick can spawn it.
            if (m_waiting == WaitingState.WAITING_FOR_CLEAR)
            {
                m_waiting = WaitingState.CLEARED;
            }

            if (GameManager.DefenseRaid.NumWavesCompleted == GameManager.DefenseRaid.waves.Count)
            {
                GameManager.CombatManager.EndCombat();
            }
            // The caller removes the entry after enumeration ends, because removing it inside this
            // foreach would invalidate the enumerator.
            return spawnedCreature.Key;
        }

        return -1;
    }

    private void OnCreatureDied(Creature creature)
    {
        int wave = RemoveKilledCreatureFromList(creature);
        if (wave != -1)
        {
            // Drops the finished wave so a later death cannot match it again, and lets the player
            // expedite the next wave.
            m_spawnedCreatures.Remove(wave);
            m_canExpedite = true;
        }
    }

    /// <summary>
    /// Sender is the destroyer. When an attacker tied to an entrance slot destroys a claimable
    /// building, that building becomes the slot's entrance for raiders spawned afterwards.
    /// </summary>
    private void OnBuildingDestroyed(IDungeonObject obj, IDungeonObject sender, DamageType damageType)
    {
        if (sender == null || obj == null)
        {
            return;
        }

        Building building = obj as Building;
        Creature creature = sender as Creature;
        if (building != null && building.IsClaimable && creature != null && creature.RaidEntrance >= 0)
        {
            m_raidEntrances[creature.RaidEntrance] = building;
        }
    }

    public bool CanExpediteNextWave()
    {
        return m_canExpedite;
    }

    /// <summary>
    /// Usable once until another wave completes. It tells CreatureManager to expedite the attackers
    /// and releases any wait so the next tick spawns the next wave.
    /// </summary>
    public void ExpediteNextWave()
    {
        if (!m_canExpedite)
        {
            return;
        }

        m_canExpedite = false;
        GameManager.CreatureManager.ExpediteDefenseRaidAttackers();
        if (m_waiting == WaitingState.WAITING_FOR_CLEAR)
        {
            m_waiting = WaitingState.CLEARED;
        }
    }

    /// <summary>
    /// Does nothing once every wave has been handed out.
    /// </summary>
    public void OnNextWaveClicked()
    {
        if (m_wavesToSpawn.Count > 0)
        {
            ExpediteNextWave();
        }
    }
}
