/*
 * Turns gameplay, economy, guild, UI and app-lifecycle activity into telemetry. Many actions are
 * sent twice: once as a three-value record through LogEAEvent or LogDKEvent, which both end in
 * LogEvent and the NimbleBridge_Tracking component, and once as a named Flurry event carrying a
 * string dictionary. The MonoBehaviour instance survives scene loads and hooks
 * GameManager.PlayerDataSet. From there it subscribes static handlers to player, leaderboard,
 * guild-creation and combat-result events, and combat results fan out into PvE, PvP, daily-raid
 * and resource logs. All state is static, so once-per-run flags, the saved ELO change and the
 * tutorial and session timers are shared by every caller. Session, level, first-run and gem-timer
 * bookkeeping is kept in PlayerPrefs so it survives restarts, and LogAppStart logs only on its
 * first call in a process.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using dkprotocol;

/// <summary>
/// This class manages the logging or the SynergyTracking and Flurry telemetry libraries in 
/// the Dungeon Keeper client.
/// </summary>
public class TelemetryManager : MonoBehaviour
{
	/// <summary>
	/// Custom event IDs. LogDKEvent casts each value straight to SynergyTrackingEventType and sends
	/// that number as the event type, with the enum name as the debug name, so changing a value
	/// changes the ID that is recorded. The trailing notes describe which of the three values each
	/// caller is expected to fill.
	/// </summary>
	public enum DKTrackingEvent
	{
		EVT_ACHIEVEMENT = 2297,				// attr1 = key, attr2 = evil lvl, attr3 = dungeon heart
		EVT_USER_ID_ASSOCIATION = 2298,		// attr1 = social player ID, attr2 = Account ID, attr3 = null
		EVT_RAID_DUNGEON = 2299,				// attr1 = heart destroyed/percent done, attr2 = spells used/spell cost, attr3 = revenge/recapture/evil gain-loss
		EVT_SPELL_UNIT_B = 2300,
		EVT_STEAL_RESOURCES = 2301,			// attr1 = evil gain/loss, attr2 = stone stolen, attr3 = gold stolen
		EVT_DEFEND_DUNGEON_STOLEN = 2302,		// attr1 = evil gain/loss, attr2 = stone stolen, attr3 = gold stolen
		EVT_DEFEND_DUNGEON_STRENGTH = 2303,	// attr1 = evil gain/loss, attr2 = traps in building, attr3 = defenders
		EVT_RETREAT_WHEN_ATTACKING = 2304,		// attr1 = target level, attr2 = target stone, attr3 = target gold
		EVT_UPGRADE_ROOM = 2305,				// attr1 = building, attr2 = level attained, attr3 = dungeon_heart_level
		EVT_PVE_BATTLE = 2306,				// attr1 = raid name, attr2 = number complete, attr3 = victory/defeat
		EVT_IMP_SLAP_BUFF = 2307,				// attr1 = how buff time player still had, attr2 = time spent on gui screen;
		EVT_DUNGEON_DUG_OUT_SOFT = 2308,	// attr1 = num soft, attr2 = num medium, attr3 = dungeon heart level;
		EVT_DUNGEON_DUG_OUT_HARD = 2309,	// attr1 = num hard, attr2 = num superhard, attr3 = dungeon heart level;
		EVT_DUNGEON_FILL_RESULT = 2310,   // attr1 = rock type, attr2 = empty, attr3 = dungeon heart level;
		EVT_DUNGEON_DIG_RESULT = 2311,    // attr1 = rock type, attr2 = empty, attr3 = dungeon heart level;
		EVT_LEADER_BOARD_EVIL = 2312,		// attr1 = int value of users leaderboard rank, attr2 = dungeon heart level, attr3 = evil value
		EVT_LEADER_BOARD_ATTACK_PTS = 2313,// attr1 = int value of users leaderboard rank, attr2 = dungeon heart level, attr3 = lifetime attack points
		EVT_LEADER_BOARD_DEFENSE_PTS = 2314,
		EVT_GUILD_STATUS = 2532,		// attr1 = guild name, attr2 = guild size, attr3 = guild level
		EVT_GUILD_REQUEST = 2533,		// attr1 = guild name, attr2 = "invite_sent"/"invite_retracted", attr3 = invitee ID
		EVT_GUILD_INVITE = 2534,		// attr1 = guild name, attr2 = "invite_accepted"/"invite_rejected", attr3 = inviter ID
		EVT_GUILD_LEVEL = 2535,		// attr1 = guild name, attr2 = number of achievements earned, attr3 = guild size
		EVT_GUILD_PERKS = 2536,
		EVT_GUILD_CREATE = 2537,		// attr1 = guild ID, attr2 = guild name
		EVT_HELP_UI = 2538,			// attr1 = menu clicked, attr2 = null, attr3 = null
		EVT_CS_TICKET = 2539,			// attr1 = ticket type, attr2 = platform, attr3 = client version
		EVT_ACCEPT_PUSH_NOTE = 2540, // attr1 = launch command (local or remote notification), attr2 = the push note string

		EVT_PLAYED_DAILY_RAID = 2370, // attr1 = num Waves Completd, attr2 = num Spells Used, attr3 = num Attempts today

		EVT_WORKAROUND_MTX_TRANSACTION = 2435,	// attr1 = store price, attr2 = store name, attr3 = sell id
		EVT_SPELL_USAGE = 2471,	// attr1 = spell, attr2 = num casts, attr3 = percent damage done
		EVT_UNIT_USAGE = 2472,		// attr1 = unit, attr2 = num unit used, attr3 = percent damage done
		
		EVT_END_RAID_EARLY = 2490, // attr1 = heart destroyed/percent damage, attr2 = immortal deployed/health, attr3 = opponent immortal/captured
		
		EVT_GUILD_LOGIN = 2522, // attr1 = guild level, attr2 = guild perks, attr3 = guild name
		EVT_GUILD_MINION_DONATE = 2523, // attr1 = minion, attr2 = count, attr3 = guild name
		EVT_GUILD_MINION_WITHDRAWAL = 2524, // attr1 = minion, attr2 = count, attr3 = guild name
		EVT_GUILD_JOIN_LEAVE = 2525, // attr1 = action( join / leave ), attr2 = guild size, attr3 = guild name
		
		EVT_GUILD_TOURNAMENT_LOGIN = 2636, // attr1 = tournament points (you/bracket), attr2 = bracket type/id, attr3 = guild name
		EVT_GUILD_TOURNAMENT_REWARD = 2637, // attr1 = payout (gems/dread), attr2 = final place/tourn id/bracket id, attr3 = guild name
	};

	/// <summary>
	/// Selects how FlurryLogEvent forwards an event: a plain log, a log that starts a timed event,
	/// or the end of the timed event with the same name.
	/// </summary>
	public enum FlurryEventType : int
	{
		Basic, 
		StartTimer, 
		EndTimer
	};

	/// <summary>
	/// PlayerPrefs key holding, as text, the SyncClock time in milliseconds when the current level
	/// began. It is written on first run and after each promotion, and LogUserLevelPromotion reads
	/// it to get wall-clock seconds spent at the level.
	/// </summary>
	private const string m_timeStartAtLevelPrefString = "time_start_at_level";
	/// <summary>
	/// PlayerPrefs key for the accumulated seconds of in-app time at the current level.
	/// SaveGameSessionTime adds to it, and LogUserLevelPromotion reports it and then resets it to
	/// "0".
	/// </summary>
	private const string m_gameOnlyTimePrefString = "game_only_time_at_level_secs";

	/// <summary>
	/// Guard flags so that repeated register or unregister calls add or remove the handlers only
	/// once. Because they are static, they track the subscriptions for the whole process rather
	/// than per instance.
	/// </summary>
	static bool m_registeredForCurrentPlayerUpdates = false;
	static bool m_registeredForCombatManagerUpdates = false;
	/// <summary>
	/// Local date text of the last logged daily raid. When the date changes, LogPlayedDailyRaid
	/// resets m_dailyRaidAttemptCount to 1.
	/// </summary>
	private static string m_dailyRaidDateStr = string.Empty;
	
	/// <summary>
	/// ELO delta from the last combat summary. OnCombatResults sets it before any combat log runs,
	/// so GetEvilGainLoss reports the result of that fight; if a summary is missing, the previous
	/// value stays.
	/// </summary>
	static int	m_savedPlayerELOChange = 0;
	/// <summary>
	/// Makes OnGemsChanged report starting balances only on the first gem change of a run.
	/// </summary>
	static bool m_loggedBalancesOnAppStart = false;
	
	/// <summary>
	/// Sequence recorded by MarkTutorialStart, together with its SyncClock start time below.
	/// LogTutorialStep reports elapsed seconds only for the step that matches this sequence.
	/// </summary>
	static TutorialSequenceID m_currentTutorialSequence;
	static long m_currentTutorialStartTime = 0;
	
	/// <summary>
	/// SyncClock time in milliseconds when the current in-app stretch began. A value of 0 means no
	/// stretch has started, and SaveGameSessionTime then adds nothing to the level total.
	/// </summary>
	static long m_gameSessionStartTime = 0;
	/// <summary>
	/// Set by LogSinglePlayerStartGame. While it is still 0, LogSinglePlayerTimeSpent reports 0
	/// seconds.
	/// </summary>
	static long m_applicationStartTime = 0;

	//	most of the ongoing stats we are tracking
	static bool		m_loggedAppStart = false;
	/// <summary>
	/// One-shot flags, one per leaderboard score type and per guild or tournament login log, so
	/// each is sent at most once per run. Nothing in this class clears them again.
	/// </summary>
	static bool		m_loggedEvil = false;
	static bool		m_loggedCombatPoints = false;
	static bool		m_loggedHeartsDestroyed = false;
	static bool		m_loggedGuildEvil = false;
	static bool		m_loggedTournamentPoints = false;
	static bool		m_loggedGuildLogin = false;
	static bool		m_loggedTournamentLogin = false;
	/// <summary>
	/// Null until IsFirstRun first reads PlayerPrefs; after that, the cached answer is returned for
	/// the rest of the run.
	/// </summary>
	static bool?	m_isFirstRun = null;
	
	// Raid Attributes
	static uint		m_dailyRaidAttemptCount = 0;

	// Revenge Attributes
	static ulong	m_revengeCapturedImmortalPlayerId = 0;

	// Defend Dungeon Attributes
	static uint m_popSizeOnStartDefendDungeon = 0;

	//	if we've spent gems and want to know how long it takes to use them
	static bool?	m_waitingForGemSpend = null;

	static Dictionary<string, string> m_gemSaleDetails;

	/// <summary>
	/// Stores the player whose immortal is being recaptured. LogRaidDungeonResult compares it with
	/// ClientNet.MatchedPlayerId to set the recapture flag and then resets it to 0.
	/// </summary>
	public static void SetRevengeCapturedImmortalPlayerId( ulong playerId )
	{
		m_revengeCapturedImmortalPlayerId = playerId;
	}

	/// <summary>
	/// Reads the "Usage Sharing" pref with a default of 1, so Flurry stays enabled unless a value
	/// of 0 or less has been saved.
	/// </summary>
	protected virtual void Awake()
	{
		// set whether Flurry sharing is disabled by default
		Flurry.Instance.Enabled = ( PlayerPrefs.GetInt("Usage Sharing", 1) > 0 );
	}

	// Use this for initialization
	protected virtual void Start()
	{
		// Keeps this object alive across scene loads, so the PlayerDataSet subscription made next
		// stays active until OnDestroy removes it.
		DontDestroyOnLoad( gameObject );
		GameManager.PlayerDataSet += new System.Action( OnPlayerDataSet );
	}

	private void OnDestroy()
	{
		// Removing a freshly built delegate still detaches the handler added in Start, because
		// delegate removal matches on target and method rather than on the instance.
		GameManager.PlayerDataSet -= new System.Action( OnPlayerDataSet );
		// Each call does nothing unless its guard flag is set and the object it hooked (the
		// current player or the combat manager) still exists.
		RegisterForCurrentPlayerUpdates( false );
		RegisterForCombatManagerUpdates( false );
	}

	// unregister for any observers when the player gets reset
	private void OnPlayerDataSet()
	{
		// Unregistering first clears m_registeredForCurrentPlayerUpdates, so the register call
		// that follows is not skipped by its guard. It then subscribes to whatever player
		// GameManager.CurrentPlayer now returns.
		RegisterForCurrentPlayerUpdates( false );
		RegisterForCurrentPlayerUpdates( true );
	}

	//
	//	main hooks to log telemetry events
	//
	private void OnApplicationQuit()
	{
		// Sends a normal-end record with all three key types set to NONE, then a Flurry "app.end"
		// with status "normal". This method does not write the "shutdownOk" pref.
		LogEAEvent(SynergyTrackingEventType.EVT_APPEND_NORMALLY, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		Dictionary<string, string> appEndParams = new Dictionary<string, string>();
		appEndParams["status"] = "normal";
		Flurry.Instance.LogEvent("app.end", appEndParams);
	}

	private void OnApplicationPause(bool paused)
	{
		// Going to the background ends the progression session (time spent, score, quit) and folds
		// the session time into the level total. It then marks the shutdown as clean and saves, so
		// an app that is killed while paused is not reported as abnormal by the next LogAppStart.
		if (paused)
		{
			LogSinglePlayerQuitGame();
			SaveGameSessionTime();
			PlayerPrefs.SetString("shutdownOk", "true");
			PlayerPrefs.Save();
		}
		else
		{
			// Returning to the foreground opens a new progression session and restarts session
			// timing from now, so time spent in the background is not counted as in-app time.
			LogSinglePlayerStartGame();
			m_gameSessionStartTime = SyncClock.Current;
			// Log coming back from a URL Launch
			{
				// A non-empty "appEnterForegroundFromURL" pref is treated as a URL return. The
				// pref is deleted and saved before logging, so the same URL is reported only once.
				string prefAppReferal = PlayerPrefs.GetString("appEnterForegroundFromURL", string.Empty);
				if (!string.IsNullOrEmpty(prefAppReferal))
				{
					string appReferral = string.Empty;
					string appContent = string.Empty;
					
					// Pulls URL_REF and URL_CONTENT out of the query string; any value missing
					// from the URL stays empty.
					ParseRefferURL(prefAppReferal, ref appReferral, ref appContent);
					
					string iconBadgeNum = PlayerPrefs.GetString("appIconBadgeNumber", string.Empty);
					PlayerPrefs.DeleteKey("appEnterForegroundFromURL");
					PlayerPrefs.Save();

					LogEAEvent(SynergyTrackingEventType.EVT_APP_ENTER_FOREGROUND_FROM_URL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, appReferral, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, iconBadgeNum, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, appContent);
					var dict = new Dictionary<string, string>()
					{
						{ "referral_url", appReferral },
						{ "icon_badge_num", iconBadgeNum },
						{ "url_content", appContent }
					};
					FlurryLogEvent( FlurryEventType.Basic, "app.resume_from_pause.from_url", dict );
				}
			}
		}
	}
	
	//
	
	/// <summary> 
	/// Register or unregister  current player updates. 
	/// </summary>
	public static void RegisterForCurrentPlayerUpdates(bool register)
	{
		// With no current player, neither branch runs and the flag keeps its value, so a later
		// call can still subscribe once a player exists.
		if (GameManager.CurrentPlayer != null)
		{
			// Subscribes the achievement, power-rating and gem handlers on the player, plus the
			// static leaderboard and guild-creation events. The flag stops a second call from
			// adding the handlers again, which would log every event twice.
			if (register && !m_registeredForCurrentPlayerUpdates)
			{
				GameManager.CurrentPlayer.AchievementUnlocked += new PlayerData.AchievementUnlockedHandler( LogAchievementUnlocked );
				GameManager.CurrentPlayer.PowerRatingUpdated += new PlayerData.PowerRatingUpdatedHandler( OnPowerRatingChanged );
				GameManager.CurrentPlayer.GemsChanged += new System.Action<uint>( OnGemsChanged );
				ClientNet.OnLeaderboardResponseReceived += new ClientNet.OnLeaderboardResponseReceivedHandler( OnReceivedLeaderboardData );

				GuildController.GuildCreated += new System.Action<dkprotocol.CreateGuildResponse>( OnGuildCreated );
				
				m_registeredForCurrentPlayerUpdates = true;
			}
			else if (!register && m_registeredForCurrentPlayerUpdates)
			{
				// Removal targets the object GameManager.CurrentPlayer returns at the moment of
				// this call, and the static leaderboard and guild events are removed alongside it.
				GameManager.CurrentPlayer.AchievementUnlocked -= new PlayerData.AchievementUnlockedHandler( LogAchievementUnlocked );
				GameManager.CurrentPlayer.PowerRatingUpdated -= new PlayerData.PowerRatingUpdatedHandler( OnPowerRatingChanged );
				GameManager.CurrentPlayer.GemsChanged -= new System.Action<uint>( OnGemsChanged );
				ClientNet.OnLeaderboardResponseReceived -= new ClientNet.OnLeaderboardResponseReceivedHandler( OnReceivedLeaderboardData );

				GuildController.GuildCreated -= new System.Action<dkprotocol.CreateGuildResponse>( OnGuildCreated );
				
				m_registeredForCurrentPlayerUpdates = false;
			}
		}
	}

	/// <summary> 
	/// Register or unregister  CombatManager updates. 
	/// </summary>
	public static void RegisterForCombatManagerUpdates( bool register )
	{
		// Same guard pattern as the player registration: it acts only when a combat manager exists
		// and the flag differs from the request.
		if (GameManager.CombatManager != null)
		{
			if ( register && !m_registeredForCombatManagerUpdates )
			{
				GameManager.CombatManager.OnCombatResults += new System.Action( OnCombatResults );
				m_registeredForCombatManagerUpdates = true;
			}
			else if ( !register && m_registeredForCombatManagerUpdates )
			{
				GameManager.CombatManager.OnCombatResults -= new System.Action( OnCombatResults );
				m_registeredForCombatManagerUpdates = false;
			}
		}
	}

	// Activated when combat manager publishes the combat results
	static public void OnCombatResults()
	{
		// Replays are skipped, so watching a recorded fight does not log it as a new result.
		if ( GameManager.CombatManager!=null && GameManager.Replay==null )
		{
			CombatSummary summary = GameManager.CombatManager.GetCombatSummary();
		
			if (summary != null)
			{
				// Saved before the branch-specific logs, because LogDefendDungeonStrength,
				// LogStealResources and LogRaidDungeonResult all read it through GetEvilGainLoss.
				m_savedPlayerELOChange = summary.elo_delta;
				
				// A scheduled defense raid is checked first, so it is logged as a daily raid plus
				// a PvE battle even when CombatType would also match the PvE case below.
				if (GameManager.DefenseRaid != null  &&  GameManager.DefenseRaid.IsScheduleRaid)
				{
					LogPlayedDailyRaid((uint)GameManager.DefenseRaid.NumWavesCompleted);
					LogPvEBattle();
				}
				else if ( GameManager.CombatType == CombatType.CT_PVE_DEFENSE || GameManager.CombatType == CombatType.CT_PVE_ATTACK )
				{
					LogPvEBattle();
				}
				else if ( GameManager.CombatType == CombatType.CT_PVP )
				{
					// PvP writes three records in this order. LogRaidDungeonResult runs last and
					// resets the recapture player ID to 0 after using it.
					LogDefendDungeonStrength();
					LogStealResources();
					LogRaidDungeonResult();
				}

				// A bonus entry may carry several currencies, and every non-zero amount becomes
				// its own gained event with the entry's type text as the source. For example, one
				// entry with gold 500 and gems 2 produces one gold log and one gem log.
				foreach( CombatSummary.ResourceBonus resourceBonus in summary.resource_bonuses )
				{
					if (resourceBonus.gold != 0)
					{
						LogGoldGained( resourceBonus.gold, resourceBonus.type );
					}

					if (resourceBonus.stone != 0)
					{
						LogStoneGained( resourceBonus.stone, resourceBonus.type );
					}

					if (resourceBonus.gems != 0)
					{
						LogGemsGained( resourceBonus.gems, resourceBonus.type );
					}

					if (resourceBonus.points != 0)
					{
						LogBattlePointsGained( resourceBonus.points, resourceBonus.type );
					}
				}
			}
		}
	}

	/// <summary>
	/// Call from the GemsChanged event
	/// </summary>
	/// <param name="gems">Gems that triggered the event.</param>
	static public void OnGemsChanged( uint gems )
	{
		// The first GemsChanged call of a run reports the incoming gem count together with the
		// player's current gold, stone and dreadstones; later calls do nothing. With no current
		// player the flag stays false, and the next call tries again.
		if ( !m_loggedBalancesOnAppStart && GameManager.CurrentPlayer!=null )
		{
			LogBalancesOnAppStart( gems, GameManager.CurrentPlayer.gold, GameManager.CurrentPlayer.stone, GameManager.CurrentPlayer.dreadstones );
			m_loggedBalancesOnAppStart = true;
		}
	}

	/// <summary>
	/// Call from the Leaderboard response event
	/// </summary>
	public static void OnReceivedLeaderboardData( LeaderboardData data )
	{
		// Replaces own_score on the received data with a fresh score whose rank is the response
		// rank plus one. For example, a rank of 41 is logged as 42.
		data.own_score = new LeaderboardData.Score();
		data.own_score.rank = data.rank + 1;

		// Only global leaderboards are logged, and each score type only once per run through its
		// own flag. The five cases match the five request types sent by LogLeaderboardData.
		if ( data.leaderboard_type == LeaderboardType.LBT_GLOBAL )
		{
			switch( data.score_type )
			{
			case ScoreType.ST_EVIL:
			{
				if ( !m_loggedEvil )
				{
					LogLeaderboardEvil(data.own_score.rank);
					m_loggedEvil = true;
				}
				break;
			}
			case ScoreType.ST_ATTACK:
			{
				if ( !m_loggedCombatPoints )
				{
					LogLeaderboardAttackPoints(data.own_score.rank, GameManager.CurrentPlayer.combat_points_lifetime);
					m_loggedCombatPoints = true;
				}
				break;
			}
			case ScoreType.ST_HEARTS:
			{
				if ( !m_loggedHeartsDestroyed )
				{
					LogLeaderboardHeartsDestroyed(data.own_score.rank, GameManager.CurrentPlayer.dungeon_hearts_destroyed);
					m_loggedHeartsDestroyed = true;
				}
				break;
			}
			case ScoreType.ST_GUILD:
			{
				if ( !m_loggedGuildEvil )
				{
					// Guild and tournament values come from GameManager.GuildData rather than from
					// the response.
					LogLeaderboardGuildEvil(data.own_score.rank, GameManager.GuildData.elo);
					m_loggedGuildEvil = true;
				}
				break;
			}
			case ScoreType.ST_TOURNAMENT:
			{
				if ( !m_loggedTournamentPoints )
				{
					LogLeaderboardTournamentPoints(data.own_score.rank, GameManager.GuildData.tournamentStatus.tournamentPoints);
					m_loggedTournamentPoints = true;
				}
				break;
			}
			}
		}
	}

	/// <summary>
	/// Call from the Player Data.
	/// </summary>
	public static void OnPowerRatingChanged( uint powerRating )
	{
		// Level promotions are logged only while the NimbleController singleton exists; otherwise
		// the power-rating change is ignored.
		if ( MonoSingleton<NimbleController>.Instance!=null )
		{
			LogUserLevelPromotion( (int)powerRating );
		}
	}

	public static void OnGuildCreated( CreateGuildResponse msg )
	{
		if ( msg.status == CreateGuildResponse.ResponseStatus.OK )
		{
			// An unspecified new guild ID is sent as an empty string. The guild name is read from
			// GameManager.GuildData, and a join event follows the create event.
			string guildId = msg.new_guild_idSpecified ? msg.new_guild_id.ToString() : string.Empty;
			LogGuildCreated( guildId, GameManager.GuildData.guildName );
			LogGuildJoinLeave(true);
		}
	}

	/// <summary>
	/// Connectivity errors go out as a two-value enumeration record plus a Flurry
	/// "app.connection.error" event carrying the same reason and notes.
	/// </summary>
	public static void LogGameErrorConnectivity(string reason, string notes)
	{
		LogEAEvent(SynergyTrackingEventType.EVT_GAME_ERROR_CONNECTIVITY, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, reason, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, notes, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "reason", reason },
			{ "notes", notes }
		};
		Flurry.Instance.LogEvent( "app.connection.error", dict );
	}

	/// <summary>
	/// Gameplay errors use the same two-value shape as connectivity errors, under their own event
	/// type and the Flurry name "app.error".
	/// </summary>
	public static void LogGameErrorGameplay(string reason, string notes)
	{
		LogEAEvent(SynergyTrackingEventType.EVT_GAME_ERROR_GAMEPLAY, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, reason, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, notes, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "reason", reason },
			{ "notes", notes }
		};
		Flurry.Instance.LogEvent( "app.error", dict );
	}

	/// <summary>
	/// The sell ID is tagged with the MTX sell-ID key type, while store and referrer are tagged as
	/// enumerations.
	/// </summary>
	public static void LogMTXItemPurchased( string mtxItemSellID, string storeName, string referrer )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_MTXVIEW_ITEMPURCHASE, SynergyTrackingEventKey.EVT_KEYTYPE_MTX_SELLID, mtxItemSellID, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, storeName, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, referrer);

		var dict = new Dictionary<string, string>()
		{
			{ "itemID", mtxItemSellID },
			{ "store", storeName },
			{ "referrer", referrer }
		};
		Flurry.Instance.LogEvent( "mtx.purchase_item", dict );
	}

	//
	//	in-game value tracking
	
	// use these by default...
	private static string SanitizeSource( string rawSource )
	{
		// Collapses a raw currency source or item ID into a short category by case-insensitive
		// prefix, and the result is used as the suffix of per-source Flurry event names. Checks
		// run top to bottom and the first match wins, so order matters: "rearm_all_traps" hits
		// "rearm_all" before the later "rearm" test, and the DK_PREMIUM_OPT_IN prefix is tested
		// before the shorter DK_PREMIUM one. A null source throws at the first StartsWith.
		if ( rawSource.StartsWith( "stolen", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "pvp";
		}
		if ( rawSource.StartsWith( "achiev", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "achievement";
		}
		if ( rawSource.StartsWith( "dig_re", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "dig";
		}
		if ( rawSource.StartsWith( "SCOREBOARD_RESOURCE_BONUS_DAILY_RAID", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "daily_raid_bonus";
		}
		if ( rawSource.StartsWith( "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "premium";
		}
		if ( rawSource.StartsWith( "tournament", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "tournament";
		}
		if ( rawSource.StartsWith( "quest", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "quest";
		}
		if ( rawSource.StartsWith( "daily_raid", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "daily_raid";
		}
		if ( rawSource.StartsWith( "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "premium";
		}
		if ( rawSource.StartsWith( "purchase", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "purchase";
		}
		if ( rawSource.StartsWith( "harvest", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "harvest";
		}
		if ( rawSource.StartsWith( "refund", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "refund";
		}
		if ( rawSource.StartsWith( "SCOREBOARD_RESOURCE_BONUS_LEAGUE_OF_EVIL", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "league";
		}
		if ( rawSource.StartsWith( "SCOREBOARD_RESOURCE_BONUS_WIN_STREAK", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "streak";
		}
		if ( rawSource.StartsWith( "ftue", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "ftue";
		}
		if ( rawSource.StartsWith( "pve", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "pve";
		}
		if ( rawSource.StartsWith( "from_gems", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "from_gems";
		}
		if ( rawSource.StartsWith( "upgrade", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "upgrade";
		}
		if ( rawSource.StartsWith( "dig_re", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "dig";
		}
		if ( rawSource.StartsWith( "place", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "place";
		}
		if ( rawSource.StartsWith( "purhcase", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "purhcase";
		}
		if ( rawSource.StartsWith( "matchmaking", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "matchmaking";
		}
		if ( rawSource.StartsWith( "rearm_all", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "rearm_all";
		}
		if ( rawSource.StartsWith( "capture", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "capture";
		}
		if ( rawSource.StartsWith( "guild", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "guild";
		}
		if ( rawSource.StartsWith( "rearm", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "rearm";
		}
		if ( rawSource.StartsWith( "bolster", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "bolster";
		}
		if ( rawSource.StartsWith( "train", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "train  ";
		}
		if ( rawSource.StartsWith( "accelerate", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "accelerate";
		}
		if ( rawSource.StartsWith( "resupply", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "resupply";
		}
		if ( rawSource.StartsWith( "mana", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "mana";
		}
		if ( rawSource.StartsWith( "item", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "imp";
		}
		if ( rawSource.StartsWith( "combat_revive", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "combat_revive";
		}
		if ( rawSource.StartsWith( "to_gold", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "to_gold";
		}
		if ( rawSource.StartsWith( "to_stone", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "to_stone";
		}
		if ( rawSource.StartsWith( "revive", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "revive";
		}
		if ( rawSource.StartsWith( "dk_premium_opt_in", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "dk_premium_opt_in";
		}
		if ( rawSource.StartsWith( "purchase_imm", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "purchase_immortal";
		}
		if ( rawSource.StartsWith( "boost", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "boost";
		}
		if ( rawSource.StartsWith( "guild_create", StringComparison.InvariantCultureIgnoreCase ) )
		{
			return "guild_create";
		}
		// Unmatched sources pass through unchanged, so a source such as "foo_bar" yields event
		// names ending in ".foo_bar" and each new source creates a new event name.
		return rawSource;
	}

	// convert given values into telemetry events that fire at an appropriate time
	public static void LogGoldGained(uint goldGained, string goldSource)
	{
		// Gold gained is sent as a score with its source and the heart level. The Flurry event
		// goes out twice, once under the fixed name and once with the sanitized source appended;
		// for example, a source of "stolen_gold" also logs "player.gold_gained.pvp".
		LogEAEvent(SynergyTrackingEventType.EVT_IGE_FREE_CREDITS_EARNED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, goldGained.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, goldSource, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "gained", goldGained.ToString() },
			{ "source", goldSource },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.gold_gained", dict );
		Flurry.Instance.LogEvent( "player.gold_gained." + SanitizeSource( goldSource ), dict );
	}

	/// <summary>
	/// Same two-record pattern as gold, using the third-currency earned type and the stone Flurry
	/// names.
	/// </summary>
	public static void LogStoneGained( uint stoneGained, string stoneSource )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_3RD_CURRENCY_CREDITS_EARNED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, stoneGained.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, stoneSource, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "gained", stoneGained.ToString() },
			{ "source", stoneSource },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.stone_gained", dict );
		Flurry.Instance.LogEvent( "player.stone_gained." + SanitizeSource( stoneSource ), dict );
	}

	/// <summary>
	/// Gems follow the same pattern under the paid-credits earned type, and they also drive the
	/// purchase-to-spend timer below.
	/// </summary>
	public static void LogGemsGained( uint gemsGained, string gemSource )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_EARNED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, gemsGained.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, gemSource, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "gained", gemsGained.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "source", gemSource }
		};
		Flurry.Instance.LogEvent( "player.gems_gained", dict );
		Flurry.Instance.LogEvent( "player.gems_gained." + SanitizeSource( gemSource ), dict );
		// A gem gain whose sanitized source starts with "purchase" starts a timed Flurry event and
		// sets the WaitingForGemSpend flag stored in PlayerPrefs. The next LogGemsUsed then closes
		// that timer.
		if ( SanitizeSource( gemSource ).StartsWith( "purchase" ) )
		{
			FlurryLogEvent( FlurryEventType.StartTimer, "player.gem_use_after_purchase", dict );
			WaitingForGemSpend = true;
		}
	}

	/// <summary>
	/// Battle points put the sanitized source inside the dictionary instead of sending a second,
	/// per-source event name.
	/// </summary>
	public static void LogBattlePointsGained( uint pointsGained, string pointSource )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_4TH_CURRENCY_CREDITS_EARNED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, pointsGained.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, pointSource, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "gained", pointsGained.ToString() },
			{ "source", SanitizeSource( pointSource ) },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.bp_gained", dict );
	}

	/// <summary>
	/// Dreadstones use the fifth-currency earned type and, like gold, log both the plain event and
	/// a per-source event.
	/// </summary>
	public static void LogDreadstonesGained( uint dreadstonesGained, string dreadstoneSource )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_5TH_CURRENCY_CREDITS_EARNED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, dreadstonesGained.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, dreadstoneSource, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "gained", dreadstonesGained.ToString() },
			{ "source", dreadstoneSource },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.dread_gained", dict );
		Flurry.Instance.LogEvent( "player.dread_gained." + SanitizeSource( dreadstoneSource ), dict );
	}

	/// <summary>
	/// Spend events mirror the gain events, with the purchased item ID in place of the source; the
	/// item ID is sanitized only for the per-source event name.
	/// </summary>
	public static void LogGoldUsed( uint goldUsed, string itemIDPurchased )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_IGE_FREE_CREDITS_PURCHASE_REVENUE, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, goldUsed.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, itemIDPurchased, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "spent", goldUsed.ToString() },
			{ "item_purchased", itemIDPurchased },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.gold_spent", dict );
		Flurry.Instance.LogEvent( "player.gold_spent." + SanitizeSource( itemIDPurchased ), dict );
	}

	public static void LogStoneUsed( uint stoneUsed, string itemIDPurchased )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_3RD_CURRENCY_CREDITS_USED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, stoneUsed.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, itemIDPurchased, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "spent", stoneUsed.ToString() },
			{ "item_purchased", itemIDPurchased },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.stone_spent", dict );
		Flurry.Instance.LogEvent( "player.stone_spent." + SanitizeSource( itemIDPurchased ), dict );
	}

	/// <summary>
	/// Gem spends log the paid-credits revenue type and may also close the purchase timer.
	/// </summary>
	public static void LogGemsUsed( uint gemsUsed, string itemIDPurchased )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_IGE_PAID_CREDITS_PURCHASE_REVENUE, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, gemsUsed.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, itemIDPurchased, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "spent", gemsUsed.ToString() },
			{ "item_purchased", itemIDPurchased },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.gems_spent", dict );
		Flurry.Instance.LogEvent( "player.gems_spent." + SanitizeSource( itemIDPurchased ), dict );
		// Only the first gem spend after a purchase closes the timer: the flag is cleared before
		// EndTimer, and a per-item event records what those gems bought.
		if ( WaitingForGemSpend )
		{
			WaitingForGemSpend = false;
			FlurryLogEvent( FlurryEventType.EndTimer, "player.gem_use_after_purchase", dict );
			FlurryLogEvent( FlurryEventType.Basic, "player.gem_use_after_purchase." + SanitizeSource( itemIDPurchased ), dict );
		}
	}

	/// <summary>
	/// Battle-point spends are logged under one Flurry name, with no per-item suffix.
	/// </summary>
	public static void LogBattlePointsUsed( uint pointsUsed, string itemIDPurchased )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_4TH_CURRENCY_CREDITS_USED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, pointsUsed.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, itemIDPurchased, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "spent", pointsUsed.ToString() },
			{ "item_purchased", itemIDPurchased },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.bp_spent", dict );
	}

	/// <summary>
	/// Dreadstone spends also use a single Flurry name with no per-item suffix.
	/// </summary>
	public static void LogDreadstonesUsed( uint dreadstonesUsed, string itemIDPurchased )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_5TH_CURRENCY_CREDITS_USED, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, dreadstonesUsed.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, itemIDPurchased, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel() );

		var dict = new Dictionary<string, string>()
		{
			{ "spent", dreadstonesUsed.ToString() },
			{ "item_purchased", itemIDPurchased },
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
		};
		Flurry.Instance.LogEvent( "player.dread_spent", dict );
	}

	//	UI Stuff
	
	public static void LogStoreVisit( string iconPressed, string whichStore )
	{
		// Records which icon opened which store, with the third slot left empty as NONE.
		LogEAEvent(SynergyTrackingEventType.EVT_IGE_STORE_VISIT, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, iconPressed, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, whichStore, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "icon_pressed", iconPressed },
			{ "store", whichStore }
		};
		Flurry.Instance.LogEvent( "player.visited_store", dict );
	}
	
	//	Game session tracking..

	public static void LogAppStart()
	{
		// Runs once per process; later calls return at once, even if the launch prefs have changed
		// since.
		if ( m_loggedAppStart )
		{
			return;
		}
		m_loggedAppStart = true;
		
		// Starts the progression session and session timing before the launch is classified, so
		// LogSinglePlayerTimeSpent and SaveGameSessionTime have a start point.
		LogSinglePlayerStartGame();
		m_gameSessionStartTime = SyncClock.Current;
		
		string lastShutDownOk = PlayerPrefs.GetString("shutdownOk", string.Empty);
		// An empty flag means no earlier LogAppStart wrote it, so nothing is reported. Any value
		// other than "true" means no pause handler wrote "true" after the previous LogAppStart,
		// and that is logged as an abnormal end.
		if ( !string.IsNullOrEmpty( lastShutDownOk ) && lastShutDownOk != "true" )
		{
			LogEAEvent(SynergyTrackingEventType.EVT_APPEND_ABNORMALLY, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

			Dictionary<string, string> appEndParams = new Dictionary<string, string>();
			appEndParams["status"] = "error";
			Flurry.Instance.LogEvent("app.end", appEndParams);
		}
		// Marked "false" for this run. OnApplicationPause sets it back to "true", and the next
		// LogAppStart reads whichever value was saved last.
		PlayerPrefs.SetString("shutdownOk", "false");
		
		//	build a large dict of string key/values that we can use as parameters for our custom event

		string appLaunchReason = PlayerPrefs.GetString("appLaunchReason", string.Empty);
		string appLaunchCommand = string.Empty;
		string appLaunchOptions = string.Empty;
		// Splits the launch reason at its first colon: "url:x?URL_REF=mail" gives command "url"
		// and options "x?URL_REF=mail". A reason without a colon leaves both parts empty, which
		// ends in the normal branch unless first-run or upgrade applies.
		int colonIndex = appLaunchReason.IndexOf(':');
		if (colonIndex >= 0)
		{
			appLaunchCommand = appLaunchReason.Substring(0, colonIndex);
			appLaunchOptions = appLaunchReason.Substring(colonIndex + 1);
		}
		
		string iconBadgeNum = PlayerPrefs.GetString("appIconBadgeNumber", string.Empty);
		
		string versionPrefs = PlayerPrefs.GetString("versionSavedOnStart", string.Empty);

		// The branches are exclusive and checked in order: first run, then version change, then
		// notification, then URL, and otherwise a normal start. As a result, a notification launch
		// right after an update is logged as an upgrade.
		if (IsFirstRun())
		{
			LogEAEvent(SynergyTrackingEventType.EVT_APPSTART_AFTERINSTALL, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, iconBadgeNum, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

			Dictionary<string, string> appStartParams = new Dictionary<string, string>();
			appStartParams["status"] = "initial";
			if (appLaunchCommand != string.Empty)
			{
				appStartParams["launch_command"] = appLaunchCommand;
			}
			if (appLaunchOptions != string.Empty)
			{
				appStartParams["launch_options"] = appLaunchOptions;
			}
			appStartParams["icon_badge_count"] = iconBadgeNum;
			Flurry.Instance.LogEvent("app.start", appStartParams);
			
			// A first run also saves the current version and seeds the level timers: the level
			// starts now, and in-app time at the level is zero.
			PlayerPrefs.SetString("versionSavedOnStart", ClientNet.VersionString);

			PlayerPrefs.SetString(m_timeStartAtLevelPrefString, SyncClock.Current.ToString());
			PlayerPrefs.SetString(m_gameOnlyTimePrefString, "0");
		}
		else if (string.IsNullOrEmpty(versionPrefs) || !versionPrefs.Equals(ClientNet.VersionString))
		{
			// Reached when the stored version is missing or differs from ClientNet.VersionString.
			// The new version is then stored so the upgrade is reported only once.
			LogEAEvent(SynergyTrackingEventType.EVT_APPSTART_AFTERUPGRADE, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, ClientNet.VersionString, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, iconBadgeNum, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
			
			Dictionary<string, string> appStartParams = new Dictionary<string, string>();
			appStartParams["status"] = "upgrade";
			appStartParams["version"] = ClientNet.VersionString;
			if (appLaunchCommand != string.Empty)
			{
				appStartParams["launch_command"] = appLaunchCommand;
			}
			if (appLaunchOptions != string.Empty)
			{
				appStartParams["launch_options"] = appLaunchOptions;
			}
			appStartParams["icon_badge_count"] = iconBadgeNum;
			Flurry.Instance.LogEvent("app.start", appStartParams);
			
			PlayerPrefs.SetString("versionSavedOnStart", ClientNet.VersionString);
		}
		else if (appLaunchCommand == "remoteNotification" || appLaunchCommand == "localNotification")
		{
			// A notification launch sends the custom accept event, a progression record with the
			// options as its first value, and a Flurry start with status "from_notifcation".
			LogAcceptPushNote( appLaunchCommand, appLaunchOptions );
			LogEAEvent(SynergyTrackingEventType.EVT_APPSTART_FROMPUSH, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, appLaunchOptions, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, iconBadgeNum, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
			
			Dictionary<string, string> appStartParams = new Dictionary<string, string>();
			appStartParams["status"] = "from_notifcation";
			if (appLaunchCommand != string.Empty)
			{
				appStartParams["launch_command"] = appLaunchCommand;
			}
			if (appLaunchOptions != string.Empty)
			{
				appStartParams["launch_options"] = appLaunchOptions;
			}
			appStartParams["icon_badge_count"] = iconBadgeNum;
			Flurry.Instance.LogEvent("app.start", appStartParams);
		}
		else if (appLaunchCommand == "url")
		{
			string appReferral = string.Empty;
			string appContent = string.Empty;
	
			// A URL launch splits the launch options into referral and content, and both go into
			// the progression record and the Flurry parameters.
			ParseRefferURL(appLaunchOptions, ref appReferral, ref appContent);
	
			LogEAEvent(SynergyTrackingEventType.EVT_APPSTART_FROM_URL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, appReferral, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, iconBadgeNum, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, appContent);
			
			Dictionary<string, string> appStartParams = new Dictionary<string, string>();
			appStartParams["status"] = "from_url";
			if (appLaunchCommand != string.Empty)
			{
				appStartParams["launch_command"] = appLaunchCommand;
			}
			if (appLaunchOptions != string.Empty)
			{
				appStartParams["launch_options"] = appLaunchOptions;
			}
			appStartParams["icon_badge_count"] = iconBadgeNum;
			appStartParams["referral_url"] = appReferral;
			appStartParams["url_content"] = appContent;
			Flurry.Instance.LogEvent("app.start", appStartParams);
	
		}
		else
		{
			LogEAEvent(SynergyTrackingEventType.EVT_APPSTART_NORMALLY, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
			
			Dictionary<string, string> appStartParams = new Dictionary<string, string>();
			appStartParams["status"] = "normal";
			appStartParams["icon_badge_count"] = iconBadgeNum;
			Flurry.Instance.LogEvent("app.start", appStartParams);
		}
		// One save covers every pref written above, including the "firstRun" marker if IsFirstRun
		// set it during this call.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Requires non-null data with a guild name. The three guild logs then run once per run, and a
	/// call made before the player has a guild does not use up the flag.
	/// </summary>
	public static void LogGuildLoginEvents( GuildData data )
	{
		if ( data!=null && !m_loggedGuildLogin && !string.IsNullOrEmpty( data.guildName ) )
		{
			LogGuildLogin();
			LogGuildStatus();
			LogGuildAchievementCount();
			m_loggedGuildLogin = true;
		}
	}

	/// <summary>
	/// Gem, gold and stone balances fill the three values of the custom record; dreadstones appear
	/// only in the Flurry event.
	/// </summary>
	public static void LogBalancesOnAppStart( uint gemBalance, uint goldBalance, uint stoneBalance, uint dreadstoneBalance )
	{
		LogEAEvent(SynergyTrackingEventType.EVT_IGE_GAME_START_CASH_DETAIL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, gemBalance.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, goldBalance.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, stoneBalance.ToString());

		var dict = new Dictionary<string, string>()
		{
			{ "gem_balance", gemBalance.ToString() },
			{ "gold_balance", goldBalance.ToString() },
			{ "stone_balance", stoneBalance.ToString() },
			{ "dread_balance", dreadstoneBalance.ToString() }
		};
		Flurry.Instance.LogEvent( "player.starting_balances", dict );
	}

	/// <summary>
	/// Reads CurrentPlayer, JobManager and Layout without null checks, so it must run after the
	/// player and the dungeon are loaded.
	/// </summary>
	public static void LogLoginComplete()
	{
		//	player levels
		LogEAEvent(SynergyTrackingEventType.EVT_GP_APP_START_USER_LEVEL_EAL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetDungeonHeartLevel(), SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, GameManager.CurrentPlayer.power_rating.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		//	idle imps, imp count, full gold mines and quarries
		string numIdleWorkers = GameManager.JobManager.CountFreeWorkers.ToString();
		// The idle-imp and imp counts are taken once as text and reused in both the custom record
		// and the Flurry dictionary.
		string numImps = GameManager.CurrentPlayer.num_imps.ToString(); 
		string goldStone = string.Empty;
		int numGoldMines = 0;
		int numStoneMines = 0;
		// Counts living gold mines whose drip has reached its cap; null or dead entries are
		// skipped, and quarries are counted the same way below.
		foreach( Building building in GameManager.Layout.GetAllBuildingsOfType( "gold_mine" ) )
		{
			if ( building != null && !building.Dead && building.IsBuildingDripMaxedOut() )
			{
				numGoldMines++;
			}
		}
		foreach( Building building in GameManager.Layout.GetAllBuildingsOfType( "stone_quarry" ) )
		{
			if ( building != null && !building.Dead && building.IsBuildingDripMaxedOut() )
			{
				numStoneMines++;
			}
		}
		// Packs two counts into one value, quarries first, each written with at least two digits:
		// 3 full quarries and 12 full mines give "0312". A count above 99 widens its part.
		goldStone = numStoneMines.ToString("00") + numGoldMines.ToString("00");

		LogEAEvent(SynergyTrackingEventType.EVT_USER_ADDTL_CREDITS_WALLET_DETAIL_AT_APP_START, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, numIdleWorkers, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, numImps, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, goldStone );
		
		var dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "level", GameManager.CurrentPlayer.power_rating.ToString() },
			{ "num_imps", numImps},
			{ "num_idle_imps", numIdleWorkers},
			{ "gold_mines_full", numGoldMines.ToString("00")},
			{ "quarries_full", numStoneMines.ToString("00")}
		};
		Flurry.Instance.LogEvent( "player.session_start", dict );
	}
	
	//	Tutorials

	public static void MarkTutorialStart(TutorialSequenceID sequenceId)
	{
		// Only the welcome sequence starts the progression tutorial and the Flurry tutorial timer.
		// Every sequence replaces the current sequence and its start time.
		if ( sequenceId == TutorialSequenceID.TUTORIAL_WELCOME )
		{
			LogSinglePlayerStartTutorial();
		}
		m_currentTutorialSequence = sequenceId;
		m_currentTutorialStartTime = SyncClock.Current;
	}

	public static void LogTutorialStep(TutorialSequenceID tutorialStep, string tutorialName)
	{
		if ( tutorialStep == TutorialSequenceID.TUTORIAL_COMPLETE  )
		{
			LogSinglePlayerCompleteTutorial();
		}

		long numSeconds = 0;
		if (tutorialStep == m_currentTutorialSequence)
		{
			// Elapsed seconds are reported only when this step is the sequence last passed to
			// MarkTutorialStart. For example, a start at 10,000 ms and a step at 25,500 ms give
			// 15; any other step reports 0.
			numSeconds = (SyncClock.Current - m_currentTutorialStartTime) / 1000;
		}

		// Drops the first nine characters, so TUTORIAL_COMPLETE becomes "COMPLETE". An enum name
		// shorter than nine characters would make Substring throw.
		string tutorialStepString = tutorialStep.ToString().Substring(9);	// Remove "TUTORIAL_"
		LogEAEvent(SynergyTrackingEventType.EVT_USER_TUTORIAL_FUNNEL_EAL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, tutorialName, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, tutorialStepString, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, numSeconds.ToString());

		var dict = new Dictionary<string, string>()
		{
			{ "name", tutorialName },
			{ "step", tutorialStepString },
			{ "elapsed_secs", numSeconds.ToString() }
		};
		Flurry.Instance.LogEvent( "player.tutorial.step", dict );
	}

	//
	//	Prompts
	
	public static void LogRingTonePromptDecision(string decision)
	{
		// Reuses the tutorial funnel event type with a fixed label as the first value, so ringtone
		// decisions appear alongside tutorial steps. The wallpaper prompt below does the same.
		LogEAEvent(SynergyTrackingEventType.EVT_USER_TUTORIAL_FUNNEL_EAL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, "Ringtone Prompt", SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, decision, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "decision", decision }
		};
		Flurry.Instance.LogEvent( "misc.ring_tone_prompt", dict );
	}

	public static void LogWallpaperPromptDecision(string decision)
	{
		LogEAEvent(SynergyTrackingEventType.EVT_USER_TUTORIAL_FUNNEL_EAL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, "Wallpaper Prompt", SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, decision, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "decision", decision }
		};
		Flurry.Instance.LogEvent( "misc.wallpaper_prompt", dict );
	}

	public static void LogQuestCheckpoint(QuestController.TelemetryQuestState state, string questKeyRank, string extra)
	{
		LogEAEvent(SynergyTrackingEventType.EVT_GP_ACHIEVEMENTS_CHECKPOINTS_EAL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, state.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, questKeyRank, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, extra);
		
		// questKeyRank is split at ':' into quest and rank fields. A value without a colon makes
		// the [1] lookup throw, after the custom record has already been sent.
		string[] questStrings = questKeyRank.Split(':');
		var dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "state", state.ToString() },
			{ "quest", questStrings[0] },
			{ "rank", questStrings[1] }
		};
		Flurry.Instance.LogEvent( "player.quest", dict );
	}

	public static void LogUserLevelPromotion(int level)
	{
		// Game time spent it time spent from the level start to game start
		long gameTimeSpentAtLevel = 0;
		// Wall-clock seconds at this level since the stored level start, or 0 when the pref is
		// missing or unparsable. For example, a start of 1,000,000 ms and a current time of
		// 4,600,000 ms give 3600.
		long timeStartAtLevel_ms = GetPlayerPrefStringAsLong(m_timeStartAtLevelPrefString);
		if (timeStartAtLevel_ms != 0)
		{
			gameTimeSpentAtLevel = (SyncClock.Current - timeStartAtLevel_ms) / 1000;
		}
		// Flushes the running session into the saved in-app total first, so the value read next
		// includes time up to now.
		SaveGameSessionTime();
		long gameOnlyTimeAtLevel_s = GetPlayerPrefStringAsLong(m_gameOnlyTimePrefString);
		
		// The level is right-aligned to a width of three, so level 7 is sent as "  7" in the level
		// field, while the Flurry dictionary gets the plain number.
		LogEAEvent(SynergyTrackingEventType.EVT_GP_LEVEL_PROMOTION, SynergyTrackingEventKey.EVT_KEYTYPE_DURATION, gameTimeSpentAtLevel.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, string.Format("{0,3:0}", level), SynergyTrackingEventKey.EVT_KEYTYPE_DURATION, gameOnlyTimeAtLevel_s.ToString());

		var dict = new Dictionary<string, string>()
		{
			{ "level", level.ToString() },
			{ "elapsed_secs", gameTimeSpentAtLevel.ToString() },
			{ "game_time_elapsed_secs", gameOnlyTimeAtLevel_s.ToString() }
		};
		Flurry.Instance.LogEvent( "player.level_promo", dict );
		
		// Reset the game time, save results.
		string timeString = SyncClock.Current.ToString();
		// After logging, both level timers restart: the level start becomes now, the in-app total
		// returns to 0, and the session start moves to now so the time just reported is not
		// counted again.
		m_gameSessionStartTime = SyncClock.Current;
		PlayerPrefs.SetString(m_timeStartAtLevelPrefString, timeString);
		PlayerPrefs.SetString(m_gameOnlyTimePrefString, "0");
		PlayerPrefs.Save();
	}

	public static void SaveGameSessionTime()
	{
		// Adds the seconds since the session start to the saved total and moves the start to now.
		// For example, a saved total of 120 and a session begun 30,000 ms ago store 150. It is
		// called on pause and before each promotion, so every stretch is counted once.
		long gameOnlyTimeAtLevel_s = GetPlayerPrefStringAsLong(m_gameOnlyTimePrefString);
		if (m_gameSessionStartTime != 0)
		{
			gameOnlyTimeAtLevel_s += (SyncClock.Current - m_gameSessionStartTime) / 1000;
		}
		string gameOnlyTimeAtLevel = string.Format( "{0}", gameOnlyTimeAtLevel_s );
		PlayerPrefs.SetString(m_gameOnlyTimePrefString, gameOnlyTimeAtLevel);
		PlayerPrefs.Save();
		m_gameSessionStartTime = SyncClock.Current;
	}
	
	// called when a user successfully reaches an achievement for the first time, can also detect when they're off a quest, but only after quest finishing logic
	public static void LogAchievementUnlocked(string key, uint rank)
	{
		// Ranks are 1-based here: rank 0 is ignored, and rank N reads ranks[N-1].
		if (rank == 0)
			return;

		uint rankIndex = rank - 1;
		AchievementsData.Achievement achievement = GameManager.CoreData.Achievements.GetAchievement(key);
		// An achievement, or the rank reached, that is flagged to skip the achievement window is
		// not logged. The result of GetAchievement is used without a null check.
		if (!achievement.skip_achievement_window && !achievement.ranks[(int)rankIndex].skip_achievement_window)
		{
			LogDKEvent(DKTrackingEvent.EVT_ACHIEVEMENT, key, GetEvilScore(), GetDungeonHeartLevel());

			var dict = new Dictionary<string, string>()
			{
				{ "key", key },
				{ "evil_level", GetEvilScore() },
				{ "dungeon_heart_level", GetDungeonHeartLevel() }
			};
			Flurry.Instance.LogEvent( "player.achievement", dict );
		}
	}

	// links the social player ID with the account ID
	public static void LogUserIdAssociation(string socialPlayerID, string accountID)
	{
		// Both IDs are sent as enumeration values through the typed overload of LogDKEvent, with
		// the third slot left as NONE.
		LogDKEvent(DKTrackingEvent.EVT_USER_ID_ASSOCIATION, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, socialPlayerID, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, accountID, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "social_id", socialPlayerID },
			{ "id", accountID }
		};
		Flurry.Instance.LogEvent( "player.social_id_link", dict );
	}

	// called at the end of an attacking combat result
	public static void LogRaidDungeonResult()
	{
		// Formats "heart/percent", for example "1/85" for a destroyed heart at 85 percent total
		// damage.
		string percentDone = string.Format("{0}/{1}", GameManager.CombatManager.DestroyedHeart() ? "1" : "0", GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL));
		
		long totalSpellCost = 0;
		// Sums EffectiveManaCost once for each spell type in the used-spells map; types with no
		// current spell data add nothing.
		foreach( KeyValuePair<string, uint> entry in GameManager.CombatManager.GetSpellsUsed() )	// entry = spell type, count casts
		{
			SpellData currentSpell = GameManager.CurrentPlayer.GetCurrentSpellData(entry.Key);
			if (currentSpell != null)
				totalSpellCost += currentSpell.EffectiveManaCost;
		}
		// The first number is the count of spell types in the map. For example, three types
		// costing 10, 20 and 40 give "3/70".
		string spellsUsed = string.Format("{0}/{1}",GameManager.CombatManager.GetSpellsUsed().Count, totalSpellCost);
		
		// The third value becomes "revenge/recapture/evil", for example "1/0/-12" for a revenge
		// raid with no recapture and an ELO loss of 12.
		string revengeAndCapture = GameManager.CurrentPlayer.m_playerIsSeekingRevenge ? "1" : "0";	// first character is whether target was revenge
		revengeAndCapture += "/";
		revengeAndCapture += (m_revengeCapturedImmortalPlayerId == ClientNet.MatchedPlayerId) ? "1" : "0";
		
		LogDKEvent(DKTrackingEvent.EVT_RAID_DUNGEON, percentDone, spellsUsed, revengeAndCapture + "/" + GetEvilGainLoss());

		var dict = new Dictionary<string, string>()
		{
			{ "minions_deployed", GameManager.CombatManager.GetMinionsDeployed().ToString() },
			{ "heart_destroyed", GameManager.CombatManager.DestroyedHeart() ? "true" : "false" },
			{ "damage_inflicted", GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL).ToString() },
			{ "total_spell_cost", totalSpellCost.ToString() },
			{ "total_spells_cast", GameManager.CombatManager.GetSpellsUsed().Count.ToString() },
			{ "was_revenge", GameManager.CurrentPlayer.m_playerIsSeekingRevenge ? "true" : "false" },
			{ "recapturing_immortal", ( m_revengeCapturedImmortalPlayerId == ClientNet.MatchedPlayerId ) ? "true" : "false" },
			{ "evil_gain_loss", GetEvilGainLoss() },
			{ "fortified", GameManager.PvpPlayer != null ? GameManager.PvpPlayer.IsBoostActive(BoostType.BT_FORTIFICATION).ToString() : "false" },
			{ "first_strike", GameManager.CurrentPlayer.IsBoostActive(BoostType.BT_FIRST_STRIKE).ToString() }
		};
		// Clears the recapture ID after the dictionary has taken its flag, so the next raid starts
		// without it.
		SetRevengeCapturedImmortalPlayerId( 0 );
		Flurry.Instance.LogEvent( "combat.pvp.result", dict );
	}
	
	public static void LogStealResources()
	{
		// Takes the collected gold and stone from the combat. The custom record orders stone
		// before gold, while the Flurry dictionary keys them by name.
		int goldStolen = GameManager.CombatManager.GetCollectedResource(DungeonCubeResourceType.DCRT_GOLD);
		int stoneStolen = GameManager.CombatManager.GetCollectedResource(DungeonCubeResourceType.DCRT_STONE);
		LogDKEvent(DKTrackingEvent.EVT_STEAL_RESOURCES, GetEvilGainLoss(), stoneStolen.ToString(), goldStolen.ToString());

		var dict = new Dictionary<string, string>()
		{
			{ "evil_gain_loss", GetEvilGainLoss() },
			{ "gold_taken", goldStolen.ToString() },
			{ "stone_taken", stoneStolen.ToString() }
		};
		Flurry.Instance.LogEvent( "combat.pvp.resources", dict );
	}
	
	//	incoming attacks
	public static void LogDefendDungeonStolen(int evilChange, int stoneStolen, int goldStolen)
	{
		// Unlike the attack-side logs, these values come from the caller rather than from the
		// combat manager.
		LogDKEvent(DKTrackingEvent.EVT_DEFEND_DUNGEON_STOLEN, evilChange.ToString(), stoneStolen.ToString(), goldStolen.ToString());
		var dict = new Dictionary<string, string>()
		{
			{ "evil_gain_loss", evilChange.ToString() },
			{ "gold_taken", goldStolen.ToString() },
			{ "stone_taken", stoneStolen.ToString() }
		};
		Flurry.Instance.LogEvent( "combat.defend.result", dict );
	}

	// Save this BEFORE starting the combat, since we can't get a correct count once combat starts - baseline for comparison when the combat ends
	public static void SaveDefendDungeonStrength(uint popSizeOnStart)
	{
		// Keeps the defender count for LogDefendDungeonStrength, which runs when the combat ends.
		m_popSizeOnStartDefendDungeon = popSizeOnStart;
	}

	public static void LogDefendDungeonStrength()
	{
		// Counts every building in the current layout whose type text contains "trap"; the
		// defender count is the one saved before combat.
		int defenseTrapInBuilding = GameManager.Layout.Buildings.Count( x => x.Type.Contains("trap") );
		
		LogDKEvent(DKTrackingEvent.EVT_DEFEND_DUNGEON_STRENGTH, GetEvilGainLoss(), defenseTrapInBuilding.ToString(), m_popSizeOnStartDefendDungeon.ToString());

		var dict = new Dictionary<string, string>()
		{
			{ "evil_gain_loss", GetEvilGainLoss() },
			{ "trap_count", defenseTrapInBuilding.ToString() },
			{ "minions_defending", m_popSizeOnStartDefendDungeon.ToString() }
		};
		Flurry.Instance.LogEvent( "combat.defend.defenses", dict );
	}
	
	//
	//	info to help us balance game sustainability
	
	public static void LogRetreatWhenAttacking()
	{
		// Reads GameManager.PvpPlayer without a null check, so this is only usable while a PvP
		// target is loaded.
		LogDKEvent(DKTrackingEvent.EVT_RETREAT_WHEN_ATTACKING, GameManager.PvpPlayer.power_rating.ToString(), GameManager.PvpPlayer.MaxStone.ToString(), GameManager.PvpPlayer.MaxGold.ToString());
		var dict = new Dictionary<string, string>()
		{
			{ "level", GameManager.CurrentPlayer.power_rating.ToString() },
			{ "target_level", GameManager.PvpPlayer.power_rating.ToString() },
			{ "target_max_stone", GameManager.PvpPlayer.MaxStone.ToString() },
			{ "target_max_gold", GameManager.PvpPlayer.MaxGold.ToString() }
		};
		Flurry.Instance.LogEvent( "combat.pvp.find_retreat", dict );
	}

	/// <summary>
	/// The room level is sent as text, followed by the heart level, in both trackers.
	/// </summary>
	public static void LogUpgradeRoom( string roomId, int roomLevel )
	{
		LogDKEvent(DKTrackingEvent.EVT_UPGRADE_ROOM, roomId, roomLevel.ToString(), GetDungeonHeartLevel());

		var dict = new Dictionary<string, string>()
		{
			{ "id", roomId },
			{ "level", roomLevel.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "dungeon.building.upgrade", dict );
	}

	public static void LogPvEBattle()
	{
		// Returns without logging when core data or the player is missing.
		if ( GameManager.CoreData==null || GameManager.CurrentPlayer==null )
		{
			return;
		}
		bool completedTutorial = true;
		int numCompleted = 0;
		// completedTutorial ends true only if every raid in every campaign is completed, and it is
		// also true when there are no raids. numCompleted counts the completed raids.
		foreach ( List<PVERaid> campaign in GameManager.CoreData.pve_campaigns )
		{
			foreach ( PVERaid raid in campaign )
			{
				bool completed = GameManager.CurrentPlayer.HasCompletedPVERaid( raid.type, raid.raid_name );
				completedTutorial &= completed;
				numCompleted += completed ? 1 : 0;
			}
		}
		string loggedGameCompleted = PlayerPrefs.GetString( "loggedGameCompleted", string.Empty );
		// The "loggedGameCompleted" pref makes the game-complete progression event fire once per
		// install rather than after every later battle.
		if ( completedTutorial && string.IsNullOrEmpty( loggedGameCompleted ) )
		{
			LogSinglePlayerCompleteGame();
			PlayerPrefs.SetString( "loggedGameCompleted","true" );
			PlayerPrefs.Save();
		}
	
		// A victory in this battle adds one to the completed count; for example, 4 completed raids
		// and a win report 5.
		bool isImmortalSaved = GameManager.CombatManager.AchievedVictory();
		numCompleted += isImmortalSaved ? 1 : 0;

		string isImmortalSavedAsString = isImmortalSaved ? "1":"0";
		string raidName = string.Empty;
		// The raid name comes from the defense raid when one exists, otherwise from the opponent's
		// dungeon name.
		if ( GameManager.DefenseRaid != null )
		{
			raidName = GameManager.DefenseRaid.raid_name;
		}
		else
		{
			raidName = GameManager.PvpPlayer.dungeon_name;
		}
		LogDKEvent(DKTrackingEvent.EVT_PVE_BATTLE, raidName, numCompleted.ToString(), isImmortalSavedAsString);

		var dict = new Dictionary<string, string>()
		{
			{ "name", raidName },
			{ "result", isImmortalSaved ? "victory" : "defeat" },
			{ "num_completed", numCompleted.ToString() }
		};
		Flurry.Instance.LogEvent( "combat.pve.result", dict );
	}

	public static void LogImpSlapBuff(long remainingBuffTimeSecs, long timeSpentOnScreenSecs)
	{
		// Both durations are sent as enumeration-typed text through the typed overload, with the
		// third slot left as NONE.
		LogDKEvent(DKTrackingEvent.EVT_IMP_SLAP_BUFF, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, remainingBuffTimeSecs.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, timeSpentOnScreenSecs.ToString(), SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
		
		var dict = new Dictionary<string, string>()
		{
			{ "buff_secs_remaining", remainingBuffTimeSecs.ToString() },
			{ "time_in_window_secs", timeSpentOnScreenSecs.ToString() }
		};
		Flurry.Instance.LogEvent( "player.buff_imps", dict );
	}

	/// <summary>
	/// The two rock counts go in the first two values and the heart level in the third; the
	/// hard-rock log below uses the same layout.
	/// </summary>
	public static void LogDungeonDugOutSoft(uint softRocks, uint mediumRocks)
	{
		LogDKEvent(DKTrackingEvent.EVT_DUNGEON_DUG_OUT_SOFT, softRocks.ToString(), mediumRocks.ToString(), GetDungeonHeartLevel());
		var dict = new Dictionary<string, string>()
		{
			{ "soft_rock", softRocks.ToString() },
			{ "med_rock", mediumRocks.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "dungeon.soft_rock_removed", dict );
	}

	public static void LogDungeonDugOutHard(uint hardRocks, uint superHardRocks)
	{
		LogDKEvent(DKTrackingEvent.EVT_DUNGEON_DUG_OUT_HARD, hardRocks.ToString(), superHardRocks.ToString(), GetDungeonHeartLevel());
		var dict = new Dictionary<string, string>()
		{
			{ "hard_rock", hardRocks.ToString() },
			{ "super_hard_rock", superHardRocks.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "dungeon.hard_rock_removed", dict );
	}

	/// <summary>
	/// A fill logs the numeric rock type and leaves the second value empty.
	/// </summary>
	public static void LogDungeonFillResult(uint rockType)
	{
		LogDKEvent(DKTrackingEvent.EVT_DUNGEON_FILL_RESULT, rockType.ToString(), string.Empty, GetDungeonHeartLevel());
		var dict = new Dictionary<string, string>()
		{
			{ "rock_type", rockType.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "dungeon.fill_dirt", dict );
	}

	/// <summary>
	/// A dig logs the tile type's enum name rather than a number.
	/// </summary>
	public static void LogDungeonDigResult(DungeonTileType rockType)
	{
		LogDKEvent(DKTrackingEvent.EVT_DUNGEON_DIG_RESULT, rockType.ToString(), string.Empty, GetDungeonHeartLevel());
		var dict = new Dictionary<string, string>()
		{
			{ "rock_type", rockType.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "dungeon.dig_tile", dict );
	}
	
	/// <summary>
	/// Leaderboard logs pair the rank from OnReceivedLeaderboardData, already incremented by one,
	/// with the current value and heart level.
	/// </summary>
	public static void LogLeaderboardEvil(int leaderboardRank)
	{
		LogDKEvent(DKTrackingEvent.EVT_LEADER_BOARD_EVIL, leaderboardRank.ToString(), GetDungeonHeartLevel(), GetEvilScore());

		var dict = new Dictionary<string, string>()
		{
			{ "rank", leaderboardRank.ToString() },
			{ "value", GetEvilScore() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.leaderboard.evil", dict );
	}

	public static void LogLeaderboardAttackPoints(int leaderboardRank, long attackPoints)
	{
		LogDKEvent(DKTrackingEvent.EVT_LEADER_BOARD_ATTACK_PTS, leaderboardRank.ToString(), GetDungeonHeartLevel(), attackPoints.ToString());

		var dict = new Dictionary<string, string>()
		{
			{ "rank", leaderboardRank.ToString() },
			{ "value", attackPoints.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.leaderboard.attack", dict );
	}

	/// <summary>
	/// Ranks for hearts, guild evil and tournament points go to Flurry only, with no custom event.
	/// </summary>
	public static void LogLeaderboardHeartsDestroyed(int leaderboardRank, long heartsDestroyed)
	{
		var dict = new Dictionary<string, string>()
		{
			{ "rank", leaderboardRank.ToString() },
			{ "value", heartsDestroyed.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.leaderboard.hearts_destroyed", dict );
	}

	public static void LogLeaderboardGuildEvil(int leaderboardRank, long guildEvil )
	{
		var dict = new Dictionary<string, string>()
		{
			{ "rank", leaderboardRank.ToString() },
			{ "value", guildEvil.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.leaderboard.guild_evil", dict );
	}

	public static void LogLeaderboardTournamentPoints(int leaderboardRank, long tournamentPts)
	{
		var dict = new Dictionary<string, string>()
		{
			{ "rank", leaderboardRank.ToString() },
			{ "value", tournamentPts.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.leaderboard.tournament_pts", dict );
	}

	public static void LogPlayedDailyRaid(uint numWavesCompleted)
	{
		// Uses the device's local date formatted as month/day/year, so attempts are counted per
		// local day. Two raids on the same day report 1 and then 2. The count lives only in
		// memory, so a restart on the same day begins again at 1.
		string todaysDate = System.DateTime.Now.ToString("M/d/yyyy");
		if (m_dailyRaidDateStr == todaysDate)
			m_dailyRaidAttemptCount += 1;
		else
		{
			m_dailyRaidDateStr = todaysDate;
			m_dailyRaidAttemptCount = 1;
		}

		//	DK
		LogDKEvent( DKTrackingEvent.EVT_PLAYED_DAILY_RAID, numWavesCompleted.ToString(), GameManager.CombatManager.GetSpellsUsed().Count.ToString(), m_dailyRaidAttemptCount.ToString() );

		//	Flurry
		var dict = new Dictionary<string, string>()
		{
			{ "name", GameManager.DefenseRaid.raid_name },
			{ "waves_completed", numWavesCompleted.ToString() },
			{ "num_attempts", m_dailyRaidAttemptCount.ToString() },
			{ "spells_cast", GameManager.CombatManager.GetSpellsUsed().Count.ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "combat.daily_raid", dict );
	}

	public static void LogWorkaroundMTXTransaction( string storePrice, string appStoreName, string sellId )
	{
		// Casts a custom ID to the library event type and sends the raw text, with no Flurry
		// counterpart.
		LogEAEvent((SynergyTrackingEventType)TelemetryManager.DKTrackingEvent.EVT_WORKAROUND_MTX_TRANSACTION, SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, storePrice, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, appStoreName, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, sellId);
	}

	public static void LogLeaderboardData()
	{
		// Sends five global requests for this account, one per score type, reusing a single
		// message object. The responses are logged by OnReceivedLeaderboardData.
		LeaderboardRequest msg = new LeaderboardRequest();
		msg.id = ClientNet.PlayerAccountId;
		msg.leaderboard_type = LeaderboardType.LBT_GLOBAL;

		msg.score_type = ScoreType.ST_EVIL;
		ClientNet.SendMessageToUEP( MessageType.MsgType_LeaderboardRequest, msg, ClientNet.Compression.None );

		msg.score_type = ScoreType.ST_ATTACK;
		ClientNet.SendMessageToUEP( MessageType.MsgType_LeaderboardRequest, msg, ClientNet.Compression.None );

		msg.score_type = ScoreType.ST_HEARTS;
		ClientNet.SendMessageToUEP( MessageType.MsgType_LeaderboardRequest, msg, ClientNet.Compression.None );

		msg.score_type = ScoreType.ST_GUILD;
		ClientNet.SendMessageToUEP( MessageType.MsgType_LeaderboardRequest, msg, ClientNet.Compression.None );

		msg.score_type = ScoreType.ST_TOURNAMENT;
		ClientNet.SendMessageToUEP( MessageType.MsgType_LeaderboardRequest, msg, ClientNet.Compression.None );
	}
	
	/// <summary>
	/// Spell and unit usage take preformatted text from the caller and send it unchanged, adding
	/// only the heart level in Flurry.
	/// </summary>
	public static void LogSpellUsage( string spellStr, string numUsesStr, string percDamageDoneStr )
	{
		LogDKEvent(DKTrackingEvent.EVT_SPELL_USAGE, spellStr, numUsesStr, percDamageDoneStr);
		
		var dict = new Dictionary<string, string>()
		{
			{ "spell", spellStr },
			{ "times_cast", numUsesStr },
			{ "percent_damage", percDamageDoneStr },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "combat.spell_cast", dict );
	}

	public static void LogUnitUsage( string unitStr, string deployedStr, string percDamageDoneStr )
	{
		LogDKEvent(DKTrackingEvent.EVT_UNIT_USAGE, unitStr, deployedStr, percDamageDoneStr);
		
		var dict = new Dictionary<string, string>()
		{
			{ "minion", unitStr },
			{ "num_deployed", deployedStr },
			{ "percent_damage", percDamageDoneStr },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "combat.deploy_minion", dict );
	}
	
	public static void LogEndRaidEarly( string playerImmortalStr, string opponentImmortal, bool opponentImmortalWasCaptured )
	{
		// Uses the same "heart/percent" format as LogRaidDungeonResult.
		string percentDone = string.Format("{0}/{1}", GameManager.CombatManager.DestroyedHeart() ? "1" : "0", GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL));
		
		double playerHealthPercent = 0.0;
		if ( !string.IsNullOrEmpty( playerImmortalStr ) )
		{
			// The health percent is computed only for an immortal with a positive maximum. For
			// example, 450 of 600 hit points gives 75, and the text gets "/75.0" appended with one
			// decimal place.
			if (GameManager.CombatManager.PlayerImmortal != null && GameManager.CombatManager.PlayerImmortal.MaxHitPoints > 0)
				playerHealthPercent = ((double)GameManager.CombatManager.PlayerImmortal.HitPoints / (double)GameManager.CombatManager.PlayerImmortal.MaxHitPoints) * 100.0;
			playerImmortalStr += string.Format("/{0,0:N1}", playerHealthPercent);
		}
		
		string opponentImmortalString = opponentImmortal;
		if ( !string.IsNullOrEmpty( opponentImmortalString ) )
		{
			// The captured flag is appended with bool formatting, giving "/True" or "/False".
			opponentImmortalString += string.Format("/{0}", opponentImmortalWasCaptured);
		}
		LogDKEvent(DKTrackingEvent.EVT_END_RAID_EARLY, percentDone, playerImmortalStr, opponentImmortalString);
		
		var dict = new Dictionary<string, string>()
		{
			{ "minions_deployed", GameManager.CombatManager.GetMinionsDeployed().ToString() },
			{ "heart_destroyed", GameManager.CombatManager.DestroyedHeart() ? "true" : "false" },
			{ "damage_inflicted", GameManager.CombatManager.GetDamagePercent(CombatManager.CalculateDamagePercentMode.TOTAL).ToString() },
			{ "total_spells_cast", GameManager.CombatManager.GetSpellsUsed().Count.ToString() }
		};
		// The immortal fields are added only when an immortal text was passed in, and the captured
		// immortal only when it was captured.
		if (!string.IsNullOrEmpty(playerImmortalStr))
		{
			dict["immortal_deployed"] = GameManager.CombatManager.PlayerImmortal.Type;
			dict["immortal_health"] = playerHealthPercent.ToString();
		}
		if (opponentImmortalWasCaptured)
		{
			dict["immortal_captured"] = opponentImmortal;
		}
		Flurry.Instance.LogEvent( "combat.pvp.retreat", dict );
	}
	
	public static void LogGuildLogin()
	{
		string guildLvl, guildPerkString, guildName;
		// Level //
		uint guildLevel = GameManager.GuildData.GuildLevel;
		guildLvl        = guildLevel.ToString();
		// Perk //
		guildPerkString = string.Empty;
		// Each perk is packed as "id:level|", so two perks give something like "3:2|5:1|"; with no
		// perks the text is empty.
		foreach( PlayerData.ActivePerkData perk in GameManager.CurrentPlayer.active_perks )
		{
			guildPerkString += perk.id + ":" + perk.level + "|";
		}
		// Guild Name //
		guildName = GameManager.GuildData.guildName;

		LogDKEvent(DKTrackingEvent.EVT_GUILD_LOGIN, guildLvl, guildPerkString, guildName);
	}

	public static void LogGuildCreatureDonations( List<GuildCreatureCount> creatures )
	{
		// Sends one custom and one Flurry event per creature entry, so an empty list logs nothing.
		// Withdrawals below follow the same pattern.
		foreach( GuildCreatureCount singleCreature in creatures )
		{
			LogDKEvent(DKTrackingEvent.EVT_GUILD_MINION_DONATE, singleCreature.creature_type, singleCreature.creature_count.ToString(), GameManager.GuildData.guildName);
			var dict = new Dictionary<string, string>()
			{
				{ "dungeon_heart_level", GetDungeonHeartLevel() },
				{ "minion", singleCreature.creature_type },
				{ "count", singleCreature.creature_count.ToString() }
			};
			FlurryLogEvent( FlurryEventType.Basic, "player.guild.donate", dict );
		}
	}
	
	public static void LogGuildCreatureWithdrawals( List<GuildCreatureCount> creatures )
	{
		foreach( GuildCreatureCount singleCreature in creatures )
		{
			LogDKEvent(DKTrackingEvent.EVT_GUILD_MINION_WITHDRAWAL, singleCreature.creature_type, singleCreature.creature_count.ToString(), GameManager.GuildData.guildName);
			var dict = new Dictionary<string, string>()
			{
				{ "dungeon_heart_level", GetDungeonHeartLevel() },
				{ "minion", singleCreature.creature_type },
				{ "count", singleCreature.creature_count.ToString() }
			};
			FlurryLogEvent( FlurryEventType.Basic, "player.guild.withdraw", dict );
		}
	}

	public static void LogGuildJoinLeave( bool joined )
	{
		// The Flurry name depends on the direction. Size and name are read at call time, so they
		// reflect whatever GuildData holds at that moment.
		LogDKEvent(DKTrackingEvent.EVT_GUILD_JOIN_LEAVE, joined ? "Join" : "Leave", GameManager.GuildData.GetGuildSize().ToString(), GameManager.GuildData.guildName);
		var dict = new Dictionary<string, string>()
		{
			{ "name", GameManager.GuildData.guildName },
			{ "size", GameManager.GuildData.GetGuildSize().ToString() },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( joined ? "player.guild.joined" : "player.guild.left", dict );
	}

	public static void LogGuildStatus()
	{
		string guildName, guildSize, guildLevel;
		// Name //
		guildName  = GameManager.GuildData.guildName;
		// Size //
		guildSize  = GameManager.GuildData.GetGuildSize().ToString();
		// Level //
		guildLevel = GameManager.GuildData.GuildLevel.ToString();

		// Guild status goes only to the custom tracker.
		LogDKEvent(DKTrackingEvent.EVT_GUILD_STATUS, guildName, guildSize, guildLevel);
	}
	
	/// <summary>
	/// Called when you create a request sent to another player to join a guild
	/// </summary>
	/// <param name="inviteSent">If true, invite was sent</param>
	/// <param name="inviteRetracted">If true, invite was retracted</param>
	/// <param name="invitedPlayerId">The other player you invited</param>
	public static void LogGuildRequest(bool inviteSent, bool inviteRetracted, string invitedPlayerId)
	{
		string guildName, guildSend;
		// Name That guild //
		guildName = GameManager.GuildData.guildName;
		// Send or Delete //
		guildSend = "unknown";
		// If both flags are true, the later check wins and "invite_retracted" is sent; if neither
		// is true, "unknown" is sent.
		if(inviteSent){
			guildSend = "invite_sent";
		}
		if(inviteRetracted){
			guildSend = "invite_retracted";
		}
		
		LogDKEvent(DKTrackingEvent.EVT_GUILD_REQUEST, guildName, guildSend, invitedPlayerId);
		var dict = new Dictionary<string, string>()
		{
			{ "name", GameManager.GuildData.guildName },
			{ "size", GameManager.GuildData.GetGuildSize().ToString() },
			{ "action", guildSend }
		};
		Flurry.Instance.LogEvent( "player.guild.request", dict );
	}
	
	// I got a request to join a guild
	public static void LogGuildInvite(bool accepted, ulong inviterPlayerId)
	{
		string guildName, guildSend;
		// Name That guild //
		guildName = GameManager.GuildData.guildName;
		// Send or Delete //
		guildSend = "unknown";
		// The "unknown" default is always replaced, because the flag chooses one of the two
		// actions.
		if(accepted){
			guildSend = "invite_accepted";
		}else{
			guildSend = "invite_rejected";
		}
		
		LogDKEvent(DKTrackingEvent.EVT_GUILD_INVITE, guildName, guildSend, inviterPlayerId.ToString());
		var dict = new Dictionary<string, string>()
		{
			{ "name", GameManager.GuildData.guildName },
			{ "size", GameManager.GuildData.GetGuildSize().ToString() },
			{ "action", guildSend },
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		Flurry.Instance.LogEvent( "player.guild.invite", dict );
	}
	
	// This is called when entering the guild and the count of guild players changes
	public static void LogGuildAchievementCount()
	{
		string guildName, guildNumAchievement, guildSize;
		// Guild Name //
		guildName = GameManager.GuildData.guildName;
		// Number of achievements earned //
		guildNumAchievement = GameManager.GuildData.AchievmentsEarned.ToString();
		// Guild Size //
		guildSize = GameManager.GuildData.GetGuildSize().ToString();

		// The achievement count is sent under the EVT_GUILD_LEVEL ID, with the guild size as the
		// third value.
		LogDKEvent(DKTrackingEvent.EVT_GUILD_LEVEL, guildName, guildNumAchievement, guildSize);
	}
	
	// This fires when you create the guild
	public static void LogGuildCreated(string guildId, string guildName)
	{
		// Flurry receives only the event name, with a null parameter map.
		LogDKEvent(DKTrackingEvent.EVT_GUILD_CREATE, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, guildId, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, guildName, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
		FlurryLogEvent( FlurryEventType.Basic, "player.guild.create", null );
	}

	/// <summary>
	/// This fires when we login with an active tournament
	/// Points are tracked 2 ways, guild total and individual contributions.
	/// </summary>
	/// <param name="status">Status.</param>
	public static void LogGuildTournamentLogin( GuildTournamentData.Status status )
	{
		// Logs once per run, and only for a guild member whose status is outside the two cooldown
		// states.
		if (m_loggedTournamentLogin       ||
			status == null                ||
			!GameManager.GuildData.IsInGuild()     ||
			status.state == TournamentState.TST_COOLDOWN ||
			status.state == TournamentState.TST_POST_COOLDOWN )
			return;
		//
		string yourPointTotal, tourneyID, guildName;		
		// You Points //
		yourPointTotal = string.Format("{0}/{1}", GameManager.GuildData.thisPlayer.tournamentPoints, status.tournamentPoints);
		// Get Bracket ID and Tournament //
		if (TournamentUtil.GetBracketType(status.bracketId) == GuildTournamentData.BracketType.ELITE)
			tourneyID = string.Format("{0}/{1}", "E", status.tournamentId);
		else
			tourneyID = string.Format("{0}/{1}", "N", status.tournamentId);
		// Guild Name //
		guildName = GameManager.GuildData.guildName;

		// The values look like "120/4500" (player and guild points), "E/77" or "N/77" for an elite
		// or other bracket, and then the guild name.
		LogDKEvent(DKTrackingEvent.EVT_GUILD_TOURNAMENT_LOGIN, yourPointTotal, tourneyID, guildName);
		m_loggedTournamentLogin = true;
	}

	/// <summary>
	/// This fires when we click on a large tournament reward
	/// </summary>
	/// <param name="results">The tournament results for the bracket</param>
	public static void LogGuildTournamentResults( TournamentResults results )
	{
		// Wait for results
		TournamentEntry myResults = null;
		// Check all results and get payout
		foreach( TournamentEntry allGuilds in results.bracket ) 
		{
			// Finds this guild's entry by name and uses the first match. With no match, nothing is
			// logged, so a later call can try again.
			if( allGuilds.guild_name == GameManager.GuildData.guildName ) 
			{
				myResults = allGuilds;
				break;
			}
		}
		// Not ready yet
		if (myResults == null)
			return;
		// Payout //
		string Payout = string.Format("{0}/{1}", myResults.gem_payout_amount.ToString(), myResults.dreadstone_payout_amount.ToString());
		// Tournement and Bracket Details //
		string tournamentDetails = string.Format("{0}/{1}/{2}", myResults.final_standing, results.tournament_id, results.bracket_id);
		// Guid Name //
		string guildName = GameManager.GuildData.guildName;

		// The payout is "gems/dreadstones" and the details are "standing/tournament/bracket".
		LogDKEvent(DKTrackingEvent.EVT_GUILD_TOURNAMENT_REWARD, Payout, tournamentDetails, guildName);
	}

	public static void LogHelpUIClicked( string menuClicked )
	{
		LogDKEvent(DKTrackingEvent.EVT_HELP_UI, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, menuClicked, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);

		var dict = new Dictionary<string, string>()
		{
			{ "menu_clicked", menuClicked },
		};
		Flurry.Instance.LogEvent( "ui.help", dict );
	}

	// called when customer service ticket is submitted
	public static void LogCSTicketSubmitted( string ticketType, string platform, string clientVersion )
	{
		// Ticket type, platform and client version are passed through unchanged to both trackers.
		LogDKEvent(DKTrackingEvent.EVT_CS_TICKET, ticketType, platform, clientVersion);

		var dict = new Dictionary<string, string>()
		{
			{ "type", ticketType },
			{ "platform", platform },
			{ "clientVersion", clientVersion },
		};
		Flurry.Instance.LogEvent( "ui.cs_ticket", dict );
	}

	/// <summary>
	/// Called by LogAppStart for notification launches; the third value is empty.
	/// </summary>
	public static void LogAcceptPushNote( string localOrRemote, string pushNoteString )
	{
		LogDKEvent(DKTrackingEvent.EVT_ACCEPT_PUSH_NOTE, localOrRemote, pushNoteString, string.Empty);
	}

	/// <summary>
	/// The optional arguments default to empty strings, so every window event carries the same four
	/// keys.
	/// </summary>
	public static void LogWindowDisplayed( string window, string subType = "", string param1 = "" )
	{
		Dictionary<string, string> dict = new Dictionary< string, string >()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "window", window },
			{ "sub_window", subType },
			{ "extra", param1 }
		};
		FlurryLogEvent( FlurryEventType.Basic, "ui.window.opened", dict );
	}

	/// <summary>
	/// This and the Flurry-only logs after it go straight through FlurryLogEvent's Basic case. Each
	/// one is tagged with the heart level text, which is "NULL" when no heart is available.
	/// </summary>
	public static void LogBuildingPurchased( string building, uint goldCost, uint stoneCost, uint dreadstoneCost )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "building", building },
			{ "gold_cost", goldCost.ToString() },
			{ "stone_cost", stoneCost.ToString() },
			{ "dreadstone_cost", dreadstoneCost.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.building.purchased", dict );
	}

	public static void LogResourceHarvest( string resource, string harvestAmount )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "resource", resource },
			{ "amount", harvestAmount }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.resource.harvested", dict );
	}

	public static void LogResourcePurchased( string resource, string amount, string price )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "resource", resource },
			{ "amount", amount },
			{ "price", price }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.resource.purchased", dict );
	}

	public static void LogDungeonNameChanged( string success )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "success", success }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.name_changed", dict );
	}

	public static void LogShowUnitInfo( string unit, string tier )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "building", unit },
			{ "tier", tier }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.building.show_info", dict );
	}

	public static void LogShowUnitInfoWindow( string unit, string tier )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "building", unit },
			{ "tier", tier }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.building.show_info_window", dict );
	}

	public static void LogBuildingBolstered( string building, int oldTotal, int newTotal )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "building", building },
			{ "previous_imps", oldTotal.ToString() },
			{ "new_imps", newTotal.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.building.bolstered", dict );
	}

	/// <summary>
	/// Costs are converted with uint.ToString. The currency argument is already text, so its
	/// ToString returns the same value.
	/// </summary>
	public static void LogTrainCreatureStart( string creature, uint tier, uint cost, string currency )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "minion", creature },
			{ "tier", tier.ToString() },
			{ "cost", cost.ToString() },
			{ "currency", currency.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.train.start", dict );
	}

	/// <summary>
	/// A cancel logs the same fields as a training start, but stores the creature under the key
	/// "creature".
	/// </summary>
	public static void LogTrainCreatureCancel( string creature, uint tier, uint cost, string currency )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "creature", creature },
			{ "tier", tier.ToString() },
			{ "cost", cost.ToString() },
			{ "currency", currency.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.train.cancel", dict );
	}

	public static void LogTrainCreatureComplete( string creature, uint currentTier )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "minion", creature },
			{ "tier", currentTier.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.train.complete", dict );
	}

	/// <summary>
	/// The rush cost is logged in gems, with the tier as text.
	/// </summary>
	public static void LogRushTraining( string creature, uint tier, uint gemCost )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "minion", creature },
			{ "tier", tier.ToString() },
			{ "gem_cost", gemCost.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.train.rush", dict );
	}
	
	/// <summary>
	/// Boost ID and gem cost arrive as text and are logged as given.
	/// </summary>
	public static void LogBoostPurchased( string boostID, string gemCost )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "boost_id", boostID },
			{ "gem_cost", gemCost }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.boost_purchased", dict );
	}

	public static void LogPurchaseMade( string what, uint gemCost, uint goldCost, uint stoneCost, uint dreadCost )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "what", what },
			{ "gem_cost", gemCost.ToString() },
			{ "gold_cost", goldCost.ToString() },
			{ "stone_cost", stoneCost.ToString() },
			{ "dreadstone_cost", dreadCost.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.store.purchase", dict );
	}

	/// <summary>
	/// Logs the gem bundle, the sell ID and the price text, with no custom record.
	/// </summary>
	public static void LogGemsPurchased( string gemId, string sellId, string price )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "gem_id", gemId },
			{ "sell_id", sellId },
			{ "price", price }
		};
		FlurryLogEvent( FlurryEventType.Basic, "mtx.gems_purchased", dict );
	}

	public static void LogQuestCompleted( string quest, uint rank )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "quest", quest },
			{ "rank", rank.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.quest.complete", dict );
	}

	public static void LogQuestAbandoned( string quest, uint rank, uint progress )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "quest", quest },
			{ "rank", rank.ToString() },
			{ "progress", progress.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.quest.abandon", dict );
	}

	public static void LogSummonMinion( string minion, uint cost, string currency )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "minion", minion },
			{ "cost", cost.ToString() },
			{ "currency", currency.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.summon.start", dict );
	}

	/// <summary>
	/// howLongAgo is logged as given, so its unit is whatever the caller uses.
	/// </summary>
	public static void LogCancelSummonMinion( string minion, long howLongAgo )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "minion", minion },
			{ "time", howLongAgo.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.summon.cancel", dict );
	}
	
	public static void LogRushSummon( uint gemCost )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "gem_cost", gemCost.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.summon.rush.start", dict );
	}
	
	public static void LogCancelRushSummon()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.creature.sommon.rush.cancel", dict );
	}

	public static void LogSetActiveImmortal( string immortal )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "immortal", immortal }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.immortal.set_active", dict );
	}

	/// <summary>
	/// Booleans are written with bool.ToString, so in_combat reads "True" or "False".
	/// </summary>
	public static void LogReviveImmortal( string immortal, uint cost, bool inCombat )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "immortal", immortal },
			{ "cost", cost.ToString() },
			{ "in_combat", inCombat.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.immortal.revive", dict );
	}
	
	public static void LogNextRaidClicked( uint cost, bool fortified )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "cost", cost.ToString() },
			{ "fortified", fortified.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.next_raid_clicked", dict );
	}

	/// <summary>
	/// Counts and cost are converted to text, and the immortal fields are logged as given.
	/// </summary>
	public static void LogResupply( uint cost, uint discount, uint mana, int creatures, int guildCreatures, string immortal, string capturedImmortal )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "cost", cost.ToString() },
			{ "discount", discount.ToString() },
			{ "mana", mana.ToString() },
			{ "minions", creatures.ToString() },
			{ "guild_minions", guildCreatures.ToString() },
			{ "immortal", immortal },
			{ "captured_immortal", capturedImmortal }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.resupply", dict );
	}

	/// <summary>
	/// Records the gem cost together with the four bonus amounts.
	/// </summary>
	public static void LogRaidPurchaseDKPremium( uint gemCost, uint bonusGold, uint bonusStone, uint bonusGems, uint bonusPoints )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "gem_cost", gemCost.ToString() },
			{ "bonus_bold", bonusGold.ToString() },
			{ "bonus_stone", bonusStone.ToString() },
			{ "bonus_gems", bonusGems.ToString() },
			{ "bonus_points", bonusPoints.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.purchase.dk_premium", dict );
	}

	public static void LogShowSocial( string platform, string what )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "platform", platform },
			{ "what", what }
		};
		FlurryLogEvent( FlurryEventType.Basic, "social.show", dict );
	}

	public static void LogFacebookLogin( bool succeeded )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "success", succeeded.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "social.facebook.login", dict );
	}

	public static void LogFacebookPublish( string what )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "content", what }
		};
		FlurryLogEvent( FlurryEventType.Basic, "social.facebook.publish", dict );
	}

	/// <summary>
	/// Starts a Flurry timed event under this name through the StartTimer case.
	/// </summary>
	public static void LogChallengeStarted( string challenge )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "challenge", challenge }
		};
		FlurryLogEvent( FlurryEventType.StartTimer, "combat.challenge.start", dict );
	}

	/// <summary>
	/// Goes through the EndTimer case, which ends the Flurry timed event that has this method's
	/// event name.
	/// </summary>
	public static void LogChallengeEnded()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		FlurryLogEvent( FlurryEventType.EndTimer, "combat.challenge.end", dict );
	}

	public static void LogRetryChallenge( string challenge )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "challenge", challenge }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.challenge.retry", dict );
	}

	public static void LogRaidSelf()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.raid_self", dict );
	}
	
	public static void LogCampaignRaid( string which, string raidType )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "raid_name", which },
			{ "raid_type", raidType }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.raid_campaign", dict );
	}

	public static void LogReplayClicked( string which )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "which", which }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.replay_clicked", dict );
	}

	public static void LogRevengeClicked()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.revenge_clicked", dict );
	}

	public static void LogMoveBuilding( string which, string tier )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "building", which },
			{ "tier", tier }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.building.move", dict );
	}

	public static void LogRearmAllTraps( uint number, uint cost, uint gems )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "number", number.ToString() },
			{ "cost", cost.ToString() },
			{ "gems", gems.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.rearm_trap.all", dict );
	}

	public static void LogRearmTrap( string which, uint cost, uint gems )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "which", which },
			{ "cost", cost.ToString() },
			{ "gems", gems.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "dungeon.rearm_trap", dict );
	}

	public static void LogPurchaseMana( uint amount, uint cost, bool inCombat )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "amount", amount.ToString() },
			{ "cost", cost.ToString() },
			{ "in_combat", inCombat.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.mana_purchase", dict );
	}

	public static void LogVisitDungeon( string reason )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "reason", reason }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.visit_dungeon", dict );
	}

	public static void LogDeployMinion( string creature, string subType, string combatType, int tier )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "minion", creature },
			{ "sub_type", subType },
			{ "tier", tier.ToString() },
			{ "combat_type", combatType }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.minion.deployed", dict );
	}

	public static void LogCastSpell( string spell, string combatType, uint tier )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "spell", spell },
			{ "tier", tier.ToString() },
			{ "combat_type", combatType }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.spell.cast", dict );
	}

	/// <summary>
	/// The caller supplies every value, and the booleans appear as "True" or "False".
	/// </summary>
	public static void LogVictoryDefeat( int stars, int percent, int minionsDeployed, int spellUsed, bool premium, bool firstStrike, bool fortification )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "stars", stars.ToString() },
			{ "percent", percent.ToString() },
			{ "minions_used", minionsDeployed.ToString() },
			{ "spells_used", spellUsed.ToString() },
			{ "purchased_premium", premium.ToString() },
			{ "first_strike", firstStrike.ToString() },
			{ "target_fortified", fortification.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "combat.result", dict );
	}

	public static void LogSettingChanged( string which, string newValue )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "setting", which },
			{ "value", newValue }
		};
		FlurryLogEvent( FlurryEventType.Basic, "ui.setting.changed", dict );
	}

	/// <summary>
	/// Central Flurry dispatch: Basic logs normally, StartTimer logs with the timed flag set to
	/// true, and EndTimer ends the timed event of that name, passing the parameters along. A value
	/// outside the enum logs nothing.
	/// </summary>
	public static void FlurryLogEvent( FlurryEventType type, string eventName, Dictionary<string, string> parms )
	{
		switch( type )
		{
		case( FlurryEventType.Basic ):
			Flurry.Instance.LogEvent( eventName, parms );
			break;
		case( FlurryEventType.StartTimer ):
			Flurry.Instance.LogEvent( eventName, parms, true );
			break;
		case( FlurryEventType.EndTimer ):
			Flurry.Instance.EndTimedEvent( eventName, parms );
			break;
		}
	}

	//
	
	public static void LogSinglePlayerStartGame()
	{
		// Records the progression start time used by LogSinglePlayerTimeSpent, then sends the
		// start record.
		m_applicationStartTime = SyncClock.Current;
		LogEAEvent(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_START, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
	}

	public static void LogSinglePlayerQuitGame()
	{
		// Time spent and score are sent before the quit record.
		LogSinglePlayerTimeSpent();
		LogSinglePlayerGameplayScore();
		LogEAEvent(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_QUIT, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
	}

	public static void LogSinglePlayerCompleteGame()
	{
		LogEAEvent(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_COMPLETE, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
	}

	public static void LogSinglePlayerTimeSpent()
	{
		long secondsSpentPlaying = 0;
		if (m_applicationStartTime > 0)
		{
			// Whole seconds since the last progression start; for example, 90,500 ms give 90. If
			// no start was recorded, it reports 0.
			secondsSpentPlaying = (SyncClock.Current - m_applicationStartTime) / 1000;
		}
		LogEAEvent(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_TIME_SPENT, SynergyTrackingEventKey.EVT_KEYTYPE_DURATION, string.Format("{0}", secondsSpentPlaying), SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
	}

	public static void LogSinglePlayerGameplayScore()
	{
		if (GameManager.CurrentPlayer != null)
		{
			// Sends the ELO rating plus the deductable and lifetime combat points, and is skipped
			// when there is no player.
			LogEAEvent(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_SCORE, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, GetEvilScore(), SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, string.Format("{0}", GameManager.CurrentPlayer.combat_points_deductable), SynergyTrackingEventKey.EVT_KEYTYPE_SCORE, string.Format("{0}", GameManager.CurrentPlayer.combat_points_lifetime));
		}
	}

	public static void LogSinglePlayerStartTutorial()
	{
		LogEAEvent(SynergyTrackingEventType.EVT_MULTITASKING_USER_START_TUTORIAL, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
		// Starts the Flurry "player.tutorial" timed event, which LogSinglePlayerCompleteTutorial
		// closes, and also logs a plain start marker.
		Flurry.Instance.LogEvent( "player.tutorial", true ); //tutorial_start
        Flurry.Instance.LogEvent("player.tutorial_start");
	}

	public static void LogSinglePlayerCompleteTutorial()
	{
		LogEAEvent(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_TUTORIAL_COMPLETE, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty, SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string.Empty);
		// Ends the same "player.tutorial" timed event with no parameters, then logs a plain end
		// marker.
		Flurry.Instance.EndTimedEvent( "player.tutorial", null );
        Flurry.Instance.LogEvent("player.tutorial_end");
	}

	public static void LogDreadstoneConversion( uint numConverted )
	{
		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ "dungeon_heart_level", GetDungeonHeartLevel() },
			{ "change", numConverted.ToString() }
		};
		FlurryLogEvent( FlurryEventType.Basic, "player.convert_dreadstone", dict );
	}
	
	//
	
	/// <summary>
	/// Parses the referrer URL.
	/// </summary>
	public static void ParseRefferURL(string url, ref string appURLRef, ref string appURLContent)
	{
		// Everything after the first '?' is the query. With no '?', IndexOf returns -1, so the
		// whole string is used. For example, "x?URL_REF=mail&URL_CONTENT=promo" sets the referral
		// to "mail" and the content to "promo".
		string theQueryString = url.Substring(url.IndexOf('?') + 1);
		string[] queryElements = theQueryString.Split('&');
        foreach (string strChild in queryElements)
        {
			if (!string.IsNullOrEmpty(strChild))
			{
				// Only the first two '='-separated pieces are read, so a value containing '=' is
				// cut there. Pairs without '=' are ignored, and a key that appears again later
				// overwrites the earlier value.
				string[] expressions = strChild.Split('=');
				if (expressions.Length >= 2)
				{
					if (expressions[0] == "URL_REF")
						appURLRef = expressions[1];
						
					if (expressions[0] == "URL_CONTENT")
						appURLContent = expressions[1];
				}
			}
        }
	}
	
	public static long GetPlayerPrefStringAsLong( string prefString )
	{
		long value = 0L;
		string prefValue = PlayerPrefs.GetString( prefString, string.Empty );
		if ( !string.IsNullOrEmpty( prefValue ) )
		{
        	// Parsing uses the current culture and allows thousands separators and a leading sign.
        	// On failure TryParse leaves 0, so bad data reads as 0.
        	long.TryParse( prefValue, System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowLeadingSign, null, out value );
		}
		return value;
	}
	
	public static string GetDungeonHeartLevel()
	{
		// Returns the heart tier as text, or the literal "NULL" when there is no player or heart,
		// so the logs can still be built.
		if ( GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.GetDungeonHeart() != null )
		{
			return GameManager.CurrentPlayer.GetDungeonHeart().tier.ToString();
		}
		return "NULL";
	}

	public static string GetEvilScore()
	{
		// Reads elo_rating with no null check; LogSinglePlayerGameplayScore checks for the player
		// before calling it.
		return GameManager.CurrentPlayer.elo_rating.ToString();
	}

	public static string GetEvilGainLoss()
	{
		// Text of the ELO change saved by the last OnCombatResults, for example "-12".
		return m_savedPlayerELOChange.ToString();
	}

	// log custom DK events -- translate them to the SynergyTracking library format as well -- fix notation where needed
	public static void LogDKEvent(DKTrackingEvent eventType, string param1, string param2, string param3)
	{
		// Three-value overload: every value is tagged as an enumeration, the enum name becomes the
		// debug name, and its number becomes the event type.
		LogEvent(eventType.ToString(), (SynergyTrackingEventType)eventType, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, param1, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, param2, SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, param3);
	}

	/// <summary>
	/// Typed overload with defaults, so a call may give only the event and its first value. Missing
	/// values go out as NONE with empty text.
	/// </summary>
	public static void LogDKEvent(DKTrackingEvent eventType, SynergyTrackingEventKey param1Type = SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string param1 = "", SynergyTrackingEventKey param2Type = SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string param2 = "", SynergyTrackingEventKey param3Type = SynergyTrackingEventKey.EVT_KEYTYPE_NONE, string param3 = "")
	{
		LogEvent(eventType.ToString(), (SynergyTrackingEventType)eventType, param1Type, param1, param2Type, param2, param3Type, param3);
	}

	/// <summary>
	/// Logs a predefined Synergy tracking event.
	/// </summary>
	public static void LogEAEvent(SynergyTrackingEventType eventType, SynergyTrackingEventKey param1Type, string param1, SynergyTrackingEventKey param2Type, string param2, SynergyTrackingEventKey param3Type, string param3)
	{
		// Uses the library enum's name as the debug name and passes every key type through
		// unchanged.
		LogEvent(eventType.ToString(), eventType, param1Type, param1, param2Type, param2, param3Type, param3);
	}

	/// <summary>
	/// Logs an event in both Synergy tracking and debug logs.
	/// </summary>
	public static void LogEvent(string eventName, SynergyTrackingEventType eventType, SynergyTrackingEventKey param1Type, string param1, SynergyTrackingEventKey param2Type, string param2, SynergyTrackingEventKey param3Type, string param3)
	{
		// Flattens each record into seven text keys: the numeric event type, then a key type and a
		// value for each of the three slots.
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("eventType", ((int)eventType).ToString() );
		parameters.Add("keyType01", ((int)param1Type).ToString() );
		parameters.Add("keyValue01", param1 );
		parameters.Add("keyType02", ((int)param2Type).ToString() );
		parameters.Add("keyValue02", param2 );
		parameters.Add("keyType03", ((int)param3Type).ToString() );
		parameters.Add("keyValue03", param3 );
		// Hands the flattened record to the tracking bridge under the "SYNERGYTRACKING::CUSTOM"
		// name, which both LogEAEvent and LogDKEvent reach.
		NimbleBridge_Tracking.GetComponent().LogEvent("SYNERGYTRACKING::CUSTOM",parameters);

		// Each record is also written to the Unity console with its name, the enum's hash code as
		// the ID, and the three values.
		Debug.Log("LogEvent: Name [" + eventName + "] ID [" + eventType.GetHashCode() + "] Param1 [" + param1 + "] Param 2 [" + param2 + "] Param 3 [" + param3 + "]");
	}

	/// <summary>
	/// Tells whether this is the first time the program has been run after a fresh install.
	/// </summary>
	public static bool IsFirstRun()
	{
		// A missing "firstRun" pref marks a fresh install. It is set to "false" at once so later
		// runs read false, but the change reaches storage only when PlayerPrefs is saved.
		if ( m_isFirstRun == null )
		{
			string firstRun = PlayerPrefs.GetString("firstRun", string.Empty);
			if ( string.IsNullOrEmpty( firstRun ) )
			{
				PlayerPrefs.SetString("firstRun", "false");
				m_isFirstRun = true;
			}
			else
			{
				m_isFirstRun = false;
			}
		}
		return (bool)m_isFirstRun;
	}
	/// <summary>
	/// PlayerPrefs-backed flag linking a gem purchase to the next gem spend. The getter loads it
	/// once: empty text or anything starting with "f" reads as false, and any other value as true.
	/// The setter updates the cache and the pref, and the write is kept until a later
	/// PlayerPrefs.Save.
	/// </summary>
	private static bool WaitingForGemSpend
	{
		get
		{
			if ( m_waitingForGemSpend == null )
			{
				string waitingForGemSpend = PlayerPrefs.GetString( "waitingForGemSpend", string.Empty );
				if ( string.IsNullOrEmpty( waitingForGemSpend ) || waitingForGemSpend.StartsWith( "f" ) )
				{
					m_waitingForGemSpend = false;
				}
				else
				{
					m_waitingForGemSpend = true;
				}
			}
			return (bool)m_waitingForGemSpend;
		}
		set
		{
			m_waitingForGemSpend = value;
			PlayerPrefs.SetString( "waitingForGemSpend", (bool)m_waitingForGemSpend ? "true" : "false" );
		}
	}
}
