/*
 * Holds per-tier spell and status data as CoreData stores it, plus two turn-driven effects. A
 * Spell is started, then takes the first tap or hold on a dungeon cube as its target, pays mana
 * and deals one burst of damage around that tile. After that its duration counts down in combat or
 * replay turns until it finishes and raises SpellFinished. A LingerEffect damages enemies around a
 * fixed tile on every combat turn until its remaining time runs out, then removes itself from the
 * turn manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// One tier of a spell, as CoreData holds it.
public class SpellData
{
    public uint duration;
    public uint mana_cost;
    public uint exp_per_use;
    public uint damage;
    public int radius;
    public List<BehaviorBase> behaviors = new List<BehaviorBase>();

    /// <summary>
    /// Returns mana_cost unchanged.
    /// </summary>
    public uint EffectiveManaCost { get { return mana_cost; } }
}

public class TieredSpellData
{
    public string spell_name;
    public uint research_time_m;
    public float time_scale = 1f;
    public float camera_zoom_height;
    public float camera_zoom_rate;
    public Color ambient_color = Color.white;
    public string cast_audio;
    public string finish_audio;
    public List<SpellData> tiers = new List<SpellData>();

    public SpellData GetTier(int tier)
    {
        // A negative tier is clamped to 0 and a tier past the end gives null: with 3 tiers,
        // GetTier(-2) is tiers[0] and GetTier(3) is null.
        tier = Mathf.Max(0, tier);
        return tier < tiers.Count ? tiers[tier] : null;
    }

    /// <summary>
    /// Is -1 when there are no tiers.
    /// </summary>
    public int MaxTier { get { return tiers.Count - 1; } }
}

public class StatusData
{
    public string status_name;
    public StatusFlag flag;
    public int duration_ms;
}

// The spell being cast: waits for a tap on the dungeon, then strikes the enemies around that tile
// and runs for its duration in turns.
public class Spell : IInputListener, ITurnObject
{
    public event SpellUpdateHandler SpellFinished;

    private int m_elapsedMS;
    private bool m_running;
    private bool m_cast;

    public Spell(string type)
    {
        Type = type;
        Behaviors = new List<BehaviorBase>();
    }

    public string Type { get; private set; }
    public uint Tier { get; set; }
    public int Duration { get; set; }
    public float TimeScale { get; set; }
    public float ZoomHeight { get; set; }
    public float ZoomRate { get; set; }
    public Color AmbientColor { get; set; }
    public IntVector2 Tile { get; set; }
    public uint ManaToConsume { get; set; }
    public List<BehaviorBase> Behaviors { get; private set; }

    /// <summary>
    /// Casts for the defenders while a defense raid is active and for the attackers otherwise; this
    /// decides which team the spell hits.
    /// </summary>
    private Creature.TeamType CasterTeam { get { return GameManager.DefenseRaid != null ? Creature.TeamType.Defensive : Creature.TeamType.Offensive; } }

    public void Start()
    {
        m_running = true;
        m_elapsedMS = 0;
        if (GameManager.TurnManager != null)
            GameManager.TurnManager.Add(this);
    }

    public void CancelSpell()
    {
        Finish();
    }

    private void Finish()
    {
        // Makes SpellFinished fire once per run even when CancelSpell and the countdown both reach
        // here.
        if (!m_running)
            return;
        m_running = false;
        if (GameManager.TurnManager != null)
            GameManager.TurnManager.Remove(this);
        if (SpellFinished != null)
            SpellFinished(this);
    }

    // Pays the mana and damages the caster's enemies (and, for attackers, the buildings) around the tile.
    public void CastAt(IntVector2 tile)
    {
        Tile = tile;
        m_cast = true;
        // Mana is spent before the data checks, so it is paid even when the spell deals no damage.
        GameManager.Spellbook.ConsumeManaForActiveSpell();
        EffectController.FlashScreen(Type);
        SpellData data = GameManager.CoreData.GetSpellData(Type, (int)Tier);
        if (data == null || data.damage == 0 || GameManager.Layout == null)
            return;
        // The area spans the corners tile - (r,r) and tile + (r,r); for example, radius 2 at
        // (10,10) gives (8,8) and (12,12).
        IntVector2 radius = new IntVector2(data.radius, data.radius);
        foreach (Creature creature in GameManager.Layout.CreatureGrid.GetCreaturesInArea(tile - radius, tile + radius, DkUtil.GetOppositeTeam(CasterTeam)))
            creature.ReceiveDamage(data.damage, null, DamageType.DT_SPELL, Type);
        // Buildings are hit only when the attackers cast.
        if (CasterTeam == Creature.TeamType.Offensive)
        {
            foreach (Building building in GameManager.Layout.GetBuildingsInArea(tile - radius, tile + radius, true))
                building.ReceiveDamage(data.damage, null, DamageType.DT_SPELL, Type);
        }
    }

    /// <summary>
    /// While waiting for a target, the spell claims touches so other listeners do not act on them;
    /// after the cast, or when not running, it passes them on.
    /// </summary>
    public bool OnTouchBegan(int touchId, Vector2 screenPos) { return m_running && !m_cast; }
    public bool OnTouchContinued(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove) { return m_running && !m_cast; }
    public bool OnTouchMoved(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove) { return m_running && !m_cast; }
    public void OnTouchEnded(int touchId) { }
    public void OnUIClick() { }

    public bool OnTap(int touchId, Vector2 screenPos)
    {
        if (!m_running || m_cast)
            return false;
        DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);
        if (cube == null)
            return false;
        CastAt(cube.Position);
        return true;
    }

    /// <summary>
    /// A hold targets the same way as a tap.
    /// </summary>
    public bool OnHold(int touchId, Vector2 screenPos) { return OnTap(touchId, screenPos); }

    public void UpkeepUpdate(int turnDeltaMS) { }
    public void MovementUpdate(int turnDeltaMS) { }
    /// <summary>
    /// Replays advance the same countdown as live combat.
    /// </summary>
    public void ReplayUpdate(int turnDeltaMS) { CombatUpdate(turnDeltaMS); }

    // The duration runs once the spell was cast on a tile.
    public void CombatUpdate(int turnDeltaMS)
    {
        if (!m_running || !m_cast)
            return;
        // Example: Duration 3000 and 100 ms turns finish the spell on the 30th turn after the
        // cast.
        m_elapsedMS += turnDeltaMS;
        if (m_elapsedMS >= Duration)
            Finish();
    }
}

public class ProjectileLingerData
{
    public int duration_ms;
    public uint damage_per_tick;
    public int radius;
}

// What an arcing projectile leaves on its tile: damage each turn to the enemies there until it runs out.
public class LingerEffect : ITurnObject
{
    private readonly ProjectileLingerData m_data;
    private readonly IntVector2 m_tile;
    private readonly IDungeonObject m_owner;
    private readonly Creature.TeamType m_team;
    private int m_remainingMS;

    public LingerEffect(ProjectileLingerData data, IntVector2 tile, IDungeonObject owner)
    {
        m_data = data;
        m_tile = tile;
        m_owner = owner;
        // Owners that are not creatures count as defenders.
        m_team = owner is Creature ? ((Creature)owner).Team : Creature.TeamType.Defensive;
        m_remainingMS = data.duration_ms;
    }

    public void UpkeepUpdate(int turnDeltaMS) { }
    public void MovementUpdate(int turnDeltaMS) { }
    /// <summary>
    /// Replays only run the countdown and deal no damage.
    /// </summary>
    public void ReplayUpdate(int turnDeltaMS) { m_remainingMS -= turnDeltaMS; if (m_remainingMS <= 0) GameManager.TurnManager.Remove(this); }

    public void CombatUpdate(int turnDeltaMS)
    {
        IntVector2 radius = new IntVector2(m_data.radius, m_data.radius);
        foreach (Creature creature in GameManager.Layout.CreatureGrid.GetCreaturesInArea(m_tile - radius, m_tile + radius, DkUtil.GetOppositeTeam(m_team)))
            creature.ReceiveDamage(m_data.damage_per_tick, m_owner, DamageType.DT_NORMAL, string.Empty);
        m_remainingMS -= turnDeltaMS;
        // Example: 500 ms and 200 ms turns give three damage ticks (remaining 300, 100, then -100)
        // before removal.
        if (m_remainingMS <= 0)
            GameManager.TurnManager.Remove(this);
    }
}
