/*
 * Builds the end-of-combat header: victory or defeat title, counted-up damage percent, stars, win
 * streak and, for defense raids, waves survived. OnEnable hides everything and SetContent stores
 * the summary and sets the title. RevealWidget then runs BeginReveal, which plays the header
 * tween, waits, counts the percent up, staggers the star tweens and schedules OnFinished.
 * ShowFinalContent jumps straight to the finished state without animation. The summary and
 * m_skipReveal are inherited fields shared by these steps. Defense raids take their percent from
 * the dungeon heart and get three stars on victory or none.
 */
using System.Collections;
using System.Collections.Generic;
using dknet;
using dkprotocol;
using UnityEngine;

public class VictoryDefeatHeader : VictoryDefeatWidget {
	public GameObject Container;
	
	public UITweenGroup HeaderReveal;
	public UILabel VictoryDefeatLabel;
	public UILabelCounter DamageLabel;
	public UILabelCounter WinStreakLabel;

	public UILabel WavesLabel;
	public GameObject WavesObject;
	
	public GameObject StarContainer;
	public List<TweenScale> StarReveals;

	/// <summary>
	/// Seconds between the end of the header tween and the start of the counter and stars.
	/// </summary>
	public float BeforeStarsDelay = 0.2f;
	/// <summary>
	/// Used both as each star's tween length and as the gap between star start times.
	/// </summary>
	public float NextStarDelay = 0.4f;
	
	
	
	/// <summary>
	/// Counts this win on top of the stored streak (stored 4 gives 5), only for PvP victories
	/// outside replays; otherwise 0.
	/// </summary>
	private uint WinStreak {
		get {
			if (m_combatSummary != null && m_combatSummary.victory && 
				GameManager.CurrentPlayer != null && 
				GameManager.CombatType == CombatType.CT_PVP &&
				!DkUtil.IsCurrentGameState<PvpReplayState>()) { // Don't want to show win streak when watching replays for spies
				return GameManager.CurrentPlayer.win_streak + 1;
			}
			
			return 0;
		}
	}
	
	/// <summary>
	/// Defense raid: the heart's remaining hit points, rounded, e.g. 150 of 200 gives 75, or 100 if
	/// there is no heart. Otherwise the summary's damage_percent; with no summary, 100.
	/// </summary>
	private uint DamagePercent
	{
		get
		{
			uint damagePercent = 100;
			if (GameManager.DefenseRaid != null)
			{
				Building heart = GameManager.Layout.GetDungeonHeart();
				if (heart != null) {
					//get percentage based on current heart hp
					float health = 0f;
					if (heart.MaxHitPoints > 0) {
						health = (float)heart.HitPoints / heart.MaxHitPoints;
					}
					damagePercent = (uint)Mathf.Round( health * 100 );
				}
			}
			else if (m_combatSummary != null)
			{
				return m_combatSummary.damage_percent;
			}
			
			return damagePercent;
		}
	}



	public void OnEnable()
	{
		HideWidget();
	}
	
	public override void SetContent( CombatSummary summary ) {
		m_combatSummary = summary;
		if( m_combatSummary != null ) {
			ShowWidget();
		}
	}

	public override void ShowFinalContent( CombatSummary summary ) {
		m_combatSummary = summary;
		if( m_combatSummary != null ) {
			ShowWidget();

			uint percent = DamagePercent;
			int numStars = DkUtil.CalculateStars( percent, m_combatSummary.destroyed_heart );
			// Defense raids ignore the damage-based count.
			if( GameManager.DefenseRaid != null ) {
				numStars = (GameManager.CombatManager.AchievedVictory() ? 3 : 0);
			}
			if( DamageLabel.Label != null ) {
				DamageLabel.SetLabel( percent );
			}

			// Sample(1) puts stars straight in their end pose; the count is capped by the number
			// of StarReveals.
			for( int i = 0; i < StarReveals.Count && i < numStars; ++i ) {
				TweenScale starReveal = StarReveals[i];
				starReveal.Reset();
				starReveal.Sample(1f, true);
			}

			SetWavesCompleted();
		}
	}

	public override void HideWidget()
	{
		Container.SetActive( false );
		WinStreakLabel.gameObject.SetActive( false );
		
		// Resets every star to its hidden start pose so a later reveal begins from nothing.
		for( int i = 0; i < StarReveals.Count; ++i ) {
			TweenScale starReveal = StarReveals[i];
			starReveal.Reset();
			starReveal.Sample(0f, false);
		}
		
		m_skipReveal = false;
	}
	
	public override void ShowWidget()
	{
		// Scouting tutorial and challenges show neither damage nor stars.
		if( MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon || GameManager.ChallengeData != null ) {
			DamageLabel.gameObject.SetActive( false );
			StarContainer.SetActive( false );
		}
		
		SetVictoryLabel();
	}
	
	
	public override void RevealWidget()
	{
		StartCoroutine(BeginReveal());
	}
	
	private IEnumerator BeginReveal() {
		float headerRevealDuration = HeaderReveal.Duration;
		
		Container.SetActive( true );
		HeaderReveal.Reset();
		HeaderReveal.Play();
		AudioController.PostEvent( AudioController.Ui.Confirmed );

		// The streak label appears only once the streak meets the first bonus threshold.
		if( WinStreakQualifiesForBonus( WinStreak ) ) {
			WinStreakLabel.gameObject.SetActive( true );
			WinStreakLabel.BeginCounter( WinStreak );
		} else {
			WinStreakLabel.gameObject.SetActive( false );
		}

		// The tutorial ends after the header, before any damage or stars.
		if( MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon ) {
			OnFinished();
			yield break;
		}
		
		yield return new WaitForSeconds(headerRevealDuration+BeforeStarsDelay);
		uint damagePercent = DamagePercent;
		int numStars = DkUtil.CalculateStars( damagePercent, m_combatSummary.destroyed_heart );
		if( GameManager.DefenseRaid != null ) {
			numStars = (GameManager.CombatManager.AchievedVictory() ? 3 : 0);
		}

		// Fallback so OnFinished still fires shortly when the damage label is hidden.
		float damageCounterDuration = 0.2f;
		if( DamageLabel.gameObject.activeInHierarchy )
		{
			damageCounterDuration = DamageLabel.BeginCounterFrom( 0, (long)damagePercent );
		}
		// OnFinished follows the counter, not the stars, which may still be animating.
		Invoke( "OnFinished", damageCounterDuration );
		for (int i = 0; i < StarReveals.Count && i < numStars; ++i)
		{
		    TweenScale starReveal = StarReveals[i];
		    starReveal.duration = NextStarDelay;
		    // Star i starts at i × NextStarDelay: with 0.4, the third star starts at 0.8 s and
		    // ends at 1.2 s. Its sound is posted with the same delay to line up.
		    starReveal.delay = i * NextStarDelay;
		    starReveal.Reset();
			// When skipping, stars snap to their end pose with no sound.
			if( m_skipReveal ) {
				starReveal.Sample( 1, true );
			} else {
				starReveal.Play(true);
				
				if (GameManager.ChallengeData == null)
					AudioController.PostEvent(AudioController.Ui.EarnStar, starReveal.delay);
			}
		}

		SetWavesCompleted();
	}

	private void SetWavesCompleted() {
		if( GameManager.DefenseRaid != null ) {
			WavesObject.SetActive( true );
			//WAVES DEFENDED: d/d
			WavesLabel.text = StringTables.Ui["SCOREBOARD_WAVES_SURVIVED", 
				GameManager.DefenseRaid.NumWavesCompleted, GameManager.DefenseRaid.waves.Count
			];
		} else {
			WavesObject.SetActive( false );
		}
	}
	
	
	/// <summary>
	/// Win titles are chosen in priority order: challenge, revenge, win streak, scheduled raid,
	/// trial, then generic. Losses use the same order without revenge and streak. Win or lose music
	/// is posted too.
	/// </summary>
	private void SetVictoryLabel() {
		if(m_combatSummary == null) { return; }
		
		if(m_combatSummary.victory) {
			if( GameManager.ChallengeData != null ) {
				VictoryDefeatLabel.text = StringTables.Challenges["CHAL_END_SCREEN_CLEARED_TITLE"];
			}
			else if (IsRevenge()) {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_REVENGE_WIN"];
			} else if (WinStreakQualifiesForBonus(WinStreak)) {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_WIN_STREAK"];
			} else if( GameManager.DefenseRaid != null && GameManager.DefenseRaid.IsScheduleRaid ) {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_SCHEDULED_RAID_WIN"];
			} else if( GameManager.CombatType == CombatType.CT_TRIAL ) {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_TEST_DUNGEON_WIN"];
			}
			else {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_WIN"];
			}
			
			AudioController.PostEvent( AudioController.Music.RaidmodeWin );
			// Japanese text lowers the label by 20 units.
			if( Application.systemLanguage == SystemLanguage.Japanese ) {
				Vector3 pos = VictoryDefeatLabel.gameObject.transform.localPosition;
				VictoryDefeatLabel.gameObject.transform.localPosition = new Vector3( pos.x, pos.y - 20, pos.z );
			}
		}
		else {
			if( GameManager.ChallengeData != null ) {
				VictoryDefeatLabel.text = StringTables.Challenges["CHAL_END_SCREEN_FAILED_TITLE"];
			} else if( GameManager.DefenseRaid != null && GameManager.DefenseRaid.IsScheduleRaid ) {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_SCHEDULED_RAID_LOSS"];
			} else if( GameManager.CombatType == CombatType.CT_TRIAL ) {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_TEST_DUNGEON_LOSS"];
			} else {
				VictoryDefeatLabel.text = StringTables.Ui["SCOREBOARD_HEADING_LOSS"];
			}

			AudioController.PostEvent( AudioController.Music.RaidmodeLose );
		}
	}
	
	/// <summary>
	/// Counts as revenge only in PvP when the summary disallows revenge and its player id differs
	/// from the local account.
	/// </summary>
	private bool IsRevenge() {
		return GameManager.CombatType == CombatType.CT_PVP &&
			   !m_combatSummary.allow_revenge &&
			   m_combatSummary.player_id != ClientNet.PlayerAccountId
			;
	}
	
	/// <summary>
	/// The threshold is the streak of the first bonus entry. Without bonus data or a victory it
	/// stays uint.MaxValue, so only that value could qualify.
	/// </summary>
	private bool WinStreakQualifiesForBonus( uint winStreak ) {
		uint requiredWins = uint.MaxValue;
		if (GameManager.CoreData != null && GameManager.CoreData.win_streak_raid_bonuses != null &&
			m_combatSummary != null && m_combatSummary.victory &&
			GameManager.CoreData.win_streak_raid_bonuses.Count > 0) {
			requiredWins = GameManager.CoreData.win_streak_raid_bonuses[0].streak;
		}
		return winStreak >= requiredWins;
	}
}
