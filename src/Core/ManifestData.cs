using System.Collections.Generic;

// The login manifest the server sends: the on/off state of each game system.
public class ManifestData
{
    public enum SystemSwitchType
    {
        GUILDS,
        FACEBOOK,
        VISIT_DUNGEON,
        PVE_COMBAT,
        REARM_TRAPS,
        RESUPPLY_ARMY,
        WATCH_REPLAYS,
        GET_DK_PREMIUM,
        RATE_MY_APP,
        ANDROID_WALLPAPER,
    }

    public enum SystemSwitchStatus
    {
        AVAILABLE,
        UNAVAILABLE,
        MAINTENANCE,
        APP_RESTART_REQUIRED,
        APP_UPDATE_REQUIRED,
    }

    // Base of the global BuildingData (a building tier's definition); UnitInfo.cs names it through this alias.
    public class Building
    {
        public int gold_rearm_cost;
    }

    public Dictionary<SystemSwitchType, SystemSwitchStatus> server_switches = new Dictionary<SystemSwitchType, SystemSwitchStatus>();

    public SystemSwitchStatus GetSwitch(SystemSwitchType type)
    {
        SystemSwitchStatus status;
        return server_switches != null && server_switches.TryGetValue(type, out status) ? status : SystemSwitchStatus.AVAILABLE;
    }
}
