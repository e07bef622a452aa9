using UnityEngine;

// Device features of the Android build: the wallpaper and ringtone installers, kept in PlayerPrefs on this port.
public static class PlatformUtils
{
    private const string c_WALLPAPER_KEY = "platform_wallpaper_installed";
    private const string c_RINGTONE_KEY = "platform_ringtone_installed";

    public static bool HasTelephonyFeature()
    {
        return !SocialController.isDeviceAmazon();
    }

    public static bool IsWallpaperInstalled()
    {
        return PlayerPrefs.GetInt(c_WALLPAPER_KEY, 0) == 1;
    }

    // The device answers by sending the result to the named object's method, as the Android plug-in does.
    public static void InstallWallpaper(string callbackObjectName, string callbackMethod)
    {
        PlayerPrefs.SetInt(c_WALLPAPER_KEY, 1);
        PlayerPrefs.Save();
        GameObject target = GameObject.Find(callbackObjectName);
        if (target != null)
        {
            target.SendMessage(callbackMethod, "success", SendMessageOptions.DontRequireReceiver);
        }
    }

    public static bool IsRingtoneInstalled()
    {
        return PlayerPrefs.GetInt(c_RINGTONE_KEY, 0) != 0;
    }

    public static void InstallRingtone(bool setAsDefault)
    {
        PlayerPrefs.SetInt(c_RINGTONE_KEY, setAsDefault ? 2 : 1);
        PlayerPrefs.Save();
    }
}
