// The combat and dungeon model's own enums, interfaces and delegates (global namespace).
public enum SpawnType { ST_INIT, ST_DEPLOY, ST_ATTACKER_DEPLOY, ST_DUNGEON_PLACE, ST_DUNGEON_SPAWN, ST_GUILD_ATTACKER, ST_GUILD_DEFENDER }

/// <summary>
/// MT_COMMON is another name for MT_MINION (both 0), so MT_ACTIVE_IMMORTAL is 1,
/// MT_CAPTURED_IMMORTAL 2 and MT_GUILD_BANNER_HOLDER 3.
/// </summary>
public enum MinionType { MT_MINION = 0, MT_COMMON = MT_MINION, MT_ACTIVE_IMMORTAL, MT_CAPTURED_IMMORTAL, MT_GUILD_BANNER_HOLDER }

/// <summary>
/// None and STATUS_NULL are both 0; STATUS_STUN is 1 and STATUS_SLOW 2.
/// </summary>
public enum StatusFlag { STATUS_NULL = 0, None = STATUS_NULL, STATUS_STUN, STATUS_SLOW }

public enum DamageType { DT_NORMAL, DT_SPELL }

public enum CreatureState { None, Idle, Moving, Attacking, Working, Dazed }

public enum CubeFace { Top, Bottom, North, South, East, West }

public enum BuildingWallType { None, RaisedBuilding }

/// <summary>
/// Explicit values, so the numbers stay fixed if members are reordered.
/// </summary>
public enum BuildingFloorType { BFT_PASSABLE = 0, BFT_NOT_PASSABLE = 1 }

public enum BolsterType { BOLSTER_NONE }

/// <summary>
/// Per-turn phases, each given the turn's elapsed milliseconds. Spell and LingerEffect below also
/// advance their countdowns in ReplayUpdate.
/// </summary>
public interface ITurnObject
{
    void UpkeepUpdate(int turnDeltaMS);
    void MovementUpdate(int turnDeltaMS);
    void CombatUpdate(int turnDeltaMS);
    void ReplayUpdate(int turnDeltaMS);
}

public interface IDungeonObject
{
    IntVector3 Position { get; }
    IntVector2 Tile { get; }
    bool Dead { get; }
    void ReceiveDamage(uint damage, IDungeonObject source, DamageType damageType, string effect);
    /// <summary>
    /// Projectile, Spell and the delegates below refer to these interfaces, so damage sources and
    /// targets are passed as IDungeonObject.
    /// </summary>
    void FireProjectile(Projectile projectile);
}

public interface IStatusObject
{
    void AddStatusEffect(StatusFlag flag, int durationMS);
}

public delegate void TurnTickHandler(uint turnNum, int turnDeltaMS);
public delegate void DamageReceivedHandler(IDungeonObject obj, IDungeonObject damager, int delta);
public delegate void DungeonObjectDestroyedHandler(IDungeonObject obj, IDungeonObject destroyer, DamageType damageType);
public delegate void ProjectileDamagedTargetHandler(Projectile projectile, IDungeonObject target);
public delegate void SpellUpdateHandler(Spell spell);
