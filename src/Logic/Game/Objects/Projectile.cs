/*
 * Simulates a straight-line projectile in integer movement-grid units, where a tile spans 100
 * units. FireProjectile builds it, registers it with TurnManager and its owner, and runs a first
 * CombatUpdate. Each update moves the position (the setter records the previous point and raises
 * PositionChanged), then TryGetNearestCollision sweeps the footprint from the last to the current
 * point against enemy creatures, attackable buildings and non-flat cubes, keeping the earliest
 * hit. A hit or leaving the layout removes the projectile from TurnManager and raises
 * ProjectileDestroyed; damage is dealt only in combat updates, never in replay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : ITurnObject

{
  public void UpkeepUpdate(int turnDeltaMS)
  {
  }

  public void MovementUpdate(int turnDeltaMS)
  {
  }

  public bool AirAttack;
  public IntVector3 Velocity;
  public IDungeonObject Owner;
  protected IntVector3 m_position = IntVector3.Zero;
  protected IntVector3 m_lastPosition = IntVector3.Zero;
  
  
  public uint Damage { get; set; }
  public DamageType DamageType { get; set; }
  public int StatusDuration { get; set; }

  /// <summary>
  /// A status is applied only when a flag is set and its duration is positive.
  /// </summary>
  public bool HasStatusEffect
  {
    get
    {
      return StatusFlag != StatusFlag.None && StatusDuration > 0;
    }
  }

  public StatusFlag StatusFlag { get; set; }

  public Creature.TeamType Team { get; set; }

  public CameraShakeData ImpactCameraShake { get; set; }

  public ProjectileLingerData LingerData { get; set; }

  protected enum UpdateType{
    Combat,
    Replay
  }

  public Projectile(IntVector3 position, IntVector3 velocity, int size, Creature.TeamType team, IDungeonObject owner,
    uint damage, DamageType damageType)
  {
    Position = position;
    Velocity = velocity;
    Footprint = IntVector2.One*size;
    Team = team;
    Damage = damage;
    DamageType = damageType;
    Owner = owner;
    LingerData = null;
  }
  
  public virtual void CombatUpdate(int turnDeltaMS)
  {
    ProjectileUpdate(turnDeltaMS, UpdateType.Combat);
  }
  
  public virtual void ReplayUpdate(int turnDeltaMS)
  {
    ProjectileUpdate(turnDeltaMS, UpdateType.Replay);
  }

  private void ProjectileUpdate(int turnDeltaMS, UpdateType updateType)
  {
    // Velocity is per 1000 ms with truncating integer math: Velocity (200,0,0) over a 50 ms turn
    // moves 10 units, while (30*50)/1000 moves only 1.
    Position += (Velocity*turnDeltaMS)/1000;

    IDungeonObject ido;
    int time;
    if (TryGetNearestCollision(out ido, out time))
    {
      // Rescales the swept collision time by the turn length before it goes to
      // ProjectileDestroyed; for example 500 over a 40 ms turn gives 20.
      time = (time*turnDeltaMS)/1000;

      // A null target means a cube was hit, so nothing takes damage.
      if (ido != null && updateType == UpdateType.Combat)
      {
        DamageTarget(ido);
      }
      
      GameManager.TurnManager.Remove(this);
      OnProjectileDestroyed(time);
    }
    else if (m_position.x < 0 || m_position.x > (GameManager.Layout.Width - 1)*100
             || m_position.z < 0 || m_position.z > (GameManager.Layout.Height - 1)*100)
    {
      // The projectile is past the last tile edge, (Width - 1) * 100 or (Height - 1) * 100, or
      // below zero.
      GameManager.TurnManager.Remove(this);
      OnProjectileDestroyed();
    }
  }

  public IntVector3 Position
  {
    get { return m_position; }
    set
    {
      // Assigning an unchanged value leaves m_lastPosition alone, so the next sweep still starts
      // from the earlier point.
      if (m_position != value)
      {
        m_lastPosition = m_position;
        m_position = value;
        OnPositionChanged();
      }
    }
  }

  public virtual IntVector2 Footprint { get; set; }

  public event ProjectileMoveUpdateHandler PositionChanged;

  public event ProjectileDestroyedHandler ProjectileDestroyed;

  public event ProjectileDamagedTargetHandler DamagedTarget;

  protected void OnPositionChanged()
  {
    if (PositionChanged != null)
    {
      PositionChanged(this);
    }
  }

  protected void OnProjectileDestroyed(int timeInMs = 0)
  {
    if (ProjectileDestroyed != null)
    {
      ProjectileDestroyed(this, timeInMs);
    }
  }

  protected void DamageTarget(IDungeonObject target)
  {
    // A dead owner deals no damage, applies no status and raises no DamagedTarget event.
    if (Owner.Dead)
    {
      return;
    }

    target.ReceiveDamage(Damage, Owner, DamageType, string.Empty);

    if (HasStatusEffect && target is IStatusObject)
    {
      ((IStatusObject) target).AddStatusEffect(StatusFlag, StatusDuration);
    }
    if (DamagedTarget != null)
    {
      DamagedTarget(this, target);
    }
  }

  protected bool TryGetNearestCollision(out IDungeonObject nearestCollision, out int nearestCollisionTime)
  {
    // int.MaxValue makes the first valid collision time always replace the starting value.
    nearestCollisionTime = int.MaxValue;
    nearestCollision = null;
    bool hasCollision = false;

    IntVector2 tilePos = DkUtil.GetTileFromMovementGrid(m_lastPosition);
    IntVector2 tilePosEnd = DkUtil.GetTileFromMovementGrid(m_position);

    int minX = Math.Min(tilePos.x, tilePosEnd.x);
    int maxX = Math.Max(tilePos.x, tilePosEnd.x);
    int minZ = Math.Min(tilePos.y, tilePosEnd.y);
    int maxZ = Math.Max(tilePos.y, tilePosEnd.y);

    // Expand the bounds one extra square to ensure accurate bounds checking.
    if (minX > 0) minX--;
    // Bounds expand one tile only while in range, so expansion never pushes the upper end past
    // Width - 2 or Height - 2.
    if (maxX < GameManager.Layout.Width - 2) maxX++;
    if (minZ > 0) minZ--;
    if (maxZ < GameManager.Layout.Height - 2) maxZ++;

    // Loop through all tiles on path of projectile, plus surrounding tiles.
    for (int x = minX; x <= maxX; x++)
    {
      for (int z = minZ; z <= maxZ; z++)
      {
        IntVector2 testTile = new IntVector2(x, z);

        List<Creature> creatureList = GameManager.Layout.CreatureGrid.GetCreaturesAt(testTile, null, null);
        if (creatureList != null && creatureList.Count > 0)
        {
          foreach (Creature creature in creatureList)
          {
            // Only living creatures of another team whose flying flag matches AirAttack can be
            // hit.
            if (creature.Team != Team
                && !creature.Dead
                && creature.TieredCreatureData.flying == AirAttack
                )
            {
              int collisionTime;
              // Creatures are swept from their last-tick bounds with their own movement delta, so
              // both moving boxes are tested together.
              if (TryGetCollisionTime(creature.LastTickBounds, creature.PositionDelta.XZ(), out collisionTime)
                  && collisionTime < nearestCollisionTime)
              {
                nearestCollisionTime = collisionTime;
                nearestCollision = creature;
                hasCollision = true;
              }
            }
          }
        }

        // Only offensive projectiles can hit buildings.
        if (Team == Creature.TeamType.Offensive)
        {
          Building b = GameManager.Layout.GetBuildingAt(testTile);
          if (b != null && !b.Dead && b.IsAttackable)
          {
            int collisionTime;
            if (TryGetCollisionTime(b.Bounds, out collisionTime) && collisionTime < nearestCollisionTime)
            {
              nearestCollisionTime = collisionTime;
              nearestCollision = b;
              hasCollision = true;
            }
          }
        }

        DungeonCube dc = GameManager.Layout[testTile];
        if (dc != null && !dc.IsFlat)
        {
          // A building's projectile skips the cube on its owner's own tile so it does not collide
          // with it at launch.
          if (Owner is Building && Owner.Tile == testTile)
          {
            continue;
          }
          IntBounds bounds = new IntBounds(testTile*100, IntVector2.One*100);
          int collisionTime;
          if (TryGetCollisionTime(bounds, out collisionTime) && collisionTime < nearestCollisionTime)
          {
            nearestCollisionTime = collisionTime;
            // Cube hits clear the target, so the caller destroys the projectile without dealing
            // damage.
            nearestCollision = null;
            hasCollision = true;
          }
        }
      }
    }
    return hasCollision;
  }

  protected bool TryGetCollisionTime(IntBounds bounds, out int collisionTime)
  {
    return TryGetCollisionTime(bounds, IntVector2.Zero, out collisionTime);
  }

  protected bool TryGetCollisionTime(IntBounds targetBounds, IntVector2 targetDelta, out int collisionTime)
  {
    // The projectile box is centred on the previous point with its Footprint; the Y axis is
    // ignored.
    IntBounds projectileBounds = IntBounds.FromCenter(m_lastPosition.XZ(), Footprint);
    IntVector2 projectileDelta = m_position.XZ() - m_lastPosition.XZ();

    return DkUtil.SweptBoundsIntersection(targetBounds, targetDelta, projectileBounds, projectileDelta,
                                          out collisionTime);
  }






  public static Projectile FireProjectile( IDungeonObject owner, IDungeonObject target, int projectileSpeed, int projectileSize, uint projectileDamage
                                          , DamageType damageType, int turnDeltaMS, Creature.TeamType team = Creature.TeamType.Defensive
                                          , StatusFlag statusEffect = StatusFlag.None, int statusDuration = 0 )
  {
    IntVector3 velocity = GetVelocity( target.Position - owner.Position, projectileSpeed );
    Projectile p = new Projectile( owner.Position, velocity, projectileSize, team, owner, projectileDamage, damageType);
    // AirAttack is true only for a flying creature target, so the projectile then hits flyers
    // alone.
    p.AirAttack = ((target is Creature) && ((Creature)target).TieredCreatureData.flying);
    p.StatusFlag = statusEffect;
    p.StatusDuration = statusDuration;
    GameManager.TurnManager.Add(p);
    owner.FireProjectile(p);
    // The immediate update moves the projectile through the firing turn and may already collide.
    p.CombatUpdate(turnDeltaMS);
    return p;
  }

  protected static IntVector3 GetVelocity(IntVector3 direction, int projectileSpeed)
  {
    // Direction is scaled to length about 100, then by speed: (300,0,400) has distance 500, giving
    // (60,0,80), and speed 250 gives (150,0,200).
    int distance = MathI.Sqrt(direction.sqrMagnitude);
    if (distance != 0)
    {
      direction.x = (direction.x*100)/distance;
      direction.y = 0;
      direction.z = (direction.z*100)/distance;
    }
    else
    {
      // A zero direction falls back to +X, which gives (2,0,0) for speed 250.
      direction = new IntVector3(1, 0, 0);
    }

    return direction*projectileSpeed/100;
  }
}
