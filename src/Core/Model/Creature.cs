/*
 * Simulates one creature in turn-based combat. Each turn UpkeepUpdate ticks the status and
 * cooldown timers and drops dead or friendly targets. MovementUpdate advances one tile along the
 * path or requests a path toward a target, and CombatUpdate strikes once the cooldown has run out.
 * Every tile change goes through the Tile setter, which updates the layout's CreatureGrid, snaps
 * the position to the tile centre and clears the path. Death takes the creature off the grid and
 * reports it to CreatureManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A creature in the dungeon: stands on a tile, follows a path from the path grid, and attacks the
// nearest enemy in range with its tier's damage and attack speed. Positions are in 1/100 tile.
public class Creature : IDungeonObject, IStatusObject, ITurnObject
{
    /// <summary>
    /// Attacker has the same value as Offensive; both names compare equal.
    /// </summary>
    public enum TeamType { Defensive, Offensive, Attacker = Offensive }

    private IntVector2 m_tile;
    private IntVector3 m_position;
    /// <summary>
    /// Position before this turn's step; PositionDelta is the difference between it and m_position.
    /// </summary>
    private IntVector3 m_lastPosition;
    /// <summary>
    /// Remaining tiles to walk, the next step first; null when there is nowhere to go.
    /// </summary>
    private List<IntVector2> m_path;
    private int m_hitPoints;
    /// <summary>
    /// Only a value above 0 blocks attacking; UpkeepUpdate may take it below 0.
    /// </summary>
    private int m_attackCooldownMS;
    /// <summary>
    /// A single status: a new effect replaces the old one instead of stacking with it.
    /// </summary>
    private StatusFlag m_status;
    private int m_statusMS;
    /// <summary>
    /// False until Tile is first set, so the first grid move has no old tile to leave.
    /// </summary>
    private bool m_placed;

    public Creature(string type, TeamType team, int tier, MinionType minionType)
    {
        Type = type;
        Team = team;
        TieredCreatureData = GameManager.CoreData.GetTieredCreatureData(type);
        // The requested tier is clamped to what the tier data holds; DisplayTier starts out the
        // same.
        Tier = (int)TieredCreatureData.ClampTier(tier);
        DisplayTier = Tier;
        MinionType = minionType;
        RaidEntrance = -1;
        // A new creature starts at the full hit points of its clamped tier.
        m_hitPoints = MaxHitPoints;
        State = CreatureState.Idle;
    }

    public string Type { get; private set; }
    public string StrippedType { get { return DkUtil.StripPrefabName(Type); } }
    public TeamType Team { get; private set; }
    public int Tier { get; private set; }
    public int DisplayTier { get; set; }
    public MinionType MinionType { get; private set; }
    public TieredCreatureData TieredCreatureData { get; private set; }
    public CreatureData CreatureData { get { return TieredCreatureData.GetTier(Tier); } }
    public CreatureController CreatureController { get; set; }
    public CreatureState State { get; private set; }
    public IDungeonObject Target { get; set; }
    public int RaidEntrance { get; set; }
    public Building WanderBuilding { get; set; }
    public IntVector2 WanderTile { get; set; }
    public bool Dead { get; private set; }
    public int HitPoints { get { return m_hitPoints; } }
    public int MaxHitPoints { get { return (int)CreatureData.hit_points; } }
    /// <summary>
    /// Never less than 1, so a range of 0 in the data still means adjacent tiles.
    /// </summary>
    public int AttackRange { get { return Math.Max(1, (int)CreatureData.attack_range); } }
    public bool DropTombstoneOnDeath { get { return !TieredCreatureData.doesnt_drop_tombstone && !TieredCreatureData.immortal; } }
    public IntVector3 Position { get { return m_position; } }
    public IntVector3 PositionDelta { get { return m_position - m_lastPosition; } }
    public IntBounds LastTickBounds { get { return IntBounds.FromCenter(m_lastPosition.XZ(), IntVector2.One * 50); } }

    public IntVector2 Tile
    {
        get { return m_tile; }
        set
        {
            // The grid is told the old tile only after the first placement.
            if (GameManager.Layout != null)
                GameManager.Layout.CreatureGrid.Move(this, m_placed ? m_tile : (IntVector2?)null, value);
            m_placed = true;
            m_tile = value;
            m_lastPosition = m_position;
            // Tile (3,7) becomes (350, 0, 750), the centre of the tile in 1/100 tile units.
            m_position = new IntVector3(value.x * 100 + 50, 0, value.y * 100 + 50);
            // Setting the tile drops any path; MovementUpdate restores the remainder after each
            // step.
            m_path = null;
        }
    }

    public bool CanRevive()
    {
        // Only immortals can be revived, and a captured immortal cannot.
        return TieredCreatureData.immortal && MinionType != MinionType.MT_CAPTURED_IMMORTAL;
    }

    public void StopMoving(int delayMS)
    {
        m_path = null;
        // The delay can only lengthen the current cooldown, never shorten it.
        m_attackCooldownMS = Math.Max(m_attackCooldownMS, delayMS);
        State = CreatureState.Idle;
    }

    public void Daze()
    {
        StopMoving(0);
        State = CreatureState.Dazed;
        m_status = StatusFlag.STATUS_STUN;
        // A stun of int.MaxValue ms does not wear off in practice; it lasts until another status
        // replaces it.
        m_statusMS = int.MaxValue;
    }

    public void SetPath(List<IntVector2> path)
    {
        m_path = path;
        // An empty path leaves the creature idle, just as null does.
        State = path != null && path.Count > 0 ? CreatureState.Moving : CreatureState.Idle;
    }

    public void AddStatusEffect(StatusFlag flag, int durationMS)
    {
        m_status = flag;
        m_statusMS = durationMS;
    }

    public void ReceiveDamage(uint damage, IDungeonObject source, DamageType damageType, string effect)
    {
        if (Dead)
            return;
        // Hit points are floored at 0.
        m_hitPoints = Math.Max(0, m_hitPoints - (int)damage);
        // An attacked creature with no target turns on a source that is still alive.
        if (Target == null && source != null && !source.Dead)
            Target = source;
        // Die is reached only once, because Dead makes later calls return at the top.
        if (m_hitPoints == 0)
            Die();
    }

    public void Die()
    {
        Dead = true;
        State = CreatureState.None;
        if (GameManager.Layout != null)
            GameManager.Layout.CreatureGrid.Move(this, m_tile, null);
        if (GameManager.CreatureManager != null)
            GameManager.CreatureManager.OnCreatureDied(this);
    }

    public void FireProjectile(Projectile projectile)
    {
        // The projectile takes the shooter's team.
        projectile.Team = Team;
        if (CreatureController != null)
            CreatureController.OnProjectileFired(projectile);
    }

    public void UpkeepUpdate(int turnDeltaMS)
    {
        // The status clears on the tick that takes its remaining time to 0 or below: 300 ms left
        // with a 500 ms turn clears it.
        if (m_statusMS > 0 && (m_statusMS -= turnDeltaMS) <= 0)
            m_status = StatusFlag.STATUS_NULL;
        if (m_attackCooldownMS > 0)
            m_attackCooldownMS -= turnDeltaMS;
        // A dead target is dropped, and so is a creature on the same team.
        if (Target != null && (Target.Dead || (Target is Creature && ((Creature)Target).Team == Team)))
            Target = null;
    }

    // One tile a turn along the path (half as often when slowed); stunned creatures stand.
    public void MovementUpdate(int turnDeltaMS)
    {
        // Reset each turn, so PositionDelta is zero for a creature that does not step.
        m_lastPosition = m_position;
        if (Dead || m_status == StatusFlag.STATUS_STUN)
            return;
        if (m_path == null || m_path.Count == 0)
        {
            // With no path, it asks for one toward a target that is out of range (never in build
            // mode); with no target, it walks back to the tile of its building.
            IDungeonObject target = Target ?? FindTarget();
            if (target != null && Distance(target.Tile) > AttackRange && !DkUtil.IsCurrentGameState<BuildModeState>())
                GameManager.Layout.RequestPath(this, target.Tile);
            else if (target == null && WanderBuilding != null && m_tile != WanderTile && Distance(WanderTile) > 1)
                GameManager.Layout.RequestPath(this, WanderTile);
            return;
        }
        // A slowed creature skips the odd turns, so it moves half as often.
        if (m_status == StatusFlag.STATUS_SLOW && GameManager.TurnManager.TurnNum % 2 == 1)
            return;
        IntVector2 next = m_path[0];
        DungeonCube cube = GameManager.Layout[next];
        // A blocked next tile drops the whole path; creatures whose data ignores buildings may
        // also step onto flat cubes.
        if (cube == null || !(cube.IsPassable || (TieredCreatureData.ignore_buildings && cube.IsFlat)))
        {
            m_path = null;
            return;
        }
        // The Tile setter clears m_path and overwrites m_lastPosition, so the rest of the path is
        // held aside and the previous position is put back after the step.
        IntVector3 previous = m_position;
        List<IntVector2> rest = m_path;
        rest.RemoveAt(0);
        Tile = next;
        m_lastPosition = previous;
        m_path = rest.Count > 0 ? rest : null;
        State = m_path != null ? CreatureState.Moving : CreatureState.Idle;
    }

    public void CombatUpdate(int turnDeltaMS)
    {
        // Dead or stunned creatures, and creatures still cooling down, do not attack.
        if (Dead || m_status == StatusFlag.STATUS_STUN || m_attackCooldownMS > 0)
            return;
        IDungeonObject target = Target ?? FindTarget();
        // The attack only happens within range; otherwise MovementUpdate brings the creature
        // closer.
        if (target == null || Distance(target.Tile) > AttackRange)
            return;
        Target = target;
        m_path = null;
        State = CreatureState.Attacking;
        // The cooldown is never shorter than one turn, even if attack_speed_ms is smaller.
        m_attackCooldownMS = Math.Max(TurnManager.TURN_MS, (int)CreatureData.attack_speed_ms);
        // A projectile speed above 0 sends the damage through a projectile; otherwise it hits at
        // once.
        if (CreatureData.projectile_speed > 0)
            Projectile.FireProjectile(this, target, (int)CreatureData.projectile_speed, 50, CreatureData.damage, DamageType.DT_NORMAL, turnDeltaMS, Team);
        else
            target.ReceiveDamage(CreatureData.damage, this, DamageType.DT_NORMAL, string.Empty);
    }

    public void ReplayUpdate(int turnDeltaMS)
    {
        // During a replay the creature only moves; it makes no attacks of its own.
        MovementUpdate(turnDeltaMS);
    }

    private int Distance(IntVector2 tile)
    {
        // Chebyshev distance, so diagonals count as one step: (2,5) from (4,4) is 2.
        return Math.Max(Math.Abs(tile.x - m_tile.x), Math.Abs(tile.y - m_tile.y));
    }

    // The nearest living enemy creature, or for attackers the nearest attackable building; creatures
    // listed in the tier data's "ignore" are skipped.
    private IDungeonObject FindTarget()
    {
        if (GameManager.CreatureManager == null || GameManager.Layout == null)
            return null;
        IDungeonObject best = null;
        int bestDistance = int.MaxValue;
        foreach (Creature other in GameManager.CreatureManager.Creatures)
        {
            // Skips allies, the dead, and creature types listed in the tier data's ignore list.
            if (other.Team == Team || other.Dead || TieredCreatureData.ignore.Contains(other.StrippedType))
                continue;
            int d = Distance(other.Tile);
            if (d < bestDistance) { best = other; bestDistance = d; }
        }
        // Buildings are scanned after creatures and replace the best only when strictly closer, so
        // a tie goes to the creature.
        if (Team == TeamType.Offensive && !TieredCreatureData.ignore_buildings)
        {
            foreach (Building b in GameManager.Layout.Buildings)
            {
                if (b.Dead || !b.IsAttackable)
                    continue;
                int d = Distance(b.Tile);
                if (d < bestDistance) { best = b; bestDistance = d; }
            }
        }
        return best;
    }
}

// One tier of a creature type, as CoreData holds it.
public class CreatureData
{
    public uint hit_points = 100;
    public uint damage = 10;
    public uint attack_range = 1;
    public uint attack_speed_ms = 1000;
    public uint projectile_speed;
    public int display_status;
    public uint knock_down_time_m;
    public uint gold_cost;
    public uint stone_cost;
    public uint train_gold_cost;
    public uint train_stone_cost;

    public Currency GetCost()
    {
        // A non-zero stone cost takes precedence; otherwise the cost is in gold.
        return stone_cost > 0 ? new Currency(stone_cost, ResourceMeter.Resource.Stone) : new Currency(gold_cost, ResourceMeter.Resource.Gold);
    }

    public Currency GetTrainCost()
    {
        // Uses the same rule as GetCost, applied to the training costs.
        return train_stone_cost > 0 ? new Currency(train_stone_cost, ResourceMeter.Resource.Stone) : new Currency(train_gold_cost, ResourceMeter.Resource.Gold);
    }
}
