/*
 * Moves a projectile from firing to impact in two layers. ArcProjectile steps in turns: each
 * update counts down its air time, places Position on the integer line from start to target, and
 * at zero damages, leaves the turn manager and reports destruction. ProjectileController renders
 * it: it listens for position and destruction events, blends between the last two positions over
 * one turn interval, and adds a height offset integrated each frame from values set by AdjustArc
 * or AdjustForAirTarget.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void ProjectileDestroyedHandler(Projectile projectile, int msTillDestroyed);
public delegate void ProjectileMoveUpdateHandler(Projectile projectile);

public class ProjectileController: MonoBehaviour {
  public GameObject HitEffect;
  public float InitialYOffset;
  [AudioEvent]public string ImpactAudio;

  private Projectile m_projectile;
  public Projectile Projectile {
    get { return m_projectile; }
    // Unsubscribes from the old projectile before switching; a non-null value is then subscribed
    // and the transform snapped to it so Update starts from rest. Reads InitialYOffset, so set
    // that first.
    set {
      RegisterForEvents(false);
      m_projectile = value;
      if (m_projectile != null) {
        RegisterForEvents(true);
        m_lastPosUpdate = Time.time;
        transform.position = GetCreatureWorldVector(m_projectile.Position);
        m_lastWorldPos = transform.position;
        m_worldPos = transform.position;
      }
    }
  }
  
  float m_lastPosUpdate;
  Vector3 m_lastWorldPos;
  Vector3 m_worldPos;

  /// <summary>
  /// Height above the flat blended path; only y is used, integrated each frame and capped at
  /// maxHeightOffset.
  /// </summary>
  Vector3 heightOffset   = Vector3.zero;
  Vector3 heightOffsetVelocity = Vector3.zero;
  Vector3 heightOffsetAcceleration = Vector3.zero;
  float maxHeightOffset       = 0f;

  public void Update() {
    if (TurnController.Instance.SkipInterpolation) {
      transform.position = m_worldPos;
      m_lastWorldPos = m_worldPos;
    } else {
      // Fraction of the turn since the last position event, e.g. 0.05 s into a 0.1 s interval
      // gives 0.5; capped at 1 so a late event leaves the projectile waiting at the new point.
      float interpPct = (Time.time - m_lastPosUpdate) / TurnController.Instance.GetCurrentTurnInterval();
      interpPct = Mathf.Min(interpPct, 1);

      Vector3 fwdVec = (m_worldPos - m_lastWorldPos);
        
      // Constant-acceleration step, h += v·dt + ½·a·dt² and then v += a·dt; the y cap stops the
      // height passing the peak or end height AdjustArc chose.
      heightOffset += heightOffsetVelocity * Time.deltaTime + .5f * heightOffsetAcceleration * Time.deltaTime * Time.deltaTime;
      heightOffsetVelocity += heightOffsetAcceleration * Time.deltaTime;
      heightOffset.y = Mathf.Min(heightOffset.y, maxHeightOffset);

      Vector3 interpolatedPosition = m_lastWorldPos + fwdVec * interpPct + heightOffset;
      // Heading is taken before moving so LookAt faces this frame's travel, including the climb or
      // fall of the arc.
      Vector3 heading = interpolatedPosition - transform.position;

      transform.position = interpolatedPosition;
      transform.LookAt(transform.position + heading);
    }
  }

  public void OnDestroy() {
    RegisterForEvents(false);
  }

  /// <summary>
  /// Sets start height, vertical speed and acceleration so the arc runs from startHeight to
  /// destHeight in AirTime minus 250 ms, at least 250 ms (AirTime 1000 gives 750 ms, 400 gives 250
  /// ms).
  /// </summary>
  public void AdjustArc(float startHeight, float destHeight, ArcProjectile projectile){
    float seconds   = Mathf.Max(projectile.AirTime - 250, 250);


    if (projectile.MaxHeight > 0f) {
      //Special case calculations for arc'd spell because they lollygag too long at the top, resulting in horrible wait times...
      float seconds2  = seconds / 1000f;
      float m         = projectile.MaxHeight  - startHeight;
      float d         = destHeight            - startHeight;
      // With m the peak and d the end relative to the start, these solve v²/(−2a) = m and v·T +
      // ½·a·T² = d; m = 2, d = 0, T = 0.75 s gives v ≈ 10.67 and a ≈ −28.44, peaking at 0.375 s.
      // The roots assume MaxHeight is at or above both heights.
      float vz        = (2f*Mathf.Sqrt(m * m - m * d) + 2 * m ) / seconds2;
      float acz       = (2*m*d - 4*Mathf.Pow(m, 1.5f)*Mathf.Sqrt(m - d) - 4*m*m)/(m * seconds2 * seconds2);
      heightOffset            = new Vector3(0,startHeight,0);
      heightOffsetVelocity    = new Vector3(0,vz,0);
      heightOffsetAcceleration  = new Vector3(0,acz,0);
      maxHeightOffset         = projectile.MaxHeight;
    } else {
      heightOffset = new Vector3(0,startHeight,0);
      // No peak: height changes linearly, e.g. 0.5 to 1.5 over 750 ms at about 1.33 per second,
      // capped at the higher end.
      heightOffsetVelocity    = new Vector3(0,(destHeight - startHeight) / (seconds / 1000f),0);
      heightOffsetAcceleration = Vector3.zero;
      maxHeightOffset         = Mathf.Max(startHeight, destHeight);

    }

    Vector3 worldPosition = transform.position;
    worldPosition.y = heightOffset.y;
    transform.position = worldPosition;
  }

  /// <summary>
  /// Replaces only the vertical speed, so height climbs to the target's heightOffset in the time
  /// the projectile needs to cross the horizontal gap at its Velocity scaled by 1/100, then holds
  /// at that cap.
  /// </summary>
  public void AdjustForAirTarget(CreatureController targetCreatureController) {
    Vector3 heading = (targetCreatureController.transform.position - transform.position);
    heading.y = 0;
    float seconds   = heading.magnitude / (m_projectile.Velocity.ToVector3() / 100f).magnitude;
    heightOffsetVelocity    = new Vector3(0,targetCreatureController.heightOffset / seconds,0);
    maxHeightOffset = targetCreatureController.heightOffset;
  }

  void m_projectile_PositionChanged(Projectile projectile) {
    m_lastPosUpdate = Time.time;
    m_lastWorldPos = transform.position;
    // The height offset is removed because Update adds it back on top of the blended path.
    m_lastWorldPos.y -= heightOffset.y;
    m_worldPos = GetCreatureWorldVector(m_projectile.Position);

    Vector3 directionVector = m_worldPos - m_lastWorldPos;
    directionVector.y = 0;
    // Vector3.Angle is unsigned; the sign of x makes it a yaw, so travel along +x gives 90 and
    // along −x gives −90.
    float signedAngleFromFwd = Mathf.Sign(directionVector.x) * Vector3.Angle(Vector3.forward, directionVector);
    transform.rotation = Quaternion.Euler(0, signedAngleFromFwd, 0);
  }

  void m_projectile_ProjectileDestroyed(Projectile projectile, int timeInMs) {
    // Invoke calls by name, so renaming DestroyProjectile silently stops the cleanup.
    Invoke("DestroyProjectile", timeInMs / 1000.0f);
  }

  /// <summary>
  /// Uses the current projectile's x and z divided by 100 and InitialYOffset as height, e.g. (250,
  /// 0, 730) becomes (2.5, InitialYOffset, 7.3).
  /// </summary>
  Vector3 GetCreatureWorldVector(IntVector3 position) {
    return new Vector3(m_projectile.Position.x / 100.0f,
                       InitialYOffset,
                       m_projectile.Position.z / 100.0f);
  }

  private void DestroyProjectile() {
    CameraController.Instance.StartShakeEffect(m_projectile.ImpactCameraShake, 
                                               transform.position);
    if (HitEffect != null) {
      Vector3 hitLocation = transform.position;
      if (hitLocation.y < 0)
        hitLocation.y = 0;
      EffectController.Play(HitEffect, hitLocation);
    }
    AudioController.PostEvent(ImpactAudio, gameObject);

    // Renderers are hidden at once since Destroy only completes at the end of the frame.
    foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
      renderer.enabled = false;
    }

    Destroy(gameObject);
  }

  /// <summary>
  /// Callers pass false before and true after changing m_projectile, so handlers are never added
  /// twice.
  /// </summary>
  private void RegisterForEvents(bool register) {
    if (m_projectile == null) {
      return;
    }
    if (register) {
      m_projectile.PositionChanged += m_projectile_PositionChanged;
      m_projectile.ProjectileDestroyed += m_projectile_ProjectileDestroyed;
    } else {
      m_projectile.PositionChanged -= m_projectile_PositionChanged;
      m_projectile.ProjectileDestroyed -= m_projectile_ProjectileDestroyed;
    }
  }
}

/// <summary>
/// Simulated projectile flying a fixed AirTime toward a target; subclasses give the target point,
/// its height and the impact.
/// </summary>
public abstract class ArcProjectile : Projectile {

  public int AirTime { get; set; }
  public float MaxHeight { get; set; }
  public abstract IntVector3 TargetPosition { get; }
  public abstract float TargetHeight { get; }

  private int PercentTraveled {
    // Integer progress 250 ms ahead of elapsed time: with AirTime 1000 after a first 100 ms step,
    // (100 + 250) * 100 / 1000 = 35. It reaches 100 after AirTime − 250 ms, the span AdjustArc
    // uses when AirTime exceeds 500.
    get { return ((AirTime - m_countdownMS + 250) * 100) / AirTime; }
  }
  private int m_countdownMS;
  private int m_splashRadius;

  private IntVector3 m_initialPosition;

  protected abstract void OnImpact();

  protected ArcProjectile(IDungeonObject owner, uint damage, DamageType damageType, int airTime, float maxHeight, int splashRadius, Creature.TeamType team)
    : base(owner.Position, IntVector3.Zero, 0, team, owner, damage, damageType) {
      AirTime = airTime;
      m_countdownMS = airTime;
      MaxHeight = maxHeight;
      m_splashRadius = splashRadius;
      m_initialPosition = owner.Position;
  }


  public override void CombatUpdate(int turnDeltaMS) {
    ProjectileUpdate(turnDeltaMS, UpdateType.Combat);
  }

  public override void ReplayUpdate(int turnDeltaMS) {
    ProjectileUpdate(turnDeltaMS, UpdateType.Replay);
  }

  void ProjectileUpdate(int turnDeltaMS, UpdateType updateType) {
    m_countdownMS -= turnDeltaMS;
    // Recomputed from the fixed start each step, so integer truncation never accumulates and a
    // moving target is tracked.
    Position = m_initialPosition + ((TargetPosition - m_initialPosition) * PercentTraveled) / 100;
    if (m_countdownMS <= 0) {
      m_countdownMS = 0;
      // Replays move and remove the projectile the same way but never call OnImpact.
      if (updateType == UpdateType.Combat) {
        OnImpact();
      }
      GameManager.TurnManager.Remove(this);
      // Flights of 250 ms or less ask for a 125 ms delay before the visual goes, others for none.
      OnProjectileDestroyed(AirTime <= 250 ? 125 : 0);
    }
  }

  private class TargetArcProjectile : ArcProjectile {
    private IDungeonObject m_target;

    public TargetArcProjectile(IDungeonObject owner, IDungeonObject target, uint damage, DamageType damageType, int delayMS, float maxHeight, int splashRadius, Creature.TeamType team)
      : base(owner, damage, damageType, delayMS, maxHeight, splashRadius, team) {
      m_target = target;
    }

    /// <summary>
    /// Read every step, so the path bends toward a moving target.
    /// </summary>
    public override IntVector3 TargetPosition {
      get { return m_target.Position; }
    }

    public override float TargetHeight {
      get {
        Creature creature = m_target as Creature;
        if (creature != null && creature.TieredCreatureData.flying && creature.CreatureController != null) {
          // Flyers with a controller are aimed at their rendered heightOffset plus 0.5, everything
          // else at 0.5.
          return creature.CreatureController.heightOffset + 0.5f;
        }
        else
          return 0.5f;
      }
    }

    protected override void OnImpact() {
      if (m_splashRadius == 0) {
        DamageTarget(m_target);
      } else {
        DamageTargetsInSplashRadius(m_target.Tile);
      }
    }
  }

  private class TileArcProjectile : ArcProjectile {

    private IntVector2 m_targetTile;
    private IntVector3 m_targetPosition;

    public TileArcProjectile(IDungeonObject owner, IntVector2 target, uint damage, DamageType damageType, int delayMS, float maxHeight, int splashRadius, Creature.TeamType team)
      : base(owner, damage, damageType, delayMS, maxHeight, splashRadius, team) {
      m_targetTile = target;
      // Tile centre in hundredths of a unit, e.g. tile (3, 4) becomes (350, 0, 450).
      m_targetPosition = new IntVector3(target.x * 100 + 50, 0, target.y * 100 + 50);
    }

    public override IntVector3 TargetPosition {
      get { return m_targetPosition; }
    }

    public override float TargetHeight {
      get { return 0f; }
    }

    protected override void OnImpact() {
      if (LingerData != null) {
        LingerEffect lingerEffect = new LingerEffect(LingerData, m_targetTile, Owner);
        GameManager.TurnManager.Add(lingerEffect);
      }

      if (m_splashRadius == 0) {
        List<Creature> creaturesOn = GameManager.Layout.CreatureGrid.GetCreaturesAt(m_targetTile, null, null);
        if (creaturesOn != null) {
          Creature.TeamType oppTeam = DkUtil.GetOppositeTeam(Team);
          // Only the first living opposing creature whose flying flag matches AirAttack is hit,
          // and the return then skips any building on the tile.
          for (int c = 0; c < creaturesOn.Count; c++) {
            Creature creature = creaturesOn[c];
            if (creature.Team == oppTeam && !creature.Dead && creature.TieredCreatureData.flying == AirAttack) {
              DamageTarget(creature);
              return;
            }
          }
        }
        if (Team == Creature.TeamType.Offensive) {
          Building building = GameManager.Layout.GetBuildingAt(m_targetTile);
          if (building != null && !building.Dead && building.IsAttackable) {
            DamageTarget(building);
          }
        }
      } else {
        DamageTargetsInSplashRadius(m_targetTile);
      }
    }
  }
    
  protected void DamageTargetsInSplashRadius(IntVector2 targetTile) {
    // The square reaches radius tiles each way, so radius 1 covers 3×3 tiles.
    IntVector2 invSplashRadiusVector = new IntVector2(m_splashRadius, m_splashRadius);
    List<Creature> creaturesInSplashRadius = GameManager.Layout.CreatureGrid.GetCreaturesInArea(targetTile - invSplashRadiusVector, targetTile + invSplashRadiusVector, DkUtil.GetOppositeTeam(Team) );
    if (creaturesInSplashRadius != null) {
      for (int c = 0; c < creaturesInSplashRadius.Count; c++) {
        Creature creature = creaturesInSplashRadius[c];
        if (creature.TieredCreatureData.flying == AirAttack)
          DamageTarget(creature);
      }
    }
    if (Team == Creature.TeamType.Offensive) {
      List<Building> buildingsInSplashRadius = GameManager.Layout.GetBuildingsInArea(targetTile - invSplashRadiusVector, targetTile + invSplashRadiusVector, true);
      if (buildingsInSplashRadius != null) {
        for (int c = 0; c < buildingsInSplashRadius.Count; c++) {
          Building building = buildingsInSplashRadius[c];
          if (!building.Dead)
            DamageTarget(building);
        }
      }
    }
  }

  /// <summary>
  /// Builds a projectile aimed at an object, with lifetime as its AirTime, registers it with the
  /// turn manager and the owner, then steps it once with turnDeltaMS so it moves in the turn it is
  /// fired.
  /// </summary>
  public static Projectile FireProjectile(IDungeonObject owner, IDungeonObject target, uint projectileDamage, DamageType damageType, int lifetime, float maxHeight, int splashRadius, int turnDeltaMS, Creature.TeamType team = Creature.TeamType.Defensive, StatusFlag statusEffect = StatusFlag.STATUS_NULL, int statusDuration = 0) {
    ArcProjectile projectile = new TargetArcProjectile(owner, target, projectileDamage, damageType, lifetime, maxHeight, splashRadius, team);
    projectile.StatusFlag = statusEffect;
    projectile.StatusDuration = statusDuration;
    GameManager.TurnManager.Add(projectile);
    owner.FireProjectile(projectile);
    projectile.CombatUpdate(turnDeltaMS);
    return projectile;
  }


  /// <summary>
  /// Same steps for a projectile aimed at a tile centre.
  /// </summary>
  public static Projectile FireProjectile(IDungeonObject owner, IntVector2 target, uint projectileDamage, DamageType damageType, int lifetime, float maxHeight, int splashRadius, int turnDeltaMS, Creature.TeamType team = Creature.TeamType.Defensive, StatusFlag statusEffect = StatusFlag.STATUS_NULL, int statusDuration = 0) {
    ArcProjectile projectile = new TileArcProjectile(owner, target, projectileDamage, damageType, lifetime, maxHeight, splashRadius, team);
    projectile.StatusFlag = statusEffect;
    projectile.StatusDuration = statusDuration;
    GameManager.TurnManager.Add(projectile);
    owner.FireProjectile(projectile);
    projectile.CombatUpdate(turnDeltaMS);
    return projectile;
  }
}
