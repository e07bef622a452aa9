/*
 * Spawns and manages the defenders of a raided dungeon: at combat start it queues defender spawn
 * jobs for every building whose tier lists a defender, and it can spawn the defending player's
 * active immortal. It then tracks the defenders spawned at each building, queues respawns when
 * they die until a per-building cap is reached, and turns buildings hit by creatures into targets
 * for idle defenders. Spawn, death and damage events arrive through handlers subscribed in OnStart
 * and OnCombatStart. Per-building defender records and per-building caches of path distances to
 * attacker tiles are the state these handlers share.
 */
using System;
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

public class CreatureSpawnControllerRaid : CreatureSpawnController
{

    /// <summary>
    /// Per-building record of the defensive creatures spawned at one building, created lazily by
    /// OnCreatureSpawned when the first defender appears there.
    /// </summary>
    private class raidBuildingInfo
    {
        public string buildingName;
        public Building building;
        public BuildingData buildingData;
        public List<Creature> defenders;
        /// <summary>
        /// Counts actual spawns at this building, including respawns, and is never decremented;
        /// OnCreatureDied compares it with maxSpawns.
        /// </summary>
        public uint spawnedSoFar;
        public uint maxSpawns;

        public raidBuildingInfo(string name)
        {
            buildingName = name;
        }

        /// <summary>
        /// Lists the building name followed by each defender's type; defenders is assigned when
        /// OnCreatureSpawned creates the record, so ToString is only usable on records from
        /// raidInfos.
        /// </summary>
        public override string ToString()
        {
            string str = buildingName + ", " ;
            foreach(Creature c in defenders)
            {
                str += c.Type + ", ";
            }
            return str;
        }
    }

    /// <summary>
    /// Cached path length from a building to an attacker's tile, valid until the turn number in
    /// ExpirationTurn.
    /// </summary>
    private class DamagerDist
    {
        public int Distance;
        public uint ExpirationTurn;

        public DamagerDist(int distance, uint expirationTurn)
        {
            Distance = distance;
            ExpirationTurn = expirationTurn;
        }
    }

    /// <summary>
    /// One entry per building that has had at least one defender spawn at it; OnBuildingDamaged
    /// ignores damage to buildings that are not listed here.
    /// </summary>
    private List<raidBuildingInfo> raidInfos = new List<raidBuildingInfo>();
           
    protected override void OnStart()
    {
        GameManager.CreatureManager.CreatureDied += OnCreatureDied;
        GameManager.CreatureManager.CreatureSpawned += OnCreatureSpawned;
        GameManager.CombatManager.OnCombatStart += OnCombatStart;
    }

    /// <summary>
    /// Runs only for a live PvP dungeon (not a replay). It spawns the immortal first, then for each
    /// layout building subscribes the damage handler, creates its distance cache and queues its
    /// defender spawn jobs, and finally reports how many jobs were queued.
    /// </summary>
    private void OnCombatStart()
    {
        if( GameManager.PvpDungeonData != null && !DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            if (GameManager.PvpPlayer.army.HasAvailableActiveImmortal())
            {
                // In a PvE attack the immortal is skipped once the completed record marks it
                // captured; in any other combat type it spawns whenever the army has an available
                // active immortal.
                if (GameManager.CombatType != CombatType.CT_PVE_ATTACK || !GameManager.CompletedPveRecord.immortal_captured)
                {
                    GameManager.CreatureManager.SpawnCreature(GameManager.PvpPlayer.army.active_immortal, SpawnType.ST_INIT, "guard_post", Creature.TeamType.Defensive, -1, MinionType.MT_ACTIVE_IMMORTAL);
                }
            }

            uint spawnStrength = 0;
            
            // hook in to all the defensive buildings and spawn the appropriate defenders
            foreach( Building defensiveBuilding in GameManager.Layout.Buildings)
            {
                DamageReceivedHandler del = OnBuildingDamaged;
                defensiveBuilding.DamageReceived += del;
                // OnBuildingDamaged indexes this dictionary without checking, so every building
                // whose DamageReceived is hooked needs its entry added here.
                m_cachedDamagerDistances.Add(defensiveBuilding, new Dictionary<IntVector2, DamagerDist>());

                TieredBuildingData tieredBuilding = GameManager.CoreData.GetTieredBuildingData(defensiveBuilding.Type);
                
                // we only want to get spawned actives on the defensive tiers. If 
                // there are fewer tiers than attack tiers, then the tiers that match 
                // we are at are the ones we want
                if( defensiveBuilding.Tier >= 0 && defensiveBuilding.Tier < tieredBuilding.tiers.Count)
                {
                    BuildingData data = tieredBuilding.tiers[defensiveBuilding.Tier];
                    if( data.defender != null )
                    {
                        for (int i = 0; i < data.defender_active_quantity; ++i)
                        {
                            // PvE attacks use the level from the building data; other combats use
                            // the tier the defending player has for that creature. Jobs start at
                            // the current clock with zero delay.
                            GameManager.JobManager.AddRaidSpawnJob(
                                data.defender,
                                GameManager.CombatType == CombatType.CT_PVE_ATTACK ? data.defender_level : (int)GameManager.PvpPlayer.GetCreatureTier(data.defender),
                                defensiveBuilding,
                                SyncClock.Current,
                                0,
                                Creature.TeamType.Defensive);
                            // Counts queued jobs, not confirmed spawns; for example two buildings
                            // with a quantity of 3 each report 6.
                            spawnStrength++;
                        }
                    }
                }
            }

            if (GameManager.CreatureManager != null)
            {
                GameManager.CreatureManager.UpdateSpawnJobs();
            }
            
            TelemetryManager.SaveDefendDungeonStrength(spawnStrength);
        }
    }
    
    /// <summary>
    /// Records each defensive creature spawned at a building. Creatures spawned without a building,
    /// non-defensive creatures and replays are ignored.
    /// </summary>
    private void OnCreatureSpawned(Creature creature, SpawnType spawnType, bool audio, bool vfx, Building spawnAtBuilding)
    {
        if (DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            return;
        }

        if (spawnAtBuilding == null || creature.Team != Creature.TeamType.Defensive)
        {
            return;
        }


        raidBuildingInfo spawnInfo = raidInfos.Find((raidBuildingInfo rbi) => { return rbi.building == spawnAtBuilding; });
        if( spawnInfo == null )
        {
            TieredBuildingData tieredData = GameManager.CoreData.GetTieredBuildingData(spawnAtBuilding.Type);
            BuildingData data = tieredData.tiers[spawnAtBuilding.Tier];

            spawnInfo = new raidBuildingInfo(spawnAtBuilding.Type);
            spawnInfo.building = spawnAtBuilding;
            spawnInfo.buildingData = data;
            spawnInfo.defenders = new List<Creature>();
            // The cap includes the initial wave: with defender_max_spawns 2 and
            // defender_active_quantity 3, maxSpawns is 5, so after the first 3 spawns two more
            // respawns are allowed.
            spawnInfo.maxSpawns = data.defender_max_spawns + data.defender_active_quantity;
            raidInfos.Add(spawnInfo);
        }
        spawnInfo.defenders.Add(creature);
        spawnInfo.spawnedSoFar++;
    }
    
    /// <summary>
    /// Removes a dead creature from whichever building record holds it and queues a same-type,
    /// same-tier respawn at that building if the cap is not yet reached. Creatures not found in any
    /// record are ignored.
    /// </summary>
    private void OnCreatureDied(Creature creature)
    {
        if (DkUtil.IsCurrentGameState<PvpReplayState>() )
        {
            return;
        }

        foreach (raidBuildingInfo info in raidInfos)
        {
            if (info.defenders.Remove(creature))
            {
                // have to respawn it. So add a spawn job
                if (info.spawnedSoFar < info.maxSpawns)
                {
                    GameManager.JobManager.AddRaidSpawnJob(
                        creature.Type,
                        creature.Tier,
                        info.building,
                        SyncClock.Current,
                        info.buildingData.defender_respawn_timer * 1000,
                        Creature.TeamType.Defensive);
                }
            }
        }
    }
                
    /// <summary>
    /// How many turns a computed damager distance stays in the cache before it is recomputed.
    /// </summary>
    private static uint s_CACHED_DAMAGER_EXPIRATION_IN_TURNS = 6;
                
    /// <summary>
    /// When a creature damages a building that has defenders, it gets the path length from the
    /// building to the attacker's tile, recomputing it only when the cache has no entry or the
    /// entry has expired. If the attacker is closer than the building's retarget distance, each
    /// defender without a target is pointed at it.
    /// </summary>
    private void OnBuildingDamaged(IDungeonObject obj, IDungeonObject damager, int delta)
    {
        Building building = obj as Building;
        Creature damagingCreature = (damager != null) ? damager as Creature : null;
        raidBuildingInfo spawnInfo = null;
        if ( building != null && damagingCreature != null)
        {
            spawnInfo = raidInfos.Find((raidBuildingInfo r) => { return r.building == building; });
            if ( spawnInfo != null ) 
            {
                DamagerDist damagerDistance = null;
                m_cachedDamagerDistances[building].TryGetValue(damagingCreature.Tile, out damagerDistance);

                // An entry made on turn 10 expires at turn 16; from turn 16 onward the path is
                // recomputed and cached again.
                if (damagerDistance == null || damagerDistance.ExpirationTurn <= GameManager.TurnManager.TurnNum)
                {
                    List<IntVector2> path = GameManager.Layout.GetPathGrid().GetCombatPath(
                        building.Tile,
                        damagingCreature.Tile,
                        1,
                        1,
                        false,
                        canBurrow: DungeonPathGrid.CanBurrow.DISALLOW_BURROW);
                    // An empty or null path stores int.MaxValue, so an unreachable attacker never
                    // passes the distance check below, and that result stays cached until it
                    // expires.
                    int pathDistance = (path != null && path.Count > 0) ? path.Count : int.MaxValue;

                    damagerDistance = new DamagerDist(pathDistance, GameManager.TurnManager.TurnNum + s_CACHED_DAMAGER_EXPIRATION_IN_TURNS);
                    m_cachedDamagerDistances[building][damagingCreature.Tile] = damagerDistance;
                }

                if (damagerDistance.Distance < building.DefenderRetargetMaxDistance)
                {
                    foreach (Creature creature in spawnInfo.defenders)
                    {
                        // if this defender doesn't already have a target (i.e this is the first thing it has attacked),
                        // then target this damager
                        if (creature.Target == null)
                        {
                            // Defenders whose tiered data lists the attacker's stripped type in
                            // ignore keep no target for it.
                            if (!creature.TieredCreatureData.ignore.Contains(damagingCreature.StrippedType))
                            {
                                creature.Target = damagingCreature;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keyed by building, then by attacker tile. The entries are created in OnCombatStart and
    /// filled on demand by OnBuildingDamaged.
    /// </summary>
    Dictionary<Building, Dictionary<IntVector2, DamagerDist>> m_cachedDamagerDistances = new Dictionary<Building, Dictionary<IntVector2, DamagerDist>>();
}
