using System;
using UnityEngine;

// Guards against starting a second in-app purchase while one is unresolved; the pending flag survives a restart
// and is given up after a timeout.
public static class MTXResolutionCache
{
    private const string c_PENDING_KEY = "mtx_purchase_pending_since";
    private const long c_TIMEOUT_MS = 5L * 60L * 1000L;

    private static long s_pendingSinceMS;

    private static long NowMS
    {
        get { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond; }
    }

    public static void Init()
    {
        long.TryParse(PlayerPrefs.GetString(c_PENDING_KEY, "0"), out s_pendingSinceMS);
    }

    public static bool AllowNewPurchase()
    {
        return s_pendingSinceMS == 0;
    }

    public static void SetPurchasePending()
    {
        SetPendingSince(NowMS);
    }

    public static void ClearPurchasePending()
    {
        SetPendingSince(0);
    }

    public static void CheckResolutions()
    {
        if (s_pendingSinceMS != 0 && NowMS - s_pendingSinceMS > c_TIMEOUT_MS)
        {
            ClearPurchasePending();
        }
    }

    private static void SetPendingSince(long timeMS)
    {
        s_pendingSinceMS = timeMS;
        PlayerPrefs.SetString(c_PENDING_KEY, timeMS.ToString());
        PlayerPrefs.Save();
    }
}
