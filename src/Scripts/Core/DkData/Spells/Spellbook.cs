using System;

using dkprotocol;

/// <summary>
/// The Spellbook tracks the player's active spell.  It determines whether a spell can be
/// cast right now, casts it, consumes its mana, and fires events when a spell is cast or
/// finishes so any relevent UI can be updated.
/// </summary>
public class Spellbook
{
	
	public event SpellUpdateHandler SpellCast;
	public event SpellUpdateHandler SpellFinished;

	private Spell m_activeSpell = null;	
	
	public Spell ActiveSpell
	{
		get { return m_activeSpell; }
	}
	
	public bool IsActiveSpell(string type)
	{
		return (m_activeSpell != null) && (type.Equals(m_activeSpell.Type));
	}
	
	/// <summary>
	/// Determines if the indicates spell can be cast right now.
	/// </summary>
	/// <returns>True if the spell can be cast, false otherwise.</returns>
	/// <param name="type">Type of spell to check.</param>	
	public bool CanCastSpell(string type)
	{
        if (DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            return true;
        }

        // if there is a spell already in effect, no new spells can be cast
        if (m_activeSpell != null)
        {
            return false;
        }

        // If player doesnt know the spell, they cant cast it
        if (!GameManager.CurrentPlayer.SpellKnown(type))
        {
            return false;
        }

        // if the spell cant be found, no new spells can be cast
        SpellData sd = GameManager.CurrentPlayer.GetCurrentSpellData(type);
        if (sd == null)
        {
            return false;
        }

        // If the player doesn't have enough mana, they can't cast that spell
        return (sd.EffectiveManaCost <= GameManager.CurrentPlayer.mana);
    }
	
	/// <summary>
	/// Attempt to cast the indicated spell at the given tile.
	/// </summary>
	/// <returns>True if the spell was cast</returns>
	/// <param name="type">Type.</param>
	/// <param name="tile">Tile.</param>
	public bool CastSpell(string type, IntVector2 tile, int tier)
	{
		if (!CanCastSpell(type))
		{
			return false;
		}
		
		if (m_activeSpell != null)
		{
			return false;
		}
		
		TieredSpellData tsd = GameManager.CoreData.GetTieredSpellData(type);
		if (tsd == null)
		{
			return false;
		}
		
		SpellData sd = tsd.GetTier(tier);
		if (sd == null)
		{
			return false;
		}
		
		m_activeSpell = new Spell(type);
        m_activeSpell.Tier = (uint)tier;
		m_activeSpell.Duration = (int)sd.duration;
		m_activeSpell.TimeScale = tsd.time_scale;
        m_activeSpell.ZoomHeight = tsd.camera_zoom_height;
        m_activeSpell.ZoomRate = tsd.camera_zoom_rate;
        m_activeSpell.AmbientColor = tsd.ambient_color;
		m_activeSpell.Tile = tile;
		m_activeSpell.SpellFinished += new SpellUpdateHandler(m_activeSpell_SpellFinished);
		m_activeSpell.ManaToConsume = sd.EffectiveManaCost;
		
		foreach (BehaviorBase behaviorBaseData in sd.behaviors)
		{
			BehaviorBase behaviorCopy = behaviorBaseData.Clone();
            behaviorCopy.ApplyBoosts(Creature.TeamType.Defensive);
			m_activeSpell.Behaviors.Add(behaviorCopy);
		}

        PlayerData.SpellTier progress = GameManager.CurrentPlayer.GetSpellTierProgress(type);
        if (progress != null)
        {
            progress.experience += sd.exp_per_use;
        }
        AudioController.PostEvent(tsd.cast_audio);
		
		OnSpellCast();
		
		return true;
	}
	
	public void ConsumeManaForActiveSpell()
	{
        if (m_activeSpell == null || m_activeSpell.ManaToConsume == 0)
		{
			return;
		}
			
		GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Mana, m_activeSpell.ManaToConsume, "cast_" + m_activeSpell.Type);
						
		// Tell the other player we cast a spell
        if (GameManager.CombatManager.HaveServerSession)
        {
            dkprotocol.SpellCast spell = new dkprotocol.SpellCast();
            spell.name = m_activeSpell.Type;
            spell.tier = m_activeSpell.Tier;

            ClientNet.SendMessageToUEP<dkprotocol.SpellCast>(MessageType.MsgType_SpellCast, spell);
        }
 
 		if (MonoSingleton<ActiveSpellUI>.Instance != null)
		{
			if (MonoSingleton<ActiveSpellUI>.Instance.CancelLabel != null)
			{
				MonoSingleton<ActiveSpellUI>.Instance.CancelLabel.text = StringTables.Ui["SPELL_END"];	
			}
					
			if ((MonoSingleton<ActiveSpellUI>.Instance.ManaCostLabel != null) && (MonoSingleton<ActiveSpellUI>.Instance.ManaIcon != null))
			{
				MonoSingleton<ActiveSpellUI>.Instance.ManaCostLabel.gameObject.SetActive(false);
				MonoSingleton<ActiveSpellUI>.Instance.ManaIcon.gameObject.SetActive(false);
			}
		}
		
		GameManager.CombatManager.AddSpellUsed( m_activeSpell );
		
		TelemetryManager.LogCastSpell(m_activeSpell.Type, GameManager.DefenseRaid == null? Creature.TeamType.Defensive.ToString() : Creature.TeamType.Attacker.ToString(), m_activeSpell.Tier);

		m_activeSpell.ManaToConsume = 0;
	}
	
	/// <summary>
	/// Cancels the active spell.
	/// </summary>
	/// <returns>True if spell was cancelled, false otherwise.</returns>
	public bool CancelActiveSpell()
	{
		if (m_activeSpell == null)
		{
			return false;
		}
		
		m_activeSpell.CancelSpell();
        return true;
    }

    #region Events
    
	private void m_activeSpell_SpellFinished(Spell spell)
	{
        // stop audio event associated with spell if it exists
        TieredSpellData tsd = GameManager.CoreData.GetTieredSpellData(spell.Type);
        if (tsd != null && !DkUtil.IsCurrentGameState<PvpScoreboardState>())
        {
            AudioController.PostEvent(tsd.finish_audio);
        }

        OnSpellFinished(spell);
	}
	
	#endregion // Events
	
	#region OnEvents
	
	/// <summary>
	/// Handles when this spell was cast by simulation.
	/// </summary>
	private void OnSpellCast()
	{
		// first... start the active spell running
		m_activeSpell.Start();
		
		if (SpellCast != null)
		{
			SpellCast(m_activeSpell);
		}
				
        if (MonoSingleton<ActiveSpellUI>.Instance != null)
		{
			MonoSingleton<ActiveSpellUI>.Instance.EnableUIForActiveSpell ();
		}
	}
	
	private void OnSpellFinished(Spell spell)
	{
        if (MonoSingleton<ActiveSpellUI>.Instance != null)
		{
			MonoSingleton<ActiveSpellUI>.Instance.DisableUI ();
		}

		m_activeSpell = null;
		
		if (SpellFinished != null)
		{
			SpellFinished(spell);
		}
	}
	
	#endregion // OnEvents

}
