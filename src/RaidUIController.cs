/*
 * Drives the raid screen UI with a small state machine. SetState calls EndState on the old state
 * and BeginState on the new one, and those two show or hide windows and add or remove spellbook
 * and window delegates. Static click handlers forward to the singleton instance, and combat
 * manager events move the screen from Initial to RevealingScoreboard, CapturedImmortal or
 * Scoreboard. Quitting, failed results and dismissals switch the game to a build mode SyncState,
 * while the next raid, retry and resupply paths send a PvE or PvP match request and enter
 * PendingMatch. OnDestroy clears GameManager's raid globals unless a match is pending.
 */
using dkprotocol;
using System;
using UnityEngine;

public class RaidUIController : MonoSingleton<RaidUIController>
{
	public GameObject HUD;
	public GameObject EnemyGoldMeter;
	public GameObject EnemyStoneMeter;
	public GameObject GoldMeter;
	public GameObject StoneMeter;
	public GameObject CombatPointsMeter;
	public GameObject ManaMeter;
	public Vector2 TopManaOffset;
	public GameObject PossibleTrophies;
	public DeployWindow DeployWindow;
	public GameObject TimerWindow;
	public ImmortalCapturedWindow ImmortalCapturedWindow;
	public GameObject VictoryDefeatWindow;
	public WaveRewardWindow WaveReward;
	public GameObject ScreenGradient;
	public GameObject EnemyInfo;
	public GameObject DamageMeter;
	public GameObject StartTimerWindow;
	public GameObject SpellButtons;
	public Transform FFAnchorTransform;
	/// <summary>
	/// Seconds that RevealingScoreboard counts down before UpdateState calls ClientNet.Shutdown.
	/// </summary>
	public const float ScoreboardDelay = 15f;

	/// <summary>
	/// Starts at Null, so the first SetState(State.Initial) in Start passes the same-state check
	/// and runs BeginState, while EndState(Null) does nothing.
	/// </summary>
	private State m_state;
	private float m_timer;
	private bool m_spellActive;
	/// <summary>
	/// A wave reward that arrived while a spell was active; Spellbook_SpellFinished shows it and
	/// clears it.
	/// </summary>
	private PVEDefenseRaidData.Wave m_pendingWaveReward;
	/// <summary>
	/// Set by each FindRaid call; OnDestroy reads it together with m_retryChallenge to decide
	/// whether to drop CombatManager while a match is pending.
	/// </summary>
	private bool m_requestResupply;
	private bool m_purchaseDkPremium;
	private bool m_retryChallenge;
	private RaidTimerController m_raidTimerController;

	public bool PurchaseDkPremium
	{
		get
		{
			return m_purchaseDkPremium;
		}
		set
		{
			m_purchaseDkPremium = value;
		}
	}

	/// <summary>
	/// Both cached flags are overwritten from FindRaid's arguments each time a match is requested.
	/// </summary>
	public bool CachedRequestResupplyForRaidFailure { get; set; }

	public bool CachedPurchasePremiumForRaidFailure { get; set; }

	/// <summary>
	/// Entering Initial here turns on the HUD, deploy bar, timer and spellbook hooks. The timer
	/// controller is found among TimerWindow's children only if it was not already set.
	/// </summary>
	private void Start()
	{
		SetState(State.Initial);
		if (m_raidTimerController == null)
		{
			m_raidTimerController = TimerWindow.GetComponentInChildren<RaidTimerController>();
		}
		if (DkUtil.IsCurrentGameState<PvpReplayState>())
		{
			DeployWindow.ChangeFFParent(FFAnchorTransform);
		}
	}

	private void Update()
	{
		UpdateState(Time.deltaTime);
	}

	public static void QuitClicked()
	{
		MonoSingleton<RaidUIController>.Instance.HandleQuitClicked();
	}

	/// <summary>
	/// Affordability is checked for a PvP raid before anything else, so a player short of gold only
	/// sees the modal and is charged nothing. The matchmaking gold is deducted before the match
	/// request goes out. If a combat is still running, it is ended first and the screen waits in
	/// WaitingForResultBeforeNextRaid, where CombatManager_OnCombatResultFailed calls FindRaid.
	/// Without a combat, FindRaid runs at once.
	/// </summary>
	public static void NextRaidClicked()
	{
		if (!RaidSelectUtils.CanAffordRaid(SelectedRaid.RaidMode.PVP_RAID, 0uL, string.Empty))
		{
			DialogWindow.DialogButtonParams negativeButtonParams = new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_CANT_RAID_OK_BUTTON"], null, DialogWindow.YesButtonColor, string.Empty);
			DialogWindow.ShowModal(StringTables.Ui["DIALOG_CANT_RAID_TITLE"], StringTables.Ui["DIALOG_CANT_RAID_NOT_ENOUGH_GOLD_TEXT"], negativeButtonParams, false, null, false);
			return;
		}
		uint matchmakingGoldCost = GameManager.DungeonData.GetMatchmakingGoldCost();
		GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, matchmakingGoldCost, "matchmaking_cost");
		TelemetryManager.LogNextRaidClicked(matchmakingGoldCost, GameManager.PvpPlayer != null ? GameManager.PvpPlayer.IsBoostActive(dkprotocol.BoostType.BT_FORTIFICATION) : false);
		if (GameManager.CombatManager != null)
		{
			MonoSingleton<RaidUIController>.Instance.SetState(State.WaitingForResultBeforeNextRaid);
			GameManager.CombatManager.SendCombatEnd();
		}
		else
		{
			MonoSingleton<RaidUIController>.Instance.FindRaid(false);
		}
	}

	/// <summary>
	/// A missing combat manager, player or resupply data, or too few gems, sends the game back to
	/// build mode without charging. For example, a gem_cost of 50 with 30 gems takes that path.
	/// Telemetry records -1 for a null creature list and "NONE" when no immortal was captured.
	/// </summary>
	public static void ResupplyAndContinueClicked()
	{
		if (GameManager.CombatManager == null || GameManager.CurrentPlayer == null)
		{
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
			return;
		}
		ResupplyData resupplyData = GameManager.CombatManager.GetResupplyData();
		if (resupplyData == null)
		{
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
			return;
		}
		uint gem_cost = resupplyData.gem_cost;
		if (GameManager.CurrentPlayer.gems < gem_cost)
		{
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
			return;
		}
		TelemetryManager.LogResupply(resupplyData.gem_cost, resupplyData.gem_discount, resupplyData.mana, (resupplyData.army_creatures != null) ? resupplyData.army_creatures.Count : -1, (resupplyData.guild_creatures != null) ? resupplyData.guild_creatures.Count : -1, resupplyData.active_immortal, (resupplyData.captured_immortal != null) ? resupplyData.captured_immortal.immortal_type : "NONE");
		// Gems are charged, the resupply is applied and the raid summary is posted before the next
		// match is requested. PvP asks FindRaid for a resupplied match, and daily or PvE raids
		// sync to build mode with the resupply flag set. Any other combat type makes no state
		// change after charging.
		GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, gem_cost, "resupply_cost");
		GameManager.CurrentPlayer.DoResupply(resupplyData);
		GameManager.CurrentPlayer.PostRaidUpdate(GameManager.CombatManager.GetCombatSummary());
		if (GameManager.CombatType == dkprotocol.CombatType.CT_PVP)
		{
			MonoSingleton<RaidUIController>.Instance.FindRaid(false, true, MonoSingleton<RaidUIController>.Instance.PurchaseDkPremium);
			AudioController.PostEvent(AudioController.Ui.SpendGems, 0f);
		}
		else if (GameManager.DailyRaid != null || GameManager.CombatType == dkprotocol.CombatType.CT_PVE_ATTACK || GameManager.CombatType == dkprotocol.CombatType.CT_PVE_DEFENSE)
		{
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, true, MonoSingleton<RaidUIController>.Instance.PurchaseDkPremium);
		}
	}

	public static void UserPurchasedDkPremium()
	{
		MonoSingleton<RaidUIController>.Instance.PurchaseDkPremium = true;
	}

	public static void ShowDeployBar(bool show)
	{
		MonoSingleton<RaidUIController>.Instance.HandleShowDeployBar(show);
	}

	public static bool IsDeployBarShowing()
	{
		return MonoSingleton<RaidUIController>.Instance.GetDeployBarState();
	}

	public static void SelectCreatureInDeployBar(Creature creature)
	{
		MonoSingleton<RaidUIController>.Instance.HandleSelectCreatureInDeployBar(creature);
	}

	public static void OpenQuitWindow()
	{
		MonoSingleton<RaidUIController>.Instance.HandleShowQuitWindow(true);
	}

	public static void CloseQuitWindow()
	{
		MonoSingleton<RaidUIController>.Instance.HandleShowQuitWindow(false);
	}

	public static void ShowStartTimer()
	{
		MonoSingleton<RaidUIController>.Instance.HandleShowStartTimer();
	}

	public static void HideStartTimer()
	{
		MonoSingleton<RaidUIController>.Instance.HandleHideStartTimer();
	}

	public static void UpdateTimerLabel(long remainingMS)
	{
		MonoSingleton<RaidUIController>.Instance.HandleUpdateTimer(remainingMS);
	}

	public static void TriggerImmortalRecoveredMessage()
	{
		MonoSingleton<RaidUIController>.Instance.HandleImmortalRecoveredMessage();
	}

	/// <summary>
	/// Setting the flag makes OnDestroy drop CombatManager. This method only enters PendingMatch
	/// and sends no match request of its own.
	/// </summary>
	public static void RetryChallengeClicked()
	{
		if (MonoSingleton<RaidUIController>.Instance == null)
		{
			return;
		}
		MonoSingleton<RaidUIController>.Instance.m_retryChallenge = true;
		GameManager.CurrentPlayer.PostRaidUpdate(GameManager.CombatManager.GetCombatSummary());
		MonoSingleton<RaidUIController>.Instance.SetState(State.PendingMatch);
	}

	/// <summary>
	/// UI input is hard disabled until BeginState re-enables it on the next transition. In a
	/// started replay, turn ticking pauses and the game goes straight to build mode. Otherwise
	/// EndCombat runs, and the results come back through the handlers subscribed in SingletonAwake.
	/// </summary>
	private void HandleQuitClicked()
	{
		UICamera.State = UICamera.UIState.UI_HARD_DISABLED;
		GameManager.CombatManager.LogEndRaidEarly();
		TimeScaleManager.EndTimeScale(TimeScaleSource.FastForward, null);
		if (GameManager.CombatManager.Started && DkUtil.IsCurrentGameState<PvpReplayState>())
		{
			MonoSingleton<TurnController>.Instance.PauseTurnTick(TurnController.ResumeCatchUpType.NONE);
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
		}
		else
		{
			GameManager.CombatManager.EndCombat();
		}
	}

	private void HandleImmortalCapturedDismissed()
	{
		SetState(State.Scoreboard);
	}

	private void HandleScoreboardDismissed()
	{
		// The window's OnClose runs before the state change, and the premium purchase flag is
		// passed on to the build mode sync.
		VictoryDefeatWindow victoryDefeatWindow = VictoryDefeatWindow.GetComponentInChildren<VictoryDefeatWindow>();
		if (victoryDefeatWindow != null)
		{
			victoryDefeatWindow.OnClose();
		}
		GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, PurchaseDkPremium);
	}

	private void HandleRestartRaid()
	{
		RestartRaid();
	}

	/// <summary>
	/// The DeployWindow component is looked up among the children of the assigned DeployWindow, and
	/// the call does nothing if either is missing.
	/// </summary>
	private void HandleShowDeployBar(bool show)
	{
		if (DeployWindow != null)
		{
			DeployWindow deployWindow = DeployWindow.GetComponentInChildren<DeployWindow>();
			if (deployWindow != null)
			{
				deployWindow.Showing = show;
			}
		}
	}

	/// <summary>
	/// Only opening is handled; passing false does nothing.
	/// </summary>
	public void HandleShowQuitWindow(bool isShowing)
	{
		if (isShowing)
		{
			DialogWindow.ShowQuitRaidPrompt();
		}
	}

	/// <summary>
	/// Creates a CombatManager if none exists, so the end and results handlers always have
	/// something to attach to. The failure handler goes on a static ClientNet event and is removed
	/// again in OnDestroy.
	/// </summary>
	protected override void SingletonAwake()
	{
		if (GameManager.CombatManager == null)
		{
			GameManager.CombatManager = new CombatManager();
		}
		GameManager.CombatManager.OnCombatEnd += CombatManager_OnCombatEnd;
		GameManager.CombatManager.OnCombatResults += CombatManager_OnCombatResults;
		ClientNet.OnCombatResultFailedReceived += MonoSingleton<RaidUIController>.Instance.CombatManager_OnCombatResultFailed;
	}

	/// <summary>
	/// UI input is re-enabled whatever the state. Leaving while no match is pending resets every
	/// raid global, and CombatType returns to its default value.
	/// </summary>
	private void OnDestroy()
	{
		ClientNet.OnCombatResultFailedReceived -= MonoSingleton<RaidUIController>.Instance.CombatManager_OnCombatResultFailed;
		UICamera.State = UICamera.UIState.UI_ENABLED;
		if (m_state != State.PendingMatch)
		{
			GameManager.PvpPlayer = null;
			GameManager.CombatManager = null;
			GameManager.DefenseRaid = null;
			GameManager.ChallengeData = null;
			GameManager.AttackRaid = null;
			GameManager.CompletedPveRecord = null;
			GameManager.ReplaySummary = null;
			GameManager.CombatType = default(CombatType);
		}
		// A pending match keeps the raid globals for the next raid. CombatManager is still dropped
		// when that match was requested with resupply or as a challenge retry.
		if (m_state == State.PendingMatch && (m_requestResupply || m_retryChallenge))
		{
			GameManager.CombatManager = null;
		}
	}

	/// <summary>
	/// Unsubscribes so only the first combat end starts the ScoreboardDelay countdown.
	/// </summary>
	private void CombatManager_OnCombatEnd()
	{
		GameManager.CombatManager.OnCombatEnd -= CombatManager_OnCombatEnd;
		SetState(State.RevealingScoreboard);
	}

	/// <summary>
	/// The failed combat manager loses its delegates and is discarded. Then the action the player
	/// chose continues: a waiting next raid calls FindRaid, a waiting restart calls RestartRaid,
	/// and any other state returns to build mode.
	/// </summary>
	private void CombatManager_OnCombatResultFailed()
	{
		if (GameManager.CombatManager != null)
		{
			GameManager.CombatManager.ClearDelegates();
			GameManager.CombatManager = null;
		}
		if (m_state == State.WaitingForResultBeforeNextRaid)
		{
			FindRaid(false);
		}
		else if (m_state == State.WaitingForResultBeforeRestartRaid)
		{
			RestartRaid();
		}
		else
		{
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
		}
	}

	/// <summary>
	/// Unsubscribes so results are handled once. Results are shown only if combat started and the
	/// user took an action or this is a replay; otherwise, or if the summary is null, the game
	/// returns to build mode.
	/// </summary>
	private void CombatManager_OnCombatResults()
	{
		if (GameManager.CombatManager != null)
		{
			GameManager.CombatManager.OnCombatResults -= CombatManager_OnCombatResults;
			if (GameManager.CombatManager.Started && (GameManager.CombatManager.UserTookAction || DkUtil.IsCurrentGameState<PvpReplayState>()))
			{
				CombatSummary combatSummary = GameManager.CombatManager.GetCombatSummary();
				if (combatSummary == null)
				{
					GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
				}
				else if (combatSummary.CapturedTargetImmortal())
				{
					SetState(State.CapturedImmortal);
				}
				else
				{
					SetState(State.Scoreboard);
				}
			}
			else
			{
				GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
			}
		}
		else
		{
			GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
		}
	}

	/// <summary>
	/// RevealingScoreboard is the only state with per-frame work. Once the timer falls below zero,
	/// Shutdown is called on each frame for as long as the state stays the same.
	/// </summary>
	private void UpdateState(float deltaTime)
	{
		switch (m_state)
		{
		case State.RevealingScoreboard:
			m_timer -= deltaTime;
			if (m_timer < 0f)
			{
				ClientNet.Shutdown();
			}
			break;
		}
	}

	/// <summary>
	/// Ignoring a repeated state keeps BeginState from adding its delegates and back key callbacks
	/// twice.
	/// </summary>
	private void SetState(State newState)
	{
		if (m_state == newState)
		{
			return;
		}
		EndState(m_state);
		m_state = newState;
		BeginState(m_state);
	}

	private void BeginState(State state)
	{
		// Runs on every transition, so it also undoes the hard disable set by HandleQuitClicked.
		UICamera.State = UICamera.UIState.UI_ENABLED;
		switch (state)
		{
		case State.Initial:
			Activate(HUD, true, null);
			Activate(DeployWindow.gameObject, true, null);
			Activate(TimerWindow, true, null);
			Activate(ScreenGradient, true, null);
			// In defense raids, enemy info is hidden here, and the spell handlers only toggle it
			// when DefenseRaid is null.
			if (GameManager.DefenseRaid != null)
			{
				Activate(EnemyInfo, false, null);
			}
			Activate(EnemyGoldMeter, !GameManager.IsCombatTypeTest(), null);
			Activate(EnemyStoneMeter, !GameManager.IsCombatTypeTest(), null);
			Activate(CombatPointsMeter.gameObject, GameManager.CombatType != CombatType.CT_TRIAL);
			// PvE attack uses the dungeon's color set and defense uses the raid's, each falling
			// back to its default set when the lookup returns an empty array. PvP uses a fixed
			// set, and any other case passes an empty array.
			if (DKQuality.s_createWallLights)
			{
				Color[] ambientColors = new Color[0];
				if (GameManager.CombatType == CombatType.CT_PVE_ATTACK)
				{
					ambientColors = PVEAmbientColorManager.GetDungeonColorSet(GameManager.PvpPlayer.dungeon_name, 0);
					if (ambientColors.Length == 0)
					{
						ambientColors = PVEAmbientColorManager.GetDungeonColorSet("pve_attack_raid_default", 0);
					}
				}
				else if (GameManager.DefenseRaid != null)
				{
					ambientColors = PVEAmbientColorManager.GetDungeonColorSet(GameManager.DefenseRaid.raid_name, 0);
					if (ambientColors.Length == 0)
					{
						ambientColors = PVEAmbientColorManager.GetDungeonColorSet("pve_defense_raid_default", 0);
					}
				}
				else if (GameManager.CombatType == CombatType.CT_PVP)
				{
					ambientColors = PVEAmbientColorManager.GetDungeonColorSet("pvp_attack_raid", 0);
				}
				EffectController.SetDefaultAmbientLights(ambientColors, PVEAmbientColorManager.GetDungeonColorDuration());
			}
			// Spell hooks are added only outside replays. A replay hides the mana, gold, stone and
			// combat point meters instead.
			if (!DkUtil.IsCurrentGameState<PvpReplayState>())
			{
				GameManager.Spellbook.SpellCast += Spellbook_SpellCast;
				GameManager.Spellbook.SpellFinished += Spellbook_SpellFinished;
			}
			else
			{
				ManaMeter.transform.parent.gameObject.SetActive(false);
				GoldMeter.gameObject.SetActive(false);
				StoneMeter.gameObject.SetActive(false);
				CombatPointsMeter.gameObject.SetActive(false);
			}
			break;
		case State.RevealingScoreboard:
			m_timer = ScoreboardDelay;
			break;
		case State.CapturedImmortal:
			// Both the window hiding and the back key lead to HandleImmortalCapturedDismissed,
			// which moves on to the scoreboard.
			ImmortalCapturedWindow.OnHideDelegate += HandleImmortalCapturedDismissed;
			BackKeyController.PushNavigationCallback(HandleImmortalCapturedDismissed, BackKeyController.BackKeyCallbackKey.NONE);
			Activate(ImmortalCapturedWindow.transform.parent.gameObject, true, null);
			break;
		case State.Scoreboard:
			Activate(VictoryDefeatWindow, true, null);
			BackKeyController.PushNavigationCallback(HandleScoreboardDismissed, BackKeyController.BackKeyCallbackKey.NONE);
			break;
		}
	}

	private void EndState(State state)
	{
		switch (state)
		{
		case State.Initial:
			Activate(HUD, false, null);
			Activate(DeployWindow.gameObject, false, null);
			Activate(TimerWindow, false, null);
			Activate(ScreenGradient, false, null);
			DialogWindow.Close();
			// Removing a handler that was never added, as in a replay, leaves the event unchanged.
			GameManager.Spellbook.SpellCast -= Spellbook_SpellCast;
			GameManager.Spellbook.SpellFinished -= Spellbook_SpellFinished;
			break;
		case State.CapturedImmortal:
			ImmortalCapturedWindow.OnHideDelegate -= HandleImmortalCapturedDismissed;
			Activate(ImmortalCapturedWindow.transform.parent.gameObject, false, null);
			break;
		case State.Scoreboard:
			Activate(VictoryDefeatWindow, false, null);
			break;
		}
	}

	/// <summary>
	/// Hides most of the HUD while a spell is cast and moves the mana meter to TopManaOffset.
	/// SpellFinished puts the meter back at zero.
	/// </summary>
	private void Spellbook_SpellCast(Spell spell)
	{
		m_spellActive = true;
		Activate(DamageMeter, false, null);
		Activate(DeployWindow.gameObject, false, null);
		Activate(SpellButtons, false, null);
		Activate(PossibleTrophies, false, null);
		Activate(EnemyGoldMeter, false, null);
		Activate(EnemyStoneMeter, false, null);
		Activate(CombatPointsMeter, false, null);
		Activate(GoldMeter, false, null);
		Activate(StoneMeter, false, null);
		MoveManaMeter(TopManaOffset);
		if (WaveReward.gameObject.activeSelf)
		{
			Activate(WaveReward.gameObject, false, null);
		}
		if (GameManager.DefenseRaid == null)
		{
			Activate(EnemyInfo, false, null);
		}
	}

	private void Spellbook_SpellFinished(Spell spell)
	{
		m_spellActive = false;
		Activate(DamageMeter, true, null);
		Activate(DeployWindow.gameObject, true, null);
		Activate(SpellButtons, true, null);
		Activate(EnemyGoldMeter, true, null);
		Activate(EnemyStoneMeter, true, null);
		Activate(CombatPointsMeter, true, null);
		Activate(GoldMeter, true, null);
		Activate(StoneMeter, true, null);
		MoveManaMeter(Vector2.zero);
		if (m_pendingWaveReward != null)
		{
			WaveReward.ShowRaidReward(m_pendingWaveReward);
			m_pendingWaveReward = null;
		}
		if (GameManager.DefenseRaid == null)
		{
			Activate(EnemyInfo, true, null);
		}
	}

	/// <summary>
	/// While a spell is active, the reward is kept until the spell ends, and a newer wave replaces
	/// an older pending one. Otherwise it is shown at once and any pending reward is discarded.
	/// </summary>
	public void ShowRaidReward(PVEDefenseRaidData.Wave wave)
	{
		if (m_spellActive)
		{
			m_pendingWaveReward = wave;
		}
		else
		{
			m_pendingWaveReward = null;
			WaveReward.ShowRaidReward(wave);
		}
	}

	private static string GetStateName(State state)
	{
		return Enum.GetName(typeof(State), state);
	}

	private bool GetDeployBarState()
	{
		if (DeployWindow != null)
		{
			DeployWindow deployWindow = DeployWindow.GetComponent<DeployWindow>();
			if (deployWindow != null)
			{
				return deployWindow.Showing;
			}
		}
		return false;
	}

	public void HandleSelectCreatureInDeployBar(Creature creature)
	{
		if (DeployWindow != null)
		{
			DeployWindow deployWindow = DeployWindow.GetComponentInChildren<DeployWindow>();
			if (deployWindow != null)
			{
				deployWindow.SelectCreature(creature);
			}
		}
	}

	/// <summary>
	/// Null objects are ignored. When a tween is given, it is played from time 0 and active is not
	/// applied.
	/// </summary>
	private static void Activate(GameObject gameObject, bool active, UITweenGroup tween = null)
	{
		if (null != gameObject)
		{
			if (tween != null)
			{
				tween.Play(0f);
			}
			else
			{
				gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// The match kind is chosen in order: a defense raid with a raid name, then an attack raid with
	/// a dungeon name, then raidSelf gives a PvE request, and anything else gives a PvP request.
	/// For example, a DefenseRaid with an empty raid_name and raidSelf set to true sends
	/// PMT_RaidSelf with an empty raid name.
	/// </summary>
	private void FindRaid(bool raidSelf, bool requestResupply = false, bool purchasePremium = false)
	{
		m_requestResupply = requestResupply;
		CachedRequestResupplyForRaidFailure = requestResupply;
		CachedPurchasePremiumForRaidFailure = purchasePremium;
		PveMatchType matchType = default(PveMatchType);
		string raidName = string.Empty;
		bool isPveMatch = false;
		if (GameManager.DefenseRaid != null && GameManager.DefenseRaid.raid_name.Length > 0)
		{
			matchType = PveMatchType.PMT_Defense;
			raidName = GameManager.DefenseRaid.raid_name;
			isPveMatch = true;
		}
		else if (GameManager.AttackRaid != null && GameManager.AttackRaid.dungeon_name.Length > 0)
		{
			matchType = PveMatchType.PMT_Attack;
			raidName = GameManager.AttackRaid.dungeon_name;
			isPveMatch = true;
		}
		else if (raidSelf)
		{
			matchType = PveMatchType.PMT_RaidSelf;
			isPveMatch = true;
		}
		// The country code is empty when no AgeGateCountryData instance exists.
		if (isPveMatch)
		{
			RequestPveMatch message = new RequestPveMatch
			{
				pve_type = matchType,
				raid_name = raidName,
				platform = (uint)DKConsts.Platform,
				country_code = ((MonoSingleton<AgeGateCountryData>.Instance != null) ? MonoSingleton<AgeGateCountryData>.Instance.CountryCode : string.Empty),
				request_resupply = m_requestResupply,
				purchase_premium = purchasePremium
			};
			ClientNet.SendMessageToUEP(MessageType.MsgType_RequestPveMatch, message, ClientNet.Compression.None);
		}
		else
		{
			TelemetryManager.LogRetreatWhenAttacking();
			// A PvP request sends the player's elo rating and is never marked as a first raid.
			RequestPvpMatch pvpMessage = new RequestPvpMatch
			{
				platform = (uint)DKConsts.Platform,
				evil_rating = GameManager.CurrentPlayer.elo_rating,
				raid_self = raidSelf,
				request_resupply = m_requestResupply,
				purchase_premium = purchasePremium,
				first_raid = false
			};
			ClientNet.SendMessageToUEP(MessageType.MsgType_RequestPvpMatch, pvpMessage, ClientNet.Compression.None);
		}
		SetState(State.PendingMatch);
	}

	/// <summary>
	/// Needs GameManager.DefenseRaid to be set, because its raid_name is read directly. An empty
	/// name requests a self raid. Resupply and premium flags are not sent.
	/// </summary>
	private void RestartRaid()
	{
		RequestPveMatch message = new RequestPveMatch
		{
			pve_type = ((GameManager.DefenseRaid.raid_name.Length > 0) ? PveMatchType.PMT_Defense : PveMatchType.PMT_RaidSelf),
			raid_name = GameManager.DefenseRaid.raid_name,
			platform = (uint)DKConsts.Platform,
			country_code = ((MonoSingleton<AgeGateCountryData>.Instance != null) ? MonoSingleton<AgeGateCountryData>.Instance.CountryCode : string.Empty)
		};
		ClientNet.SendMessageToUEP(MessageType.MsgType_RequestPveMatch, message, ClientNet.Compression.None);
		SetState(State.PendingMatch);
	}

	/// <summary>
	/// Scales are reset to one, then bounds are measured relative to the HUD. When a left widget's
	/// right edge passes the next widget's left edge, the left widget shrinks by (combined -
	/// overlap) / combined. For example, enemy info from 0 to 120 and damage meter from 100 to 300
	/// give a combined width of 300 and an overlap of 20, so the scale is 280/300, about 0.93.
	/// </summary>
	private void RepositionMeterWindows()
	{
		EnemyInfo.transform.localScale = Vector3.one;
		TimerWindow.transform.localScale = Vector3.one;
		Bounds enemyInfoBounds = NGUIMath.CalculateRelativeWidgetBounds(HUD.transform, EnemyInfo.transform);
		Bounds damageMeterBounds = NGUIMath.CalculateRelativeWidgetBounds(HUD.transform, DamageMeter.transform);
		Bounds timerBounds = NGUIMath.CalculateRelativeWidgetBounds(HUD.transform, TimerWindow.transform);
		if (enemyInfoBounds.max.x > damageMeterBounds.min.x)
		{
			float combinedWidth = damageMeterBounds.max.x - enemyInfoBounds.min.x;
			float overlap = enemyInfoBounds.max.x - damageMeterBounds.min.x;
			float scale = (combinedWidth - overlap) / combinedWidth;
			EnemyInfo.transform.localScale = Vector3.one * scale;
		}
		// Uses the damage meter bounds measured before any scaling; the damage meter itself is
		// never rescaled.
		if (damageMeterBounds.max.x > timerBounds.min.x)
		{
			float combinedWidth = timerBounds.max.x - damageMeterBounds.min.x;
			float overlap = damageMeterBounds.max.x - timerBounds.min.x;
			float scale = (combinedWidth - overlap) / combinedWidth;
			TimerWindow.transform.localScale = Vector3.one * scale;
		}
	}

	private void HandleShowStartTimer()
	{
		StartTimerWindow.SetActive(true);
	}

	private void HandleHideStartTimer()
	{
		StartTimerWindow.SetActive(false);
	}

	private void HandleUpdateTimer(long remainingMS)
	{
		if (m_raidTimerController != null)
		{
			m_raidTimerController.UpdateTimerLabel(remainingMS);
		}
	}

	private void HandleImmortalRecoveredMessage()
	{
		// The rescue message is queued only in a live PvP raid, when the player's own active
		// immortal is captured and the opponent's captured immortal belongs to this account.
		if (DkUtil.IsCurrentGameState<PvpRaidState>() && GameManager.CurrentPlayer != null && GameManager.PvpPlayer != null)
		{
			ArmyData.OwnedImmortal activeOwnedImmortal = GameManager.CurrentPlayer.army.GetActiveOwnedImmortal();
			if (activeOwnedImmortal != null && activeOwnedImmortal.IsCaptured && GameManager.PvpPlayer.army.captured_immortal != null && GameManager.PvpPlayer.army.captured_immortal.player_id == ClientNet.PlayerAccountId)
			{
				CenterScreenMessage.QueueCenterMessage(StringTables.CenterScreenMessage.GetValue("IMMORTAL_RESCUED"), false);
			}
		}
	}

	private void MoveManaMeter(Vector2 position)
	{
		// Only x and y change; the meter's current depth is kept.
		Vector3 localPosition = new Vector3(position.x, position.y, ManaMeter.transform.localPosition.z);
		ManaMeter.transform.localPosition = localPosition;
	}

	private enum State
	{
		Null = 0,
		Initial = 1,
		RevealingScoreboard = 2,
		Scoreboard = 3,
		CapturedImmortal = 4,
		PendingMatch = 5,
		WaitingForResultBeforeNextRaid = 6,
		WaitingForResultBeforeRestartRaid = 7
	}
}
