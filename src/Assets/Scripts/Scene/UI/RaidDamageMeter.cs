/*
 * Drives the raid HUD's percentage label and star row while combat runs. In attack raids it polls
 * the combat manager's total damage percent every quarter second, refreshes the label and awards
 * stars as the count rises. In defense raids it hides the stars, starts at 100 and redraws the
 * label from the dungeon heart's hit points on each damage event. PvP raids deactivate the meter
 * in Start. Event subscriptions made in Start are undone at combat end or OnDestroy, with
 * m_registeredForUpdates keeping each add and remove to one pass.
 */
using dkprotocol;
using UnityEngine;

public class RaidDamageMeter : MonoBehaviour {
	public UILabel DamageLabel;
	public UISprite[] Stars;
	public GameObject StarsParent;
	public GameObject IconAttack;
	public string RewardStarSpriteName;
	
	/// <summary>
	/// Last polled total damage percent; comparing against it makes the label and stars refresh
	/// only when the value changes.
	/// </summary>
	private int m_damagePercent;
	private bool m_heartDestroyed;
	/// <summary>
	/// Stars already awarded; it also indexes the next sprite in Stars and only ever grows.
	/// </summary>
	private int m_numStars;
	private bool m_registeredForUpdates;
	
	
	private void Start() {
		if( IsDefenseRaid() ) {
			m_damagePercent = 100;
			StarsParent.SetActive( false );
		}
		else {
			if( GameManager.CombatType == CombatType.CombatType_PvpRaid ) {
				gameObject.SetActive( false );
				return;
			}
			
			m_damagePercent = 0; 
			StarsParent.SetActive( true );
		}
	
		m_registeredForUpdates = false;
		RegisterForUpdates( true );
		SetDamageLabel( m_damagePercent );
		
		// Defense raids are driven by DamageReceived instead, and the scouting tutorial gets no
		// polling.
		if( !MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon && !IsDefenseRaid() ) {
			InvokeRepeating( "UpdateDamage", 0.0f, 0.25f );
		}

	}

	private void OnDestroy() {
		RegisterForUpdates( false );
	}

	private void CombatManager_OnCombatEnd() {
		// Stopping the poll and unsubscribing here means no label, star or message update happens
		// after combat ends.
		CancelInvoke( "UpdateDamage" );
		RegisterForUpdates( false );
		
		AudioController.PostEvent( AudioController.Global.HeartCritOff );
	}

	/// <summary>
	/// Attack raids listen for heart destruction (bonus star), defense raids for heart damage;
	/// removal repeats the same IsDefenseRaid choice, so the raid type must be unchanged between
	/// the two calls for the right handler to be removed.
	/// </summary>
	private void RegisterForUpdates( bool register ) {
		if( GameManager.CombatManager != null ) {
			if( register && !m_registeredForUpdates ) {
				Building heart = null;
				if( GameManager.Layout != null ) {
					heart = GameManager.Layout.GetDungeonHeart();
				}
				if( heart != null ) {
					if( !IsDefenseRaid() ) {
						heart.DungeonObjectDestroyed += dungeonHeart_DungeonObjectDestroyed;
					} else {
						heart.DamageReceived += dungeonHeart_DamageReceived;
					}
				}
				if( GameManager.CombatController != null ) {
					GameManager.CombatManager.OnCombatEnd += CombatManager_OnCombatEnd;
				}
				m_registeredForUpdates = true;
			} else if( !register && m_registeredForUpdates ) {
				Building heart = null;
				if( GameManager.Layout != null ) {
					heart = GameManager.Layout.GetDungeonHeart();
				}
				if( heart != null ) {
					if( !IsDefenseRaid() ) {
						heart.DungeonObjectDestroyed -= dungeonHeart_DungeonObjectDestroyed;
					} else {
						heart.DamageReceived -= dungeonHeart_DamageReceived;
					}
				}
				if( GameManager.CombatController != null ) {
					GameManager.CombatManager.OnCombatEnd -= CombatManager_OnCombatEnd;
				}
				m_registeredForUpdates = false;
			}
		}
	}

	private void dungeonHeart_DungeonObjectDestroyed( IDungeonObject obj, IDungeonObject destroyer, DamageType damageType ) {
		// Heart destroyed, now get bonus star!
		m_heartDestroyed = true;
		UpdateStars();
	}
	
	/// <summary>
	/// Shows the heart's remaining hit points as a percent: 300 of 400 gives 0.75, rounded to 75; a
	/// max of 0 shows 0.
	/// </summary>
	private void dungeonHeart_DamageReceived( IDungeonObject obj, IDungeonObject damager, int delta ) {
		Building heart = obj as Building;
		float damagePercent = 0f;
		if( heart.MaxHitPoints > 0 ) {
			damagePercent = (float)heart.HitPoints / heart.MaxHitPoints;
		}
		SetDamageLabel( (int)Mathf.Round( damagePercent*100f ) );
	}
	
	private void UpdateDamage() {
		if( GameManager.CombatManager != null ) {
			int currentDamagePercent =  GameManager.CombatManager.GetDamagePercent( CombatManager.CalculateDamagePercentMode.TOTAL );
			
			if( m_damagePercent != currentDamagePercent ) {
				// The message fires only when the value crosses 50 upward, e.g. 45 then 55, not on
				// later changes above 50.
				if( currentDamagePercent >= 50 && m_damagePercent < 50 ) {
					RaidUIController.TriggerImmortalRecoveredMessage();
				}
	
				m_damagePercent = currentDamagePercent;
				UpdateStars();
				SetDamageLabel( m_damagePercent );
			}
		}
	}

	private void SetDamageLabel( int damagePercent ) {
		if( DamageLabel != null ) {
			DamageLabel.text = StringTables.Ui["GENERIC_PERCENT_FORMAT", damagePercent];
			
			// Restarting the tween makes every label change pulse.
			TweenScale tweener = DamageLabel.GetComponent<TweenScale>();
			if( tweener != null ) {
				tweener.Reset();
				tweener.Play(true);
			}
		}
	}
	
	private void UpdateStars() {
		if( IsDefenseRaid() ) {
			return;
		}
		
		// Each loop pass awards one newly earned star: with m_numStars 1 and a target of 3, two
		// passes run, playing two sounds. A sprite already showing the reward sprite skips the
		// tween but is still counted.
		int numStarsToDisplay = DkUtil.CalculateStars( (uint)m_damagePercent, m_heartDestroyed );
		while( numStarsToDisplay > m_numStars ) {
			//award a star!!!
			UISprite star = Stars[m_numStars];
			if( star != null && star.spriteName != RewardStarSpriteName ) {
			
				TweenScale starTweener = star.GetComponent<TweenScale>();
				if( starTweener != null ) {
					starTweener.Reset();
					starTweener.Play(true);
				}
				
				star.spriteName = RewardStarSpriteName;
			}
			
			m_numStars++;
			AudioController.PostEvent( AudioController.Ui.EarnStar );
		}
	}

	private bool IsDefenseRaid() {
		return GameManager.DefenseRaid != null;
	}
}
