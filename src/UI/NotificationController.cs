/*
 * Holds pending local notifications in a dictionary keyed by purpose, each with its synced-clock
 * fire time and its text. Schedule methods derive fire times from mine durations, tournament end
 * times or the spender offer window. Cancel methods remove entries by exact key or by key prefix,
 * and UpdateNotifications drops entries whose time has come. Scheduling a key again replaces its
 * earlier entry.
 */
using System.Collections.Generic;

// Local (device) notifications the game schedules for later: dig completions, tournament ends, the spender offer.
// Each is kept by key with its fire time on the synced clock; UpdateNotifications drops those whose time has passed.
public static class NotificationController
{
    public class LocalNotification
    {
        public string key;
        public long fireTimeMS;
        public string text;
    }

    private const long c_HOUR_MS = 60L * 60L * 1000L;
    private const string c_TOURNAMENT_KEY = "tournament_end";
    private const string c_SPENDER_OFFER_KEY = "spender_offer";

    private static readonly Dictionary<string, LocalNotification> s_scheduled = new Dictionary<string, LocalNotification>();

    public static IEnumerable<LocalNotification> Scheduled { get { return s_scheduled.Values; } }

    private static void Schedule(string key, long fireTimeMS, string text)
    {
        // Times already reached are dropped, so an event less than an hour away gets no one-hour
        // warning.
        if (fireTimeMS <= SyncClock.Current)
            return;
        s_scheduled[key] = new LocalNotification { key = key, fireTimeMS = fireTimeMS, text = text };
    }

    private static void Cancel(string keyPrefix)
    {
        // The keys are copied first because removing from the dictionary while enumerating it
        // throws.
        List<string> keys = new List<string>(s_scheduled.Keys);
        foreach (string key in keys)
        {
            // Prefix match: "tournament_end" removes "tournament_end_qualifier",
            // "tournament_end_soon" and "tournament_end_ended" together.
            if (key.StartsWith(keyPrefix))
                s_scheduled.Remove(key);
        }
    }

    private static string DigKey(IntVector2 pos)
    {
        // Position (3, 4) gives "dig_3_4", so there is one notification per tile whatever kind of
        // rock it holds.
        return "dig_" + pos.x + "_" + pos.y;
    }

    public static void ScheduleHardRockDigComplete(IntVector2 pos)
    {
        Schedule(DigKey(pos), SyncClock.Current + GameManager.CoreData.GetRockMineTimeMS(DungeonTileType.DTT_HARD_ROCK), StringTables.Ui["NOTIFICATION_HARD_ROCK_DUG"]);
    }

    public static void ScheduleMedRockDigComplete(IntVector2 pos)
    {
        Schedule(DigKey(pos), SyncClock.Current + GameManager.CoreData.GetRockMineTimeMS(DungeonTileType.DTT_ALT_ROCK), StringTables.Ui["NOTIFICATION_MED_ROCK_DUG"]);
    }

    public static void CancelRockDigComplete(IntVector2 pos)
    {
        s_scheduled.Remove(DigKey(pos));
    }

    public static void ScheduleTournamentQualifierEndNotification(GuildTournamentData.Status status)
    {
        Cancel(c_TOURNAMENT_KEY);
        // Example: with endTime 10,000,000 ms, the warning fires at 6,400,000 ms, one hour
        // earlier.
        Schedule(c_TOURNAMENT_KEY + "_qualifier", status.endTime - c_HOUR_MS, StringTables.Ui["NOTIFICATION_TOURNAMENT_QUALIFIER_ENDING"]);
    }

    public static void ScheduleTournamentEndNotifications(GuildTournamentData.Status status)
    {
        // Clearing first also removes a pending qualifier warning, because the keys share the
        // prefix.
        Cancel(c_TOURNAMENT_KEY);
        Schedule(c_TOURNAMENT_KEY + "_soon", status.endTime - c_HOUR_MS, StringTables.Ui["NOTIFICATION_TOURNAMENT_ENDING"]);
        Schedule(c_TOURNAMENT_KEY + "_ended", status.endTime, StringTables.Ui["NOTIFICATION_TOURNAMENT_ENDED"]);
    }

    public static void CancelTournamentEndNotifications()
    {
        Cancel(c_TOURNAMENT_KEY);
    }

    public static void ScheduleSpenderConversionOfferNotifications()
    {
        Cancel(c_SPENDER_OFFER_KEY);
        PlayerData player = GameManager.CurrentPlayer;
        // The offer ends its duration after its start time, and the warning comes one hour before
        // that.
        long endTime = player.spender_conversion_offer_start_time + player.spender_conversion_offer_duration_ms;
        Schedule(c_SPENDER_OFFER_KEY + "_ending", endTime - c_HOUR_MS, StringTables.Ui["NOTIFICATION_SPENDER_OFFER_ENDING"]);
    }

    public static void CancelSpenderConversionOfferNotifications()
    {
        Cancel(c_SPENDER_OFFER_KEY);
    }

    public static void UpdateNotifications()
    {
        // Due keys are gathered first for the same reason as in Cancel.
        List<string> due = new List<string>();
        foreach (LocalNotification notification in s_scheduled.Values)
        {
            if (notification.fireTimeMS <= SyncClock.Current)
                due.Add(notification.key);
        }
        foreach (string key in due)
        {
            s_scheduled.Remove(key);
        }
    }
}
