/*
 * A building wraps one DungeonData.Building record and writes tier, build start time and the
 * spent-trap flag straight into it. Tier data, size and flags are looked up from CoreData by type
 * and tier on every access, so a tier change shows at once. Each turn, UpkeepUpdate counts a
 * trap's reload down, then CombatUpdate fires at the nearest attacker in range. Behaviours are
 * read from JSON by BehaviorConverter as their named subclasses and found again by type
 * (ProjectileTrap, ResourceDrip). Requirements checks a player's level and owned tiers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// A building placed in the dungeon: type, tier, footprint and hit points; it takes damage and falls. A trap
// (ProjectileTrap behaviour) fires at the nearest attacker in its range each time it has reloaded.
public class Building : IDungeonObject, ITurnObject
{
    public enum BuildingState { Building, Built, Damaged, Destroyed }

    /// <summary>
    /// Fires for any building's destruction, right after that building's own
    /// DungeonObjectDestroyed.
    /// </summary>
    public static event DungeonObjectDestroyedHandler SomeBuildingDestroyedDetailed;

    public event DamageReceivedHandler DamageReceived;
    public event DungeonObjectDestroyedHandler DungeonObjectDestroyed;
    public event Action OnUpgrading;
    public event Action OnUpgraded;
    public event Action<Building, bool> Canceled;

    /// <summary>
    /// BuildManager adds this same object to DungeonData.buildings and removes it from there, so
    /// changes made here show in that list.
    /// </summary>
    private readonly DungeonData.Building m_record;
    private int m_hitPoints;
    /// <summary>
    /// Milliseconds until the trap may fire again. It starts at 0, so a new trap can fire on its
    /// first combat update. Zero or below means ready.
    /// </summary>
    private int m_reloadMS;

    public Building(DungeonData.Building record)
    {
        m_record = record;
        Tile = new IntVector2(record.x, record.y);
        TieredBuildingData tiered = TieredData;
        // Each side is at least 1 tile. A type with no tiered data is 1×1.
        TileFootprint = tiered != null ? new IntVector2(Math.Max(1, tiered.size_x), Math.Max(1, tiered.size_y)) : IntVector2.One;
        m_hitPoints = MaxHitPoints;
        // A negative tier (first build not finished) or a pending start time means the building is
        // under construction.
        State = record.tier < 0 || record.build_start_time > 0 ? BuildingState.Building : BuildingState.Built;
    }

    /// <summary>
    /// A case-sensitive substring test on the type name.
    /// </summary>
    public static bool IsTrapByName(string type) { return type != null && type.Contains("trap"); }
    public static bool IsTrapOrDoorByName(string type) { return type != null && (type.Contains("trap") || type.Contains("door")); }

    public DungeonData.Building BuildingData { get { return m_record; } }
    public string Type { get { return m_record.type; } }
    public string StrippedType { get { return DkUtil.StripPrefabName(m_record.type); } }
    public int Tier { get { return m_record.tier; } }
    public long BuildStartTime { get { return m_record.build_start_time; } }
    public IntVector2 Tile { get; set; }
    public IntVector2 TileFootprint { get; private set; }
    public BuildingState State { get; private set; }
    public bool Dead { get { return State == BuildingState.Destroyed; } }
    public bool IsMoving { get; set; }
    public BuildingController BuildingController { get; set; }
    public BuildingMeshController BuildingMeshController { get; set; }

    public TieredBuildingData TieredData { get { return GameManager.CoreData.GetTieredBuildingData(Type); } }
    public BuildingData TierData { get { return GameManager.CoreData.GetBuildingData(Type, Tier); } }

    public BuildingFloorType FloorType { get { return TieredData != null ? (BuildingFloorType)TieredData.floor_type : BuildingFloorType.BFT_PASSABLE; } }
    public bool IsObstruction { get { return TieredData != null && TieredData.IsObstruction; } }
    public bool BlocksLineOfSight { get { return TieredData != null && TieredData.blocks_los; } }
    public bool IsBurrowable { get { return TieredData != null && TieredData.is_burrowable; } }
    public bool IsAttackable { get { return TieredData != null && TieredData.is_attackable; } }
    public bool IsClaimable { get { return TieredData != null && TieredData.is_claimable; } }
    public bool IsTypeClaimable { get { return DkUtil.IsTypeClaimable(Type); } }
    public bool IsConsumable { get { return TieredData != null && TieredData.is_consumable; } }
    /// <summary>
    /// A trap is spent only when its data makes it consumable, its name marks it as a trap, and its
    /// record is flagged consumed.
    /// </summary>
    public bool IsConsumedTrap { get { return IsConsumable && IsTrapByName(Type) && Consumed; } }
    public bool Consumed { get { return m_record.consumed; } set { m_record.consumed = value; } }
    public bool IsTrapOrDoor { get { return IsTrapOrDoorByName(Type); } }
    public int DefenderRetargetMaxDistance { get { return TieredData != null ? TieredData.defender_retarget_max_distance : 0; } }

    /// <summary>
    /// This is 0 when the current tier has no data.
    /// </summary>
    public int MaxHitPoints { get { BuildingData data = TierData; return data != null ? (int)data.hit_points : 0; } }
    public int HitPoints { get { return m_hitPoints; } }

    // What the tier under construction cost (the first tier for a new building, the next for an upgrade).
    public Currency Cost
    {
        // The tier being built is the one above the current tier, so a new building at tier -1
        // costs tier 0. A missing tier costs 0 gold.
        get { BuildingData data = GameManager.CoreData.GetBuildingData(Type, Tier + 1); return data != null ? data.GetCost() : new Currency(0, ResourceMeter.Resource.Gold); }
    }

    public IntVector3 Position
    {
        // The footprint centre is given in hundredths of a tile. For example, tile (2,3) with
        // footprint (3,3) gives (350, 0, 450).
        get { return new IntVector3(Tile.x * 100 + TileFootprint.x * 50, 0, Tile.y * 100 + TileFootprint.y * 50); }
    }

    /// <summary>
    /// The bounds use the same 100-units-per-tile scale as Position.
    /// </summary>
    public IntBounds Bounds { get { return new IntBounds(Tile * 100, TileFootprint * 100); } }

    public void ReceiveDamage(uint damage, IDungeonObject source, DamageType damageType, string effect)
    {
        // Once dead, or when its data makes it unattackable, a building ignores damage, so the
        // destroy events fire only once.
        if (Dead || !IsAttackable)
            return;
        // Damage is clamped to the remaining hit points. For example, 50 damage on 30 hp reports
        // 30 and leaves 0, so the building is Destroyed.
        int delta = Math.Min((int)damage, m_hitPoints);
        m_hitPoints -= delta;
        // A building never goes back to Built through damage; only FinishUpgrade or Cancel set
        // Built.
        State = m_hitPoints > 0 ? BuildingState.Damaged : BuildingState.Destroyed;
        if (DamageReceived != null)
            DamageReceived(this, source, delta);
        if (Dead)
        {
            if (DungeonObjectDestroyed != null)
                DungeonObjectDestroyed(this, source, damageType);
            if (SomeBuildingDestroyedDetailed != null)
                SomeBuildingDestroyedDetailed(this, source, damageType);
        }
    }

    public void FireProjectile(Projectile projectile)
    {
        projectile.Team = Creature.TeamType.Defensive;
        // The prefab is loaded by the stripped type name, and the hit effect by that name plus
        // "_hit". Nothing spawns without the prefab or a spawn controller.
        GameObject prefab = Resources.Load("Projectiles/" + StrippedType) as GameObject;
        if (prefab != null && GameManager.ProjectileSpawnController != null)
            GameManager.ProjectileSpawnController.CreateProjectileController(projectile, prefab, Resources.Load("Projectiles/" + StrippedType + "_hit") as GameObject);
    }

    /// <summary>
    /// This is null when the tier has no data or no ProjectileTrap behaviour, and that turns off
    /// CombatUpdate.
    /// </summary>
    public ProjectileTrap Trap { get { BuildingData data = TierData; return data != null ? DkUtil.FindBehaviorOfType<ProjectileTrap>(data.behaviors) : null; } }

    public void UpkeepUpdate(int turnDeltaMS)
    {
        // The countdown may fall below zero; any value at or below zero counts as reloaded.
        if (m_reloadMS > 0)
            m_reloadMS -= turnDeltaMS;
    }

    public void MovementUpdate(int turnDeltaMS) { }

    public void CombatUpdate(int turnDeltaMS)
    {
        ProjectileTrap trap = Trap;
        if (trap == null || Dead || m_reloadMS > 0 || GameManager.CreatureManager == null)
            return;
        Creature target = null;
        int best = int.MaxValue;
        foreach (Creature creature in GameManager.CreatureManager.Creatures)
        {
            // Distance is measured in tiles, with diagonals counted as one step. For example, a
            // creature at (5,2) seen from (2,3) is max(3,1) = 3 away.
            int distance = Math.Max(Math.Abs(creature.Tile.x - Tile.x), Math.Abs(creature.Tile.y - Tile.y));
            // A living attacker within range, inclusive, is taken only if it is strictly nearer
            // than the best so far, so the first one found wins a tie.
            if (!creature.Dead && creature.Team == Creature.TeamType.Offensive && distance <= trap.range && distance < best)
            {
                target = creature;
                best = distance;
            }
        }
        if (target == null)
            return;
        // The reload starts only when a target is found. A trap without a target keeps checking
        // every turn.
        m_reloadMS = trap.reload_ms;
        if (trap.arc)
            ArcProjectile.FireProjectile(this, target, trap.damage, DamageType.DT_NORMAL, trap.lifetime_ms, trap.max_height, trap.splash_radius, turnDeltaMS, Creature.TeamType.Defensive, trap.status, trap.status_ms);
        else
            Projectile.FireProjectile(this, target, trap.speed, trap.size, trap.damage, DamageType.DT_NORMAL, turnDeltaMS, Creature.TeamType.Defensive, trap.status, trap.status_ms);
    }

    public void ReplayUpdate(int turnDeltaMS) { }

    /// <summary>
    /// Deselecting clears whatever building is selected, not only this one.
    /// </summary>
    public void OnBuildingSelected(bool selected)
    {
        if (GameManager.BuildController != null)
            GameManager.BuildController.SelectBuilding(selected ? this : null);
    }

    public void StartUpgrade(long startTime)
    {
        // The tier stays the same during construction; it rises only in FinishUpgrade.
        m_record.build_start_time = startTime;
        State = BuildingState.Building;
        if (OnUpgrading != null)
            OnUpgrading();
    }

    public void FinishUpgrade()
    {
        // Tier -1 becomes 0 for a first build. Hit points refill from the new tier's data because
        // MaxHitPoints is read after the increment.
        m_record.tier++;
        m_record.build_start_time = 0;
        m_hitPoints = MaxHitPoints;
        State = BuildingState.Built;
        if (OnUpgraded != null)
            OnUpgraded();
    }

    public void Cancel(bool removeBuilding)
    {
        // The tier is left as it is. When an unbuilt building is removed, BuildManager has already
        // taken it out of the layout and the data before calling this.
        m_record.build_start_time = 0;
        State = BuildingState.Built;
        if (Canceled != null)
            Canceled(this, removeBuilding);
    }

    public bool IsBuildingDripMaxedOut()
    {
        BuildingData data = TierData;
        ResourceDrip drip = data != null ? DkUtil.FindBehaviorOfType<ResourceDrip>(data.behaviors) : null;
        // With storage 0 or no drip, the building never reports itself full.
        if (drip == null || drip.storage == 0)
            return false;
        long elapsedMS = SyncClock.Current - m_record.last_collect_time;
        // Elapsed time is clamped at 0 and the product is taken in ulong. For example, 600 per
        // hour over 1,800,000 ms gives 300, which is full when storage is 300 or less.
        return (ulong)drip.rate_per_hour * (ulong)Math.Max(0, elapsedMS) / 3600000UL >= drip.storage;
    }
}

// Unlock requirements: a player level and the buildings (type → least tier) the player must own.
public class Requirements
{
    public uint level;
    public Dictionary<string, int> buildings = new Dictionary<string, int>();

    /// <summary>
    /// The level is checked first. With no building entries, only the level decides.
    /// </summary>
    public bool MeetsRequirements(PlayerData player)
    {
        if (player.Level < level)
            return false;
        foreach (KeyValuePair<string, int> need in buildings)
        {
            // Only the player's own records count, at their stored tier, so a building still at
            // tier -1 meets no tier requirement.
            if (!player.Dungeon.buildings.Exists(b => b.type == need.Key && b.tier >= need.Value))
                return false;
        }
        return true;
    }
}

// Base of the data behaviours of buildings and spells; spells use a boosted copy per cast.
[JsonConverter(typeof(BehaviorConverter))]
public class BehaviorBase
{
    public uint power;

    public BehaviorBase Clone()
    {
        // The copy is shallow, so ApplyBoosts on a clone leaves the shared CoreData behaviour as
        // it was.
        return (BehaviorBase)MemberwiseClone();
    }

    // The team owner's win-streak bonus (CoreData.win_streak_raid_bonuses) raises the behaviour's power.
    public void ApplyBoosts(Creature.TeamType team)
    {
        // Defensive behaviours belong to the PvP opponent when there is no defense raid and such a
        // player exists. Otherwise the current player owns them.
        PlayerData owner = team == Creature.TeamType.Defensive && GameManager.DefenseRaid == null && GameManager.PvpPlayer != null ? GameManager.PvpPlayer : GameManager.CurrentPlayer;
        if (owner == null || GameManager.CoreData == null)
            return;
        uint percent = 0;
        foreach (CoreData.WinStreakRaidBonus bonus in GameManager.CoreData.win_streak_raid_bonuses)
        {
            // The bonuses do not add up; the highest reached one wins. For example, streak 6
            // against thresholds 3→10 and 5→25 gives 25.
            if (owner.win_streak >= bonus.streak)
                percent = System.Math.Max(percent, bonus.bonus_percent);
        }
        // Integer maths truncates. For example, power 200 at 25% becomes 250, and power 3 at 10%
        // stays 3.
        power = power * (100 + percent) / 100;
    }
}

// CoreData names each behaviour's class in "type" (e.g. "ResourceDrip"), so a list of behaviours keeps their kinds.
public class BehaviorConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) { return typeof(BehaviorBase).IsAssignableFrom(objectType); }
    public override bool CanWrite { get { return false; } }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;
        JObject o = JObject.Load(reader);
        // Type.GetType resolves an unqualified name only in the calling assembly and the core
        // library. An unknown name, or a type that is not a subtype of the requested one, falls
        // back to the requested type.
        Type kind = Type.GetType((string)o["type"] ?? string.Empty);
        if (kind == null || !objectType.IsAssignableFrom(kind)) kind = objectType;
        object behavior = Activator.CreateInstance(kind);
        // The created instance is populated in place instead of being deserialized, so this
        // converter is not entered again for the same object.
        serializer.Populate(o.CreateReader(), behavior);
        return behavior;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        JObject o = JObject.FromObject(value);
        o["type"] = value.GetType().Name;
        o.WriteTo(writer);
    }
}

// A trap's shot: damage, range in tiles and reload; an arc shot lands after lifetime_ms with its splash, a straight one
// flies at speed (1/100 tile a turn); the hit gives its status for status_ms.
public class ProjectileTrap : BehaviorBase
{
    public uint damage;
    /// <summary>
    /// This is compared, inclusive, against the tile distance in CombatUpdate.
    /// </summary>
    public int range;
    /// <summary>
    /// This is copied into the building's countdown after each shot.
    /// </summary>
    public int reload_ms;
    public bool arc;
    public int lifetime_ms;
    public float max_height;
    public int splash_radius;
    public int speed;
    public int size;
    public StatusFlag status;
    public int status_ms;
}

// A resource building's production: amount per hour and how much it stores before it must be collected.
public class ResourceDrip : BehaviorBase
{
    public DungeonCubeResourceType resource;
    public uint rate_per_hour;
    public uint boost_percent;
    /// <summary>
    /// Zero means the building never counts as full.
    /// </summary>
    public uint storage;
}
