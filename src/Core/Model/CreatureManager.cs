/*
 * Owns the list of every creature and the spawn type it came with. Each overload of SpawnCreature
 * funnels into Spawn, which picks a tier, places the creature, registers it with the turn manager
 * and raises CreatureSpawned. Creature.Die reports back through OnCreatureDied, which takes the
 * creature out of the turns but leaves it in the list, so the counts skip dead creatures. In build
 * mode UpdateSummonJobs runs the heart's portals from the player's portal list and starts queued
 * summons as portals free up. A revive replaces a fallen immortal with a new creature on the same
 * tile.
 */
using System;
using System.Collections.Generic;

// All creatures of the dungeon: spawning (at a building, a building type, the heart or a tile),
// deaths, revives, portal summons and the spawn jobs run each turn.
public class CreatureManager
{
    private readonly List<Creature> m_creatures = new List<Creature>();
    /// <summary>
    /// Every creature passed through Spawn gets an entry here, which the population counts index
    /// directly.
    /// </summary>
    private readonly Dictionary<Creature, SpawnType> m_spawnTypes = new Dictionary<Creature, SpawnType>();
    /// <summary>
    /// Indexes of the portals whose start has been announced, so the start and cancel events fire
    /// once per summon.
    /// </summary>
    private readonly HashSet<int> m_activePortals = new HashSet<int>();

    // The dungeon heart's portals: as many creatures are summoned at once; more wait in the player's summon queue.
    private const int c_PORTALS = 4;

    /// <summary>
    /// Arguments: the creature, its spawn type, two flags that are true for any spawn other than
    /// ST_INIT, and the building (null for spawns on a tile).
    /// </summary>
    public event Action<Creature, SpawnType, bool, bool, Building> CreatureSpawned;
    public event Action<Creature> CreatureDied;
    public event Action<Creature, Creature> CreatureRevived;
    public event Action<string, uint> PortalStartedSpawning;
    public event Action<Creature, uint> PortalSpawned;
    public event Action<string, uint> PortalCanceled;

    public List<Creature> Creatures { get { return m_creatures; } }

    public void OnStart()
    {
        ClearAll();
    }

    public void ClearAll()
    {
        // Each creature leaves the turns; only the living ones are taken off the grid, since Die
        // has already done that for the dead.
        foreach (Creature creature in m_creatures)
        {
            if (GameManager.TurnManager != null)
                GameManager.TurnManager.Remove(creature);
            if (GameManager.Layout != null && !creature.Dead)
                GameManager.Layout.CreatureGrid.Move(creature, creature.Tile, null);
        }
        m_creatures.Clear();
        m_spawnTypes.Clear();
        m_activePortals.Clear();
    }

    public Creature SpawnCreature(string type, SpawnType spawnType, Creature.TeamType team, int tier, MinionType minionType)
    {
        // Spawns at the dungeon heart.
        return SpawnCreature(type, spawnType, GameManager.Layout.GetDungeonHeart(), team, tier, minionType);
    }

    public Creature SpawnCreature(string type, SpawnType spawnType, string buildingType, Creature.TeamType team, int tier = -1, MinionType minionType = MinionType.MT_MINION)
    {
        List<Building> buildings = GameManager.Layout.GetAllBuildingsOfType(buildingType);
        // Picks one building of the type at random; if there is none, the heart is used.
        Building building = buildings.Count > 0 ? buildings[UnityEngine.Random.Range(0, buildings.Count)] : GameManager.Layout.GetDungeonHeart();
        return SpawnCreature(type, spawnType, building, team, tier, minionType);
    }

    public Creature SpawnCreature(string type, SpawnType spawnType, Building building, Creature.TeamType team, int tier = -1, MinionType minionType = MinionType.MT_MINION)
    {
        // With no building the creature is placed at tile zero.
        IntVector2 tile = building != null ? FindFreeTileNear(building) : IntVector2.Zero;
        return Spawn(type, spawnType, tile, building, team, tier, minionType);
    }

    public Creature SpawnCreature(string type, SpawnType spawnType, IntVector2 tile, Creature.TeamType team, int tier = -1, MinionType minionType = MinionType.MT_MINION)
    {
        return Spawn(type, spawnType, tile, null, team, tier, minionType);
    }

    private Creature Spawn(string type, SpawnType spawnType, IntVector2 tile, Building building, Creature.TeamType team, int tier, MinionType minionType)
    {
        if (GameManager.CoreData.GetTieredCreatureData(type) == null)
            return null;
        if (tier < 0)
        {
            // A tier of -1 means the owner's tier: defenders use the PvP defender's tiers when
            // there is one, and everyone else uses the current player's.
            PlayerData owner = team == Creature.TeamType.Defensive && GameManager.PvpPlayer != null ? GameManager.PvpPlayer : GameManager.CurrentPlayer;
            tier = owner != null ? (int)owner.GetCreatureTier(type) : 0;
        }
        Creature creature = new Creature(type, team, tier, minionType);
        // The tile is set before the creature is listed or enters the turns, so it is already on
        // the grid.
        creature.Tile = tile;
        if (building != null)
        {
            creature.WanderBuilding = building;
            creature.WanderTile = building.Tile;
        }
        m_creatures.Add(creature);
        m_spawnTypes[creature] = spawnType;
        if (GameManager.TurnManager != null)
            GameManager.TurnManager.Add(creature);
        if (CreatureSpawned != null)
            CreatureSpawned(creature, spawnType, spawnType != SpawnType.ST_INIT, spawnType != SpawnType.ST_INIT, building);
        return creature;
    }

    // The first passable tile around the building's footprint, else the building's own tile.
    private IntVector2 FindFreeTileNear(Building building)
    {
        // The area starts one tile up and to the left and is the footprint plus 2, a ring around
        // the building. A 2x2 building at (10,10) scans (9,9) to (12,12) and returns the first
        // passable cube.
        foreach (DungeonCube cube in GameManager.Layout.Area(building.Tile - IntVector2.One, building.TileFootprint + new IntVector2(2, 2)))
        {
            if (cube.IsPassable)
                return cube.Position;
        }
        return building.Tile;
    }

    public void OnCreatureDied(Creature creature)
    {
        // The dead creature stays in the list; only the turns forget it.
        if (GameManager.TurnManager != null)
            GameManager.TurnManager.Remove(creature);
        if (CreatureDied != null)
            CreatureDied(creature);
    }

    public uint GetTotalPopulation()
    {
        uint population = 0;
        foreach (Creature creature in m_creatures)
        {
            // Counts only living home defenders that are plain minions, so guild defenders and
            // immortals are left out.
            if (!creature.Dead && creature.Team == Creature.TeamType.Defensive && m_spawnTypes[creature] != SpawnType.ST_GUILD_DEFENDER && creature.MinionType == MinionType.MT_MINION)
                population += creature.TieredCreatureData.pop_cost;
        }
        return population;
    }

    public uint GetTotalGuildSpawnedPopulation()
    {
        uint population = 0;
        foreach (Creature creature in m_creatures)
        {
            // Counts living creatures spawned as guild defenders, whatever their team.
            if (!creature.Dead && m_spawnTypes[creature] == SpawnType.ST_GUILD_DEFENDER)
                population += creature.TieredCreatureData.pop_cost;
        }
        return population;
    }

    // Tells the summon timers which portals are already summoning.
    public void InitPortals()
    {
        List<PlayerData.Portal> portals = GameManager.CurrentPlayer.portals;
        // A null portal list is handled as empty.
        for (int i = 0; portals != null && i < portals.Count; i++)
        {
            if (portals[i] != null && !string.IsNullOrEmpty(portals[i].creature_type))
            {
                m_activePortals.Add(i);
                if (PortalStartedSpawning != null)
                    PortalStartedSpawning(portals[i].creature_type, (uint)i);
            }
        }
    }

    // The active immortal stays dazed at its post until its recovery timer has run out.
    public void InitReviveJobs()
    {
        ArmyData.OwnedImmortal owned = GameManager.CurrentPlayer.army.GetActiveOwnedImmortal();
        // Without a dazed active immortal owned by the player, nothing changes.
        if (owned == null || !owned.IsDazed)
            return;
        foreach (Creature creature in m_creatures)
        {
            if (creature.MinionType == MinionType.MT_ACTIVE_IMMORTAL)
                creature.Daze();
        }
    }

    // Portals whose summon timer has run out hand over their creature at the heart (of the home dungeon: not in a raid).
    public void UpdateSummonJobs()
    {
        // Runs only in build mode, with a player, a portal list and a layout.
        if (!DkUtil.IsCurrentGameState<BuildModeState>() || GameManager.CurrentPlayer == null || GameManager.CurrentPlayer.portals == null || GameManager.Layout == null)
            return;
        List<PlayerData.Portal> portals = GameManager.CurrentPlayer.portals;
        for (int i = 0; i < portals.Count; i++)
        {
            PlayerData.Portal portal = portals[i];
            if (portal == null || string.IsNullOrEmpty(portal.creature_type))
            {
                // An emptied portal leaves the active set, and the cancel event fires only if the
                // portal was marked active.
                if (m_activePortals.Remove(i) && PortalCanceled != null)
                    PortalCanceled(string.Empty, (uint)i);
                continue;
            }
            // HashSet.Add is true only the first time, so the start event fires once per summon.
            if (m_activePortals.Add(i) && PortalStartedSpawning != null)
                PortalStartedSpawning(portal.creature_type, (uint)i);
            if (portal.summon_timer != null && portal.summon_timer.HasElapsed)
            {
                // The summoned creature spawns at the heart as a defender and also joins the home
                // army, and the portal is cleared.
                Creature creature = SpawnCreature(portal.creature_type, SpawnType.ST_DUNGEON_SPAWN, Creature.TeamType.Defensive, -1, MinionType.MT_MINION);
                GameManager.CurrentPlayer.army.Add(portal.creature_type, ArmyType.ARMY_HOME);
                portal.creature_type = null;
                m_activePortals.Remove(i);
                if (PortalSpawned != null)
                    PortalSpawned(creature, (uint)i);
                // the next summon waiting takes the portal from the moment it came free (its timer shows next turn)
                List<string> queue = GameManager.CurrentPlayer.summon_queue;
                if (queue.Count > 0)
                {
                    // The queued summon starts when the previous timer ended, not now, so time the
                    // portal sat finished still counts toward it.
                    StartPortal(portal, queue[0], portal.summon_timer.start_time_ms + portal.summon_timer.DurationMS);
                    queue.RemoveAt(0);
                }
            }
        }
    }

    // A paid summon: a free one of the heart's portals starts summoning the creature now, or it waits for one.
    public void StartSummon(string creature)
    {
        List<PlayerData.Portal> portals = GameManager.CurrentPlayer.portals;
        // A null entry or a portal with no creature counts as free.
        int free = portals.FindIndex(p => p == null || string.IsNullOrEmpty(p.creature_type));
        // With no free portal and all 4 in use, the summon waits in the queue.
        if (free < 0 && portals.Count >= c_PORTALS)
        {
            GameManager.CurrentPlayer.summon_queue.Add(creature);
            return;
        }
        PlayerData.Portal portal = new PlayerData.Portal();
        // With fewer than 4 portals and none free, a new portal is appended.
        if (free < 0)
            portals.Add(portal);
        else
            portals[free] = portal;
        StartPortal(portal, creature, SyncClock.Current);
    }

    private static void StartPortal(PlayerData.Portal portal, string creature, long startTime)
    {
        portal.creature_type = creature;
        portal.summon_timer.Start(GameManager.CoreData.GetTieredCreatureData(creature).SummonTimeMS, 100);
        portal.summon_timer.start_time_ms = portal.summon_timer.speed_change_time_ms = startTime;
    }

    public void UpdateSpawnJobs()
    {
        if (GameManager.JobManager != null)
            GameManager.JobManager.UpdateJobs<Job>();
    }

    public void ExpediteDefenseRaidAttackers()
    {
        if (GameManager.JobManager != null)
            GameManager.JobManager.ExpediteRaidSpawnJobs(Creature.TeamType.Offensive);
    }

    // Pays the revive gems and stands a fresh copy of the fallen immortal where it fell.
    public void ReviveImmortalDuringCombat(Creature dazed)
    {
        if (dazed == null)
            return;
        // The gems are paid and added to the raid's revive total before the new copy spawns.
        uint cost = DkUtil.GetReviveImmortalGemCost();
        GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, cost, "combat_revive_" + dazed.Type);
        if (GameManager.CombatManager != null) GameManager.CombatManager.ReviveGemsSpent += cost;
        TelemetryManager.LogReviveImmortal(dazed.Type, cost, true);
        // The copy keeps the fallen creature's type, team, tier and minion type, and stands on the
        // same tile.
        Creature revived = Spawn(dazed.Type, SpawnType.ST_DEPLOY, dazed.Tile, null, dazed.Team, dazed.Tier, dazed.MinionType);
        if (GameManager.CombatManager != null && GameManager.CombatManager.PlayerImmortal == dazed) GameManager.CombatManager.PlayerImmortal = revived;
        // The fallen creature leaves the list, so only the revived copy is counted from here on.
        m_creatures.Remove(dazed);
        if (CreatureRevived != null)
            CreatureRevived(dazed, revived);
    }
}
