/*
 * Runs the end-of-combat scoreboard as a state machine over ScoreboardStates. OnEnable pulls the
 * combat summary and resupply data, SetContent fills the header, resource, icon and item widgets,
 * and ShowWindow hides them and lays out the buttons. SetState runs EndState for the old state,
 * which detaches the widget's OnRevealFinished handler, then BeginState for the new one, which
 * attaches it and starts a reveal. Each finished reveal calls SetNextState. Skipping puts every
 * widget in its final form and goes to Effects, which plays sound and effects and ends in Static,
 * the state in which a press closes the window.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class VictoryDefeatWindow : MonoBehaviour {

	public enum ScoreboardStates{
		Init,
		Reveal,
		Icons,
		Resources,
		NextBonus,
		Items,
		Effects,
		DKPremium,
		Skipping,
		Static,
		Closing,
	}

	public ScoreboardCreatureListItem MinionListItem;
	public ScoreboardListItem SpellListItem;

	public GameObject Background;
	public GameObject VictoryVFX;
	public GameObject DefeatVFX;
	
	public VictoryDefeatResources ResourceWidget;
	public VictoryDefeatHeader HeaderWidget;
	public VictoryDefeatIcons IconWidget;
	public VictoryDefeatItems ItemWidget;
	
	public ResupplyWindow ResupplyWindow;
	public GetDKPremiumWindow DkPremiumWindow;
	
	public GameObject Horny;
	public TweenAlpha HornyReveal;
	public float HornyRevealDelay = 0.2f;
	
	public GameObject RetryButtonAnchor;
	public GameObject SummonButtonAnchor;
	public UIAnchor CenterAnchorBackButton;
	public UIAnchor LeftAnchorBackButton;

	public TweenAlpha DkPremiumButtonReveal;
	public GameObject DkPremiumButton;


	public bool DebugRepeatScreen;

	/// <summary>
	/// Counts the current fight into the streak, e.g. a stored win_streak of 2 gives 3. Anything
	/// but a live (non-replay) PvP victory gives 0.
	/// </summary>
	private uint WinStreak {
		get {
			if ( m_combatSummary.victory && GameManager.CurrentPlayer != null && GameManager.CombatType == dkprotocol.CombatType.CT_PVP && !DkUtil.IsCurrentGameState<PvpReplayState>() ) {
				return GameManager.CurrentPlayer.win_streak + 1;
			} else { 
				return 0;
			}
		}
	}

	private ScoreboardStates m_currentState;
	private CombatSummary m_combatSummary;
	private ResupplyData m_resupplyData;

	public UILabel ReturnButtonLabel;

	public TweenAlpha TempDreadstoneTween;
	public UILabel TempDreadstoneLabel;

	private void Awake() {
	}

	/// <summary>
	/// Content is rebuilt on every activation from the combat manager. With no summary the window
	/// backs out and deactivates itself; with no CombatManager nothing is filled.
	/// </summary>
	private void OnEnable () {
		if( GameManager.CombatManager != null ) {
			CombatSummary summary = GameManager.CombatManager.GetCombatSummary();
			ResupplyData resupplyData = GameManager.CombatManager.GetResupplyData();
			if( summary != null ) {
				SetContent( summary, resupplyData );
			}
			else {
				// This should never happen
				BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
				gameObject.SetActive(false);
			}
		}		
	}

	/// <summary>
	/// True during the main tutorial when the opposing player is not a PvE attack raid player. In
	/// this case the item widget is never filled, revealed or finalized.
	/// </summary>
	bool IsInTutorialDefence() {
		return DkUtil.InMainTutorial && GameManager.PvpPlayer != null && !GameManager.PvpPlayer.IsPVEAttackRaidPlayer;
	}

	private void Start() {
		if ( IsInTutorialDefence() ) {
			ItemWidget.gameObject.SetActive( false );
		}
	}

	private void SetContent( CombatSummary summary, ResupplyData resupplyData ) {
		m_combatSummary = summary;
		m_resupplyData = resupplyData;

		// BeginState and FinalizeSkipReveal test this same gold and stone condition before
		// revealing or finalizing the resource widget.
		if ( GameManager.CombatType == dkprotocol.CombatType.CT_PVE_ATTACK && m_combatSummary.gold == 0 && m_combatSummary.stone == 0 ) {
			// only happens in guild pve
			ResourceWidget.HideWidget();
		} else {
			ResourceWidget.SetContent( m_combatSummary );
		}
		HeaderWidget.SetContent( m_combatSummary );

		if ( !IsInTutorialDefence() && GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK ) {
			ItemWidget.SetContent( m_combatSummary );
		}

		IconWidget.SetContent( m_combatSummary );
		
		// dark knight premium button and payout
		DkPremiumWindow.SetData( m_combatSummary );
		// The premium window and its button stay hidden until RevealDKPremiumButton runs.
		DkPremiumWindow.gameObject.SetActive( false );
		DkPremiumButton.SetActive( false );

		// ShowWindow runs again when the Reveal state begins.
		ShowWindow();
		
		if( GameManager.CombatType == dkprotocol.CombatType.CT_PVP && !DkUtil.IsCurrentGameState<PvpReplayState>() 
		    && summary.victory ) {
			MonoSingleton<TutorialController>.Instance.StartWinStreakBonustHintSequence();
		}
	}

	/// <summary>
	/// Returns the screen to its pre-reveal look: the widgets are hidden, and Horny is hidden with
	/// its tween reset.
	/// </summary>
	private void ShowWindow() {
		IconWidget.HideWidget();
		if ( !IsInTutorialDefence() ) {
			ItemWidget.HideWidget();
		}
		ResourceWidget.HideWidget();
		Horny.gameObject.SetActive(false);
		HornyReveal.Reset();
		
		if(ReturnButtonLabel != null) {
			if(MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon) {
				ReturnButtonLabel.text = StringTables.Tutorial.GetValue("CLAIM_HEART");
			}else {
				ReturnButtonLabel.text = StringTables.Ui.GetValue("SCOREBOARD_RETURN_TO_DUNGEON");
			}
		}
		
		// A lost challenge shows Retry with the back button anchored left. A hidden resupply
		// leaves only a centered back button. Otherwise the resupply button shows, with back on
		// the left.
		if ( GameManager.ChallengeData != null && !m_combatSummary.victory ) {
			RetryButtonAnchor.SetActive(true);
			SummonButtonAnchor.SetActive(false);
			CenterAnchorBackButton.enabled = false;
			LeftAnchorBackButton.enabled = true;
		}else if ( ShouldHideResupplyButton() ) {
			RetryButtonAnchor.SetActive(false);
			SummonButtonAnchor.SetActive(false);
			CenterAnchorBackButton.enabled = true;
			LeftAnchorBackButton.enabled = false;
		} else {
			RetryButtonAnchor.SetActive(false);
			SummonButtonAnchor.SetActive(true);
			CenterAnchorBackButton.enabled = false;
			LeftAnchorBackButton.enabled = true;
		}
	}

	private class ResourceDisplayVisibility {
		public UIResourceDisplay m_resourceDisplay;
		public bool m_shouldShow;

		public ResourceDisplayVisibility( UIResourceDisplay resourceDisplay, bool shouldShow ) {
			m_resourceDisplay = resourceDisplay;
			m_shouldShow = shouldShow;
		}
	}

	/// <summary>
	/// A victory plays one voice line, chosen by the checks in the order written. After the brink
	/// warning, BrinkWinHighValue is tested before BrinkDominateHighValue, and the win-streak line
	/// needs WinStreak above 2. Without the warning, PvP at or above BrinkDominateHighValue plays
	/// RaidDominate, and every other victory plays RaidWin.
	/// </summary>
	private void PlayEffects() {
		if ( m_combatSummary.victory ) {
			if( MonoSingleton<RaidTimerController>.Instance.warnBrinkPlayed ) {
				if( GameManager.CombatManager.GetDamagePercent( CombatManager.CalculateDamagePercentMode.TOTAL ) >=  AudioController.Gamestats.BrinkWinHighValue ) {
					AudioController.PostEvent(AudioController.Voice.Brink50Win, 0.75f);
				} else if( GameManager.CombatManager.GetDamagePercent( CombatManager.CalculateDamagePercentMode.TOTAL ) >=  AudioController.Gamestats.BrinkDominateHighValue ) {
					AudioController.PostEvent(AudioController.Voice.Brink100Win, 0.75f);
				} else if ( m_combatSummary.victory && WinStreak > 2 ) {
					AudioController.PostEvent(AudioController.Voice.WinStreak, 0.75f);
				}
			} else if( GameManager.CombatManager.GetDamagePercent( CombatManager.CalculateDamagePercentMode.TOTAL ) >=  AudioController.Gamestats.BrinkDominateHighValue 
			           && GameManager.CombatType == dkprotocol.CombatType.CT_PVP ) {
				AudioController.PostEvent(AudioController.Voice.RaidDominate, 0.75f);
			} else {
				AudioController.PostEvent(AudioController.Voice.RaidWin, 0.75f);
			}
			
			EffectController.Play(VictoryVFX, gameObject, EffectController.EffectPriority.DEFAULT);
		} else {
			// A defeat after a brink warning, outside PvE attacks, plays Brink50Fail only below
			// BrinkWinHighValue and is otherwise silent. Under 10 percent damage outside PvE
			// defense counts as a sandbag, as does a PvE defense with no wave completed out of
			// more than 4.
			if( MonoSingleton<RaidTimerController>.Instance.warnBrinkPlayed && GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK ) {
				if( GameManager.CombatManager.GetDamagePercent( CombatManager.CalculateDamagePercentMode.TOTAL ) <  AudioController.Gamestats.BrinkWinHighValue ) {
					AudioController.PostEvent(AudioController.Voice.Brink50Fail, 0.75f);
				}
			} else if ( m_combatSummary.damage_percent < 10 && GameManager.CombatType != dkprotocol.CombatType.CT_PVE_DEFENSE ) {
				AudioController.PostEvent(AudioController.Voice.RaidSandbag, 0.75f);
			} else if ( GameManager.CombatType == dkprotocol.CombatType.CT_PVE_DEFENSE && GameManager.DefenseRaid.NumWavesCompleted < 1 && GameManager.DefenseRaid.waves.Count > 4 ) {
				AudioController.PostEvent(AudioController.Voice.RaidSandbag, 0.75f);
			} else {
				AudioController.PostEvent(AudioController.Voice.RaidFail, 0.75f);
			}
			EffectController.Play(DefeatVFX, gameObject, EffectController.EffectPriority.DEFAULT);
		}

		// Invoke finds the method by its name string, so renaming RevealHorny stops the reveal
		// without any compile error.
		Invoke("RevealHorny", HornyRevealDelay);
	}

	private void RevealHorny() {
		Horny.gameObject.SetActive(true);
		HornyReveal.Reset();
		HornyReveal.Play(true);
		
	}

	/// <summary>
	/// Shows the premium button with its fade-in and the premium payout, then advances the state by
	/// name after 0.4 seconds. Called from DKPremium, that step leads to Effects. Called from
	/// FinalizeSkipReveal, the state has already reached Static by then, and SetNextState does
	/// nothing there.
	/// </summary>
	private void RevealDKPremiumButton() {
		DkPremiumButton.SetActive(true);
		DkPremiumButtonReveal.Reset();
		DkPremiumButtonReveal.Play(true);
		ResourceWidget.ShowPremiumPayout();
		
		// make sure sound happens after most of the results ring have been revealed
		Invoke( "SetNextState", 0.4f );
	}
	
	/// <summary>
	/// Called while in Init, this moves to Reveal and starts the whole reveal sequence.
	/// </summary>
	private void BackgroundInFinished() {
		SetNextState();
	}

	private void OnWidgetFinished( IVictoryDefeatWidget widget ) {
		SetNextState();
	}

	private void FinishReveal() {
		SetNextState();
	}

	/// <summary>
	/// The same-state guard stops BeginState from attaching the same widget handler twice. EndState
	/// must run before the state changes, because it detaches the old widget's handler; a handler
	/// left attached would call SetNextState again on a later reveal.
	/// </summary>
	private void SetState( ScoreboardStates newState ) {
		if ( m_currentState == newState ) {
			return;
		}
		ScoreboardStates lastState = m_currentState;
		EndState(lastState);
		m_currentState = newState;
		BeginState(m_currentState);
	}

	/// <summary>
	/// Sequence: Init, then Reveal. After Reveal comes Static in the scouting tutorial, Icons for
	/// PvP and PvE attacks, or Resources otherwise. Icons leads to Effects for PvE attacks and to
	/// Resources for the rest. After that: Resources, NextBonus, Items, DKPremium, Effects, Static.
	/// States without a case here stay where they are.
	/// </summary>
	private void SetNextState() {
		switch ( m_currentState ) {
		case ScoreboardStates.Init:
			SetState( ScoreboardStates.Reveal );
			break;
		case ScoreboardStates.Reveal:
			if(MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon) {
				SetState(ScoreboardStates.Static);
			}else if (GameManager.CombatType == dkprotocol.CombatType.CT_PVP || GameManager.CombatType == dkprotocol.CombatType.CT_PVE_ATTACK) {
				SetState( ScoreboardStates.Icons );
			} else {
				SetState( ScoreboardStates.Resources );
			}
			break;
		case ScoreboardStates.Icons:
			if (GameManager.CombatType == dkprotocol.CombatType.CT_PVE_ATTACK) {
				SetState( ScoreboardStates.Effects );
			} else {
				SetState( ScoreboardStates.Resources );
			}
			break;
		case ScoreboardStates.Resources:
			SetState( ScoreboardStates.NextBonus );
			break;
		case ScoreboardStates.Items:
			SetState( ScoreboardStates.DKPremium );
			break;
		case ScoreboardStates.DKPremium:
			SetState( ScoreboardStates.Effects );
			break;
		case ScoreboardStates.Skipping:
			SetState( ScoreboardStates.Static );
			break;
		case ScoreboardStates.Effects:
			SetState( ScoreboardStates.Static );
			break;
		}
	}
	private void BeginState( ScoreboardStates state ) {
		switch ( state ) {
		case ScoreboardStates.Init:
			break;
		case ScoreboardStates.Reveal:
			ShowWindow();
			HeaderWidget.OnRevealFinished += OnWidgetFinished;
			HeaderWidget.RevealWidget();
			break;
		case ScoreboardStates.Icons:
			IconWidget.OnRevealFinished += OnWidgetFinished;
			IconWidget.RevealWidget();
			break;
		case ScoreboardStates.Skipping:
			break;
		// NextBonus does no work of its own and hands straight on to Items without waiting for a
		// reveal.
		case ScoreboardStates.NextBonus:
			SetState( ScoreboardStates.Items );
			break;
		case ScoreboardStates.Resources:
			if ( GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK || m_combatSummary.gold != 0 || m_combatSummary.stone != 0 ) {
				ResourceWidget.OnRevealFinished += OnWidgetFinished;
				ResourceWidget.RevealWidget();
			}

			// Dreadstone gets its own label and tween whenever the summary has a nonzero amount.
			if ( m_combatSummary.dreadstone != 0 )
			{
				TempDreadstoneLabel.text = StringTables.Ui.GetValue("EXCLUSIVE_RAID_DREADSTONE_REWARD", m_combatSummary.dreadstone);
				TempDreadstoneTween.Play(true);
			}
			break;
		case ScoreboardStates.Items:
			if(MonoSingleton<TutorialController>.Instance.ScoutingTutorialDungeon) {
				SetNextState();
				break;
			}
			if ( !IsInTutorialDefence() && GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK ) {
				ItemWidget.SetContent( m_combatSummary );
				ItemWidget.OnRevealFinished += OnWidgetFinished;
				ItemWidget.RevealWidget();
			}
			break;
		case ScoreboardStates.DKPremium:
			// for tutorial player (in 'raid first target' state), for player in fortress/battle (no 'first target'), for replay, show no premiun button.
			if( !DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.GET_DK_PREMIUM)
			    || DkUtil.InMainTutorial 
			    || GameManager.IsCombatTypeTest()
			    || !DkPremiumWindow.CanAffordCost
			    || DkUtil.IsCurrentGameState<PvpReplayState>()
			    || (GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.IsBoostActive(BoostType.BT_ABUNDANT_GROWTH)) )
			{
			 	// If any of these conditions holds, the premium step advances at once. Otherwise
			 	// RevealDKPremiumButton advances it after its delay.
			 	SetNextState();
			} else {
				RevealDKPremiumButton();	
			}
			break;
		case ScoreboardStates.Effects:
			// Effects play and the state moves to Static in the same call, so the machine never
			// waits in Effects.
			PlayEffects();
			SetNextState();
			break;
		}
	}

	private void EndState( ScoreboardStates state ) {
		switch ( state ) {
		case ScoreboardStates.Init:
			break;
		case ScoreboardStates.Reveal:
			HeaderWidget.OnRevealFinished -= OnWidgetFinished;
			break;
		case ScoreboardStates.Icons:
			IconWidget.OnRevealFinished -= OnWidgetFinished;
			break;
		case ScoreboardStates.Resources:
			ResourceWidget.OnRevealFinished -= OnWidgetFinished;
			break;
		case ScoreboardStates.Items:
			ItemWidget.OnRevealFinished -= OnWidgetFinished;
			break;
		case ScoreboardStates.Skipping:
			break;
		}
	}

	/// <summary>
	/// Cuts short the reveal in progress. The current widget's handler is removed first, so its
	/// finish event no longer reaches SetNextState, and then FinalizeSkipReveal puts every widget
	/// in its final form. Only Effects returns without finalizing; Init, NextBonus, Skipping and
	/// states without a case still reach it.
	/// </summary>
	private void SkipReveal() {
		switch ( m_currentState ) {
		case ScoreboardStates.Init:
			// ignore
			break;
		case ScoreboardStates.Reveal:
			HeaderWidget.OnRevealFinished -= OnWidgetFinished;
			HeaderWidget.SkipReveal();
			break;
		case ScoreboardStates.Icons:
			IconWidget.OnRevealFinished -= OnWidgetFinished;
			IconWidget.SkipReveal();
			break;
		case ScoreboardStates.Skipping:
			// ignore
			break;
		case ScoreboardStates.NextBonus:
			// ignore
			break;
		case ScoreboardStates.Resources:
			ResourceWidget.OnRevealFinished -= OnWidgetFinished;
			ResourceWidget.SkipReveal();
			break;
		case ScoreboardStates.Items:
			ItemWidget.OnRevealFinished -= OnWidgetFinished;
			if ( !IsInTutorialDefence() ) {
				ItemWidget.SkipReveal();
			}
			break;
		case ScoreboardStates.Effects:
			// ignore
			return;
		}
		StartCoroutine( FinalizeSkipReveal() );
	}

	/// <summary>
	/// After 0.1 seconds, each widget shows its final content under the same conditions used when
	/// it was filled, with icons only when there is no DefenseRaid. Setting Effects then plays the
	/// effects and lands in Static.
	/// </summary>
	private IEnumerator FinalizeSkipReveal() {
		yield return new WaitForSeconds( 0.1f );
		HeaderWidget.ShowFinalContent( m_combatSummary );
		if ( GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK || m_combatSummary.gold != 0 || m_combatSummary.stone != 0 ) {
			ResourceWidget.ShowFinalContent( m_combatSummary );
		}
		if ( !IsInTutorialDefence() && GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK ) {
			ItemWidget.ShowFinalContent( m_combatSummary );
		}
		if ( GameManager.DefenseRaid == null ) {
			IconWidget.ShowFinalContent( m_combatSummary );
		}
		if ( !IsInTutorialDefence() && GameManager.CombatType != dkprotocol.CombatType.CT_PVE_ATTACK ) {
			RevealDKPremiumButton();
		}
		SetState( ScoreboardStates.Effects );
	}

	/// <summary>
	/// Resupply is hidden when its system switch is off, in the main tutorial or a daily raid, when
	/// there is no resupply data, or when gem_cost is 0.
	/// </summary>
	private bool ShouldHideResupplyButton() {
		if ( !DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.RESUPPLY_ARMY) ) {
			return true;
		}

		if ( DkUtil.InMainTutorial || GameManager.CombatType == dkprotocol.CombatType.CombatType_DailyRaid ) {
			return true;
		}

		if( m_resupplyData == null ) {
			return true;
		}

		if( m_resupplyData.gem_cost == 0 ) {
			return true;
		}

		return false;
	}

	private void OnResupplyButtonClicked() {
		MonoSingleton<TutorialController>.Instance.StartResupplyHintSequence();
		// The popup is activated before SetResupplyData, which starts a coroutine that Unity will
		// not run on an inactive object. The pushed back-key callback lets the back button close
		// the popup.
		ResupplyWindow.gameObject.SetActive( true );
		ResupplyWindow.SetResupplyData( m_combatSummary, m_resupplyData );
		BackKeyController.PushNavigationCallback( () => OnCloseResupplyPressed(), BackKeyController.BackKeyCallbackKey.NONE );
		AudioController.PostEvent(AudioController.Voice.ResupplyConfirmation, 0.0f);
	}

	/// <summary>
	/// Requests the challenge's player data from the server by challenge name, then logs both a
	/// retry and a new challenge start.
	/// </summary>
	private void OnRetryButtonClicked() {
		RaidUIController.RetryChallengeClicked();
		dkprotocol.ChallengePlayerDataRequest request = new dkprotocol.ChallengePlayerDataRequest();
		request.challenge_name = GameManager.ChallengeData.challenge_name;
		ClientNet.SendMessageToUEP(dkprotocol.MessageType.MsgType_ChallengePlayerDataRequest,
			request, ClientNet.Compression.None);
		TelemetryManager.LogRetryChallenge( GameManager.ChallengeData.challenge_name );

		TelemetryManager.LogChallengeStarted( GameManager.ChallengeData.challenge_name );
	}

	// CloseResupplyWindow is the event bound to the resupply window close button
	// Making sure its called when the back button is clicked.
	private void OnCloseResupplyPressed() {
		ResupplyWindow.gameObject.SetActive( false );
	}
	
	private void OnDkPremiumButtonClicked() {
		DkPremiumWindow.gameObject.SetActive( true );
		DkPremiumWindow.SetData( m_combatSummary );
		DkPremiumWindow.OnDkPremiumPurchased += OnDkPremiumPurchaseClicked;
	}

	/// <summary>
	/// A completed purchase hides the button, replays the victory effect and animates the premium
	/// payout in the resource widget.
	/// </summary>
	private void OnDkPremiumPurchaseClicked() {
		DkPremiumButton.gameObject.SetActive(false);
		EffectController.Play(VictoryVFX, gameObject, EffectController.EffectPriority.DEFAULT);
		ResourceWidget.TweenPremiumPayout();
	}

	private void OnReturnButtonClicked() {
		OnCloseScoreboardPressed();		
	}

	/// <summary>
	/// Taps skip only while a reveal can still be running; Static, Closing and Skipping ignore
	/// them.
	/// </summary>
	private void OnSkipScreenClicked() {
		if( m_currentState != ScoreboardStates.Static && m_currentState != ScoreboardStates.Closing && m_currentState != ScoreboardStates.Skipping ) {
			SkipReveal();
		}
	}

	/// <summary>
	/// While the reveal is still running, a press only skips it. Once in Static, a press moves to
	/// Closing and pops navigation.
	/// </summary>
	private void OnCloseScoreboardPressed() {
		if( CheckForDebugReplay() ) {
			return;
		}
		if( m_currentState != ScoreboardStates.Static ) {
			SkipReveal();
		} else {
			if( m_currentState != ScoreboardStates.Closing ) {
				SetState( ScoreboardStates.Closing );
				BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
			}
		}
	}

	bool CheckForDebugReplay () {
		return false;
	}

	// This event is bound to the window close button used to close this window when a defeat occurs.
	public void OnClose () {
		// Counts as a recent win only outside daily raids, power raids and the main tutorial. The
		// HasKey check makes the block run at most once per stored preferences: the first such win
		// after the rate-app delay sets the flag and resets the suppress counter to 0.
		bool hasWonRecently = m_combatSummary != null && m_combatSummary.victory
			&& GameManager.CombatType != dkprotocol.CombatType.CombatType_DailyRaid
				&& GameManager.CombatType != dkprotocol.CombatType.CombatType_PowerRaid && !DkUtil.InMainTutorial;
		if( hasWonRecently && RateAppWindow.DelayHasPassed() && !PlayerPrefs.HasKey("has_won_raid_after_delay") ) {
			PlayerPrefs.SetInt("has_won_raid_after_delay", 1);
			PlayerPrefs.SetInt("rate_app_suppress_counter", 0);
		}
	}
}
