/*
 * Turns guild tournament network events into splash screens, reward dialogs, notifications and a
 * badge. The static Handle methods store each status, result or reward in
 * GameManager.GuildTournamentData and then raise a static event. A controller that is enabled and
 * subscribed handles the event at once, and a controller created later replays the stored data in
 * Awake. Each Process method queues its UI on ActionQueue, where a step that returns false holds
 * the queue until its window calls ActionQueue.CallNextAction. PlayerPrefs keys remember which
 * tournament's splashes were seen and the last status handled, so repeats are skipped.
 */
using System;
using dkprotocol;
using Newtonsoft.Json;
using UnityEngine;

public class TournamentController : MonoBehaviour
{
    [SerializeField]
    private TournamentQualifiedSplash QualifiedSplash;
    [SerializeField]
    private TournamentWinnerSplash TournamentWinnerSplashScreen;

    /****************************** public properties *******************************/

    public static event Action<GuildTournamentData.Status> GuildTournamentStatusResponseReceived;
    public static event Action<uint, uint> GuildTournamentRewardReceieved;
    public static event Action<TournamentResults> GuildTournamentResultsReceived;

    private void Awake()
    {
        // The replay order sets the queue order: winner splash first, then the reward dialog and
        // grant, then the qualified splash.
        ProcessCachedData(GameManager.GuildTournamentData);
    }

    private void OnDestroy()
    {
        // Resets the shared data that Awake replays.
        GameManager.GuildTournamentData.Reset();
    }

    private void OnEnable()
    {
        RegisterForEvents(true);
    }

    private void OnDisable()
    {
        RegisterForEvents(false);
    }

    private void RegisterForEvents(bool register)
    {
        if (register)
        {
            // The events are static and outlive this object, so unsubscribing in OnDisable stops a
            // disabled or destroyed controller from receiving them.
            GuildTournamentStatusResponseReceived += TournamentController_HandleGuildTournamentStatusResponse;
            GuildTournamentRewardReceieved += TournamentController_HandleGuildTournamentReward;
            GuildTournamentResultsReceived += TournamentController_HandleTournamentResults;
        }
        else
        {
            GuildTournamentResultsReceived -= TournamentController_HandleTournamentResults;
            GuildTournamentRewardReceieved -= TournamentController_HandleGuildTournamentReward;
            GuildTournamentStatusResponseReceived -= TournamentController_HandleGuildTournamentStatusResponse;
        }
    }

    private void ProcessStatus(GuildTournamentData.Status status)
    {
        if (status == null)
            return;

        // Logging
        TelemetryManager.LogGuildTournamentLogin(status);

        // Read before the Write at the end of this method, so the captured cachedStatus is the
        // record of the previous status, which ShouldEnableBadge compares against.
        var cachedStatus = TournamentStatusPref.Read();

        // Notifications
        ProcessNotifications(status);

        // Splash Screen
        if (ShouldShowQualifiedSplash(status))
        {
            Func<bool> action = () =>
            {
                if (ShouldEnableBadge(status, cachedStatus))
                    BadgeController.EnableBadge("tournament");

                // Subscribed only when the splash is shown. QualifiedSplash_OnHide removes itself,
                // so each display adds one handler and advances the queue once.
                QualifiedSplash.OnHide += QualifiedSplash_OnHide;
                QualifiedSplash.SetData(status);
                QualifiedSplash.Show();

                return false; // wait until window is closed to call ActionQueue.CallNextAction
            };
            ActionQueue.QueueAction(action);
        }

        TournamentStatusPref.Write(TournamentStatusPref.From(status));
    }

    private void ProcessNotifications(GuildTournamentData.Status status)
    {
        // Branch order matters. A qualifier status schedules its end notification even with zero
        // seats remaining, while a zero-seat status in any other state, including running, cancels
        // notifications and schedules none.
        if (status.state == TournamentState.TOURNAMENT_STATE_QUALIFIER)
        {
            NotificationController.ScheduleTournamentQualifierEndNotification(status);
        }
        else if (status.state == TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED || status.seatsRemaining == 0)
        {
            NotificationController.CancelTournamentEndNotifications();
        }
        else if (status.state == TournamentState.TOURNAMENT_STATE_RUNNING)
        {
            NotificationController.ScheduleTournamentEndNotifications(status);
        }
    }

    private void ProcessResults(TournamentResults results)
    {
        if (results == null)
            return;

        // Entries, bracket and id are filled now, before queueing, while the show and the
        // telemetry wait until the queue reaches this step.
        if (ShouldShowWinnerSplash(results))
        {
            TournamentWinnerSplashScreen.ClearGuildTournamentEntries();
            for (int r = 0; r < results.bracket.Count; r++)
                TournamentWinnerSplashScreen.AddGuildTournamentEntry(results.bracket[r]);

            TournamentWinnerSplashScreen.SetGuildTournamentResultsType(TournamentUtil.GetBracketType(results.bracket_id));
            TournamentWinnerSplashScreen.SetTournamentId(results.tournament_id);

            Func<bool> action = () =>
            {
                TelemetryManager.LogGuildTournamentResults(results);

                TournamentWinnerSplashScreen.ShowGuildTournament();
                TournamentWinnerSplashScreen.OnReturnToDungeon += TournamentWinnerSplash_OnTournamentWinnersHidden;

                return false; // wait until window is closed to call ActionQueue.CallNextAction
            };
            ActionQueue.QueueAction(action);
        }
    }

    private void ProcessReward(uint gemAmount, uint dreadstoneAmount)
    {
        // Nothing is queued when both amounts are zero; otherwise the text, corner sprite and
        // sound depend on which amounts are non-zero.
        if (gemAmount == 0 && dreadstoneAmount == 0)
            return;

        string reward = string.Empty;
        string cornerSprite = string.Empty;
        string audioEvent = string.Empty;

        if (gemAmount == 0)
        {
            reward = StringTables.Ui["DIALOG_TOURNAMENT_WINNER_TEXT_DREADSTONES", DkUtil.FormatAmountText(dreadstoneAmount)];
            cornerSprite = DkUtil.GetResourceSpriteName(ResourceMeter.Resource.Dreadstones);
            audioEvent = AudioController.Ui.EarnDreadstones;
        }
        else if (dreadstoneAmount == 0)
        {
            reward = StringTables.Ui["DIALOG_TOURNAMENT_WINNER_TEXT_GEMS", DkUtil.FormatAmountText(gemAmount)];
            cornerSprite = DialogWindow.Instance.GemCornerImage;
            audioEvent = AudioController.Ui.EarnGems;
        }
        else
        {
            // With both currencies the text is combined and the leaderboard sprite is used, and
            // audioEvent stays empty, so only the win voice plays.
            reward = StringTables.Ui["DIALOG_TOURNAMENT_WINNER_TEXT",
                DkUtil.FormatAmountText(gemAmount), DkUtil.FormatAmountText(dreadstoneAmount)];
            cornerSprite = "icon_menu_leaderboards";
        }

        // The modal's button and its close callback both advance the queue to the resource step.
        Func<bool> message = () =>
        {
            DialogWindow.QueueModal(StringTables.Ui["DIALOG_TOURNAMENT_WINNER_TITLE"],
                reward, new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], ActionQueue.CallNextAction),
                null, cornerSprite, false, ActionQueue.CallNextAction);

            return false;
        };

        Func<bool> resource = () =>
        {
            if (GameManager.CurrentPlayer != null)
            {
                GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems, gemAmount, "tournament_payout");
                GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Dreadstones, dreadstoneAmount, "tournament_payout");

                AudioController.PostEvent(AudioController.Voice.TournamentWin, 0);
                if (!string.IsNullOrEmpty(audioEvent))
                    AudioController.PostEvent(audioEvent, 0);

                return true; // done
            }

            return false; // need to wait for resources to populate
        };

        // The message is queued before the grant, so the currencies are added and the sounds play
        // only after the dialog has passed.
        ActionQueue.QueueAction(message);
        ActionQueue.QueueAction(resource);
    }

    private void ProcessCachedData(GuildTournamentData data)
    {
        ProcessResults(data.LastResults);
        ProcessReward(data.LastGemReward, data.LastDreadstoneReward);
        ProcessStatus(data.LastStatus);
    }

    private void TournamentController_HandleGuildTournamentStatusResponse(GuildTournamentData.Status status)
    {
        ProcessStatus(status);
    }

    private void TournamentController_HandleTournamentResults(TournamentResults results)
    {
        ProcessResults(results);
    }

    private void TournamentController_HandleGuildTournamentReward(uint gemAmount, uint dreadstoneAmount)
    {
        ProcessReward(gemAmount, dreadstoneAmount);
    }

    private void TournamentWinnerSplash_OnTournamentWinnersHidden()
    {
        TournamentWinnerSplashScreen.OnReturnToDungeon -= TournamentWinnerSplash_OnTournamentWinnersHidden;
        ActionQueue.CallNextAction();
    }

    private void QualifiedSplash_OnHide()
    {
        QualifiedSplash.OnHide -= QualifiedSplash_OnHide;
        ActionQueue.CallNextAction();
    }

    /******************************************* private static methods **********************************************/

    private static bool HasSeenSplash(string type, uint tournamentId)
    {
        // The default -1 can never equal a uint id, because the comparison widens both to long, so
        // a key that was never set always reads as unseen.
        var seenId = PlayerPrefs.GetInt(type, -1);
        return tournamentId == seenId;
    }

    private static bool ShouldShowQualifiedSplash(GuildTournamentData.Status status)
    {
        // Qualifier-ended and running use separate keys, so one tournament's splash can show once
        // when qualifying ends and again when it starts running. TournamentQualifiedSplash writes
        // these keys when it is closed.
        if (status.state == TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED &&
            !HasSeenSplash("last_qualified_tournament_id", status.tournamentId))
            return true;

        if (status.state == TournamentState.TOURNAMENT_STATE_RUNNING &&
            !HasSeenSplash("last_active_tournament_id", status.tournamentId))
            return true;

        return false;
    }

    private static bool ShouldShowWinnerSplash(TournamentResults results)
    {
        // The key is written by TournamentWinnerSplash.Hide.
        if (!HasSeenSplash("last_results_tournament_id", results.tournament_id))
            return true;

        return false;
    }

    /// <summary>
    /// The last handled status, kept as JSON in PlayerPrefs under one key so ShouldEnableBadge can
    /// compare against it across sessions.
    /// </summary>
    private class TournamentStatusPref
    {
        public uint tournamentId;
        public TournamentState state;
        public long timestamp;

        public static TournamentStatusPref From(GuildTournamentData.Status status)
        {
            // timestamp keeps its default here; Write stamps it with SyncClock.Current.
            return new TournamentStatusPref()
            {
                tournamentId = status.tournamentId,
                state = status.state
            };
        }

        public static TournamentStatusPref Read()
        {
            var json = PlayerPrefs.GetString("last_tournament_status");
            var pref = JsonConvert.DeserializeObject<TournamentStatusPref>(json);

            return pref;
        }

        public static void Write(TournamentStatusPref input)
        {
            input.timestamp = SyncClock.Current;

            var json = JsonConvert.SerializeObject(input);
            PlayerPrefs.SetString("last_tournament_status", json);
            PlayerPrefs.Save();
        }
    }

    // enable badge if we cross the notification lead time threshold
    private static bool ShouldEnableBadge(GuildTournamentData.Status status, TournamentStatusPref cachedStatus)
    {
        // The badge turns on for a first-seen record, a new tournament id or a changed state.
        // Otherwise it turns on only when the lead-time threshold was crossed since the last
        // record. With endTime E and a 24 h lead time, the threshold is E minus 86,400,000 ms, and
        // the badge shows if now lies between the threshold and E while the cached timestamp is
        // before the threshold.
        if (cachedStatus == null)
            return true;

        if (cachedStatus.tournamentId != status.tournamentId || cachedStatus.state != status.state)
            return true;

        // States other than start, qualifier and running keep 0, which makes the threshold equal
        // to endTime.
        long leadTimeH = 0;
        if (status.state == TournamentState.TOURNAMENT_STATE_START)
            leadTimeH = GameManager.CoreData.tournament_start_lead_time_h;
        else if (status.state == TournamentState.TOURNAMENT_STATE_QUALIFIER || status.state == TournamentState.TOURNAMENT_STATE_RUNNING)
            leadTimeH = GameManager.CoreData.tournament_end_lead_time_h;

        long leadTimeMS = status.endTime - (leadTimeH * 3600000); // h->ms
        if (SyncClock.Current >= leadTimeMS && SyncClock.Current <= status.endTime && cachedStatus.timestamp < leadTimeMS)
            return true;

        return false;
    }

    /********************************************* network events ***********************************************/

    public static void HandleGuildTournamentStatusResponse(TournamentStatusResponse response)
    {
        // Stored before the event fires, so a controller that is not yet listening can still
        // replay it from Awake.
        var status = GuildTournamentData.Status.From(response);
        GameManager.GuildTournamentData.LastStatus = status;

        if (GuildTournamentStatusResponseReceived != null)
            GuildTournamentStatusResponseReceived(status);
    }

    public static void HandleTournamentResults(TournamentResults results)
    {
        GameManager.GuildTournamentData.LastResults = results;

        if (GuildTournamentResultsReceived != null)
            GuildTournamentResultsReceived(results);
    }

    public static void HandleTournamentReward(uint gemAmount, uint dreadstoneAmount)
    {
        // Both amounts are stored together, so the replay in ProcessCachedData sees the same pair
        // the event carried.
        GameManager.GuildTournamentData.LastGemReward = gemAmount;
        GameManager.GuildTournamentData.LastDreadstoneReward = dreadstoneAmount;

        if (GuildTournamentRewardReceieved != null)
            GuildTournamentRewardReceieved(gemAmount, dreadstoneAmount);
    }
}
