using System.Collections.Generic;

// The "new" badges on HUD buttons, by name. Badges in the disable cache are switched off when the cache is cleared.
public static class BadgeController
{
    private static readonly HashSet<string> s_enabled = new HashSet<string>();
    private static readonly HashSet<string> s_disableCache = new HashSet<string>();

    public static void EnableBadge(string name)
    {
        s_enabled.Add(name);
    }

    public static void DisableBadge(string name)
    {
        s_enabled.Remove(name);
    }

    public static bool IsBadgeEnabled(string name)
    {
        return s_enabled.Contains(name);
    }

    public static void AddToDisableCache(string name)
    {
        s_disableCache.Add(name);
    }

    public static void ClearDisableCache()
    {
        foreach (string name in s_disableCache)
        {
            DisableBadge(name);
        }
        s_disableCache.Clear();
    }
}
