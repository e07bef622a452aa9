// Stand-in for EA Nimble's Synergy tracking (NimbleBridge_Tracking, SynergyTrackingEventType, SynergyTrackingEventKey), for the console port: keeps a log of every event.
using System.Collections.Generic;

public enum SynergyTrackingEventType
{
    EVT_APPSTART_AFTERINSTALL = 1,
    EVT_APPSTART_AFTERUPGRADE,
    EVT_APPSTART_FROMPUSH,
    EVT_APPSTART_FROM_URL,
    EVT_APPSTART_NORMALLY,
    EVT_APP_ENTER_FOREGROUND_FROM_URL,
    EVT_APPEND_NORMALLY,
    EVT_APPEND_ABNORMALLY,
    EVT_GAME_ERROR_CONNECTIVITY,
    EVT_GAME_ERROR_GAMEPLAY,
    EVT_MTXVIEW_ITEMPURCHASE,
    EVT_IGE_STORE_VISIT,
    EVT_IGE_GAME_START_CASH_DETAIL,
    EVT_IGE_FREE_CREDITS_EARNED,
    EVT_IGE_FREE_CREDITS_PURCHASE_REVENUE,
    EVT_IGE_PAID_CREDITS_EARNED,
    EVT_IGE_PAID_CREDITS_PURCHASE_REVENUE,
    EVT_3RD_CURRENCY_CREDITS_EARNED,
    EVT_3RD_CURRENCY_CREDITS_USED,
    EVT_4TH_CURRENCY_CREDITS_EARNED,
    EVT_4TH_CURRENCY_CREDITS_USED,
    EVT_5TH_CURRENCY_CREDITS_EARNED,
    EVT_5TH_CURRENCY_CREDITS_USED,
    EVT_USER_ADDTL_CREDITS_WALLET_DETAIL_AT_APP_START,
    EVT_USER_TUTORIAL_FUNNEL_EAL,
    EVT_MULTITASKING_USER_START_TUTORIAL,
    EVT_GAMEPLAY_PROGRESSION_TUTORIAL_COMPLETE,
    EVT_GAMEPLAY_PROGRESSION_SPGAME_START,
    EVT_GAMEPLAY_PROGRESSION_SPGAME_QUIT,
    EVT_GAMEPLAY_PROGRESSION_SPGAME_COMPLETE,
    EVT_GAMEPLAY_PROGRESSION_SPGAME_SCORE,
    EVT_GAMEPLAY_PROGRESSION_SPGAME_TIME_SPENT,
    EVT_GP_APP_START_USER_LEVEL_EAL,
    EVT_GP_LEVEL_PROMOTION,
    EVT_GP_ACHIEVEMENTS_CHECKPOINTS_EAL,
}

public enum SynergyTrackingEventKey
{
    EVT_KEYTYPE_NONE = 0,
    EVT_KEYTYPE_ENUMERATION,
    EVT_KEYTYPE_SCORE,
    EVT_KEYTYPE_DURATION,
    EVT_KEYTYPE_USER_LEVEL_DATA,
    EVT_KEYTYPE_MTX_SELLID,
}

public class NimbleBridge_Tracking
{
    public class LoggedEvent
    {
        public string Type;
        public Dictionary<string, string> Parameters;
    }

    private static readonly NimbleBridge_Tracking s_component = new NimbleBridge_Tracking();
    private static readonly List<LoggedEvent> s_events = new List<LoggedEvent>();
    private static bool s_enabled = true;

    // Every event tracking accepted, in order, for tests to read.
    public static List<LoggedEvent> Events { get { return s_events; } }
    public static bool Enabled { get { return s_enabled; } }

    public static NimbleBridge_Tracking GetComponent() { return s_component; }

    public void LogEvent(string type, Dictionary<string, string> parameters)
    {
        if (!s_enabled)
        {
            return;
        }
        // Events are only kept in this in-memory list and are never sent to a tracking server as
        // the real component does. The parameters are copied, so later changes to the caller's
        // dictionary do not show here.
        s_events.Add(new LoggedEvent { Type = type, Parameters = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>() });
    }

    public void SetEnabled(bool enable)
    {
        s_enabled = enable;
    }
}
