/*
 * Keeps the player's on/off game settings in PlayerPrefs as 1 or 0 and exposes them through static
 * read-only properties, so other code can read a setting without a window instance. Awake loads
 * each stored value and uses it as an index into that setting's checkbox array to check the
 * matching box. The checkbox handlers write the new value back; the level badge handler also
 * updates every building's level indicator. The wallpaper and ringtone install sections are
 * refreshed in Awake, on every enable and when the app regains focus, and are hidden on devices or
 * configurations that don't support them.
 */
using System;
using UnityEngine;

public class GameSettingsWindow : MonoBehaviour 
{
    /// <summary>
    /// The numeric values match what is stored in PlayerPrefs and the checkbox index used in Awake.
    /// </summary>
    public enum ToggleState
    {
        OFF = 0,
        ON = 1,
    }

    private const string c_PVE_HINTS_SETTING = "PVE_HINTS_SETTING";
    private const string c_PUSH_NOTIFICATIONS_SETTING = "PUSH_NOTIFICATIONS_SETTING";
    private const string c_SUBTITLES_SETTING = "SUBTITLES_SETTING";
    private const string c_LEVEL_BADGES_SETTING = "LEVEL_BADGES";
    private const string c_SHOW_RAID_BOOSTS_SETTING = "SHOW_RAID_BOOSTS";

    /// <summary>
    /// Each array is indexed by the stored value: element 0 is the off box and element 1 the on
    /// box, so each needs at least two entries.
    /// </summary>
    public UICheckbox[] PVEHintsButtons;
    public UICheckbox[] PushNotificationButtons;
    public UICheckbox[] LevelBadgeButtons;
    public UICheckbox[] ShowRaidBoostButtons;
    
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is true only while this window's object is
    /// active.
    /// </summary>
    public static bool WindowShowing { get; private set; }
    
    public static bool GemNotifications
    {
        // There is no stored preference behind this; it reports true in every case.
        get { return true; }
    }

    public static bool PveHints
    {
        // A missing key reads as 1, so hints start on; any stored value other than 1 counts as
        // off.
        get { return PlayerPrefs.GetInt(c_PVE_HINTS_SETTING, 1) == 1; }
    }

    public static bool PushNotifications
    {
        get { return PlayerPrefs.GetInt(c_PUSH_NOTIFICATIONS_SETTING, (int)ToggleState.ON) == 1; }
    }

    /// <summary>
    /// Shared by every instance and loaded in Awake before its wallpaper and ringtone strings are
    /// used.
    /// </summary>
    public static readonly StringTable PrepatchStrings = new StringTable("prepatchstrings");

    public static bool LevelBadges
    {
        get { return PlayerPrefs.GetInt(c_LEVEL_BADGES_SETTING, 1) == 1; }
    }

    public static bool RaidBoosts
    {
        get { return PlayerPrefs.GetInt(c_SHOW_RAID_BOOSTS_SETTING, 1) == 1; }
    }

    public GameObject PushNotificationItem;

    public UIButton InstallWallpaperButton;
    public UIButton InstallRingtoneButton;
    public UILabel RingtoneTitle;
    public GameObject SoundSettingsAnchor;
    
    private void Awake() 
    {
        PrepatchStrings.Load(true);

        // Every setting defaults to 1, so on a fresh install the "on" boxes are the ones checked.
        int pveHintStatus = PlayerPrefs.GetInt(c_PVE_HINTS_SETTING, 1);
        int pushNotificationStatus = PlayerPrefs.GetInt(c_PUSH_NOTIFICATIONS_SETTING, 1);
        int levelBadgeStatus = PlayerPrefs.GetInt(c_LEVEL_BADGES_SETTING, 1);
        int showRaidBoostStatus = PlayerPrefs.GetInt(c_SHOW_RAID_BOOSTS_SETTING, 1);
        
        // Only the box at the stored index is checked here; for example, a stored 0 checks
        // PVEHintsButtons[0], the off box.
        PVEHintsButtons[pveHintStatus].isChecked = true;
        PushNotificationButtons[pushNotificationStatus].isChecked = true;
        LevelBadgeButtons[levelBadgeStatus].isChecked = true;
        ShowRaidBoostButtons[showRaidBoostStatus].isChecked = true;

        UpdateWallpaperSection();
        UpdateRingtoneSection();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus does nothing; only returning to the app triggers the refresh.
        if (focusStatus == false) return;

        // user may have gone to the main settings window, disabled the paid 
        // top menu features, and come back to this window, so we want to make
        // sure that we properly update the 'Install Wallpaper' & 'Install Ringtone' sections 
        UpdateWallpaperSection();
        UpdateRingtoneSection();
    }

    void OnEnable()
    {
        WindowShowing = true;

        // update the wallpaper & ringtone sections each time this window is enabled,
        // since the user may have disabled the paid top menu features, thereby causing
        // some button activation info to change
        UpdateWallpaperSection();
        UpdateRingtoneSection();
    }

    void OnDisable()
    {
        WindowShowing = false;
    }
    
    private void OnPVEHintsActivate(bool isActive)
    {
        PlayerPrefs.SetInt(c_PVE_HINTS_SETTING, (isActive ? 1 : 0));
    }

    private void OnPushNotificationsActivate(bool isActive)
    {
        PlayerPrefs.SetInt(c_PUSH_NOTIFICATIONS_SETTING, (isActive ? 1 : 0));
        PlayerPrefs.Save();
    }
    
    private void OnLevelBadgeActivate(bool isActive)
    {
        PlayerPrefs.SetInt(c_LEVEL_BADGES_SETTING, (isActive ? 1 : 0));
        PlayerPrefs.Save();
        
        // Both branches walk every building in the layout and skip those without a
        // BuildingController, differing only in detaching or attaching the level indicator.
        if (!isActive)
        {
            foreach (Building building in GameManager.Layout.Buildings)
            {
                if (building.BuildingController != null)
                {
                    building.BuildingController.DetachLevelIndicator();

                    // Switching to DYNAMIC and then STATIC leaves each mesh in STATIC mode after
                    // the indicator has changed.
                    building.BuildingMeshController.SetDisplayMode(BuildingMeshController.DisplayMode.DYNAMIC);
                    building.BuildingMeshController.SetDisplayMode(BuildingMeshController.DisplayMode.STATIC);
                }
            }
        }
        else
        {
            foreach (Building building in GameManager.Layout.Buildings)
            {
                if (building.BuildingController != null)
                {
                    building.BuildingController.AttachLevelIndicator();
                    building.BuildingMeshController.SetDisplayMode(BuildingMeshController.DisplayMode.DYNAMIC);
                    building.BuildingMeshController.SetDisplayMode(BuildingMeshController.DisplayMode.STATIC);
                }
            }
        }
    }

    private void OnShowRaidBoostsActivate(bool isActive)
    {
        PlayerPrefs.SetInt(c_SHOW_RAID_BOOSTS_SETTING, (isActive ? 1 : 0));
        PlayerPrefs.Save();
    }

    private void DisableWallpaperSection()
    {
        // The section is located by its scene object name; if no object has that name, Find
        // returns null and nothing is hidden. Its labels are blanked before it is deactivated.
        GameObject wallpaperSection = GameObject.Find("(5) Install Wallpaper");
        if (wallpaperSection != null)
        {
            UILabel[] wallpaperLabels = wallpaperSection.GetComponentsInChildren<UILabel>();
            for (int i = 0; i < wallpaperLabels.Length; ++i)
            {
                wallpaperLabels[i].text = string.Empty;
            }
            wallpaperSection.SetActive(false);
        }
    }

    private void DisableRingtoneSection()
    {
        GameObject ringtoneSection = GameObject.Find("(6) Install Ringtone");
        if (ringtoneSection != null)
        {
            UILabel[] ringtoneLabels = ringtoneSection.GetComponentsInChildren<UILabel>();
            for (int i = 0; i < ringtoneLabels.Length; ++i)
            {
                ringtoneLabels[i].text = string.Empty;
            }
            ringtoneSection.SetActive(false);
        }
    }

    private void MoveSoundSettingsUp()
    {
        if (SoundSettingsAnchor != null)
        {
            Vector3 currentPos = SoundSettingsAnchor.gameObject.transform.localPosition;
            // Raises the anchor by 140 local units; for example, a y of -300 becomes -160.
            SoundSettingsAnchor.gameObject.transform.localPosition = new Vector3(currentPos.x, currentPos.y + 140, currentPos.z);
        }
    }

    private void UpdateWallpaperSection()
    {
		// An Amazon device or a disabled wallpaper system switch hides the section. Otherwise the
		// button is enabled only while no wallpaper is installed, and its label shows the
		// installed or install text to match.
		if (SocialController.isDeviceAmazon())
        {
            DisableWallpaperSection();
            return;
        }

        if (!DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.ANDROID_WALLPAPER))
        {
            DisableWallpaperSection();
            return;
        }

        bool installed = PlatformUtils.IsWallpaperInstalled();
        InstallWallpaperButton.isEnabled = !installed;
        InstallWallpaperButton.GetComponentInChildren<UILabel>().text = StringTables.Ui[installed ? "SETTINGS_WALLPAPER_INSTALLED" : "SETTINGS_WALLPAPER_INSTALL"];
    }

    private void OnInstallWallpaper()
    {
        // Passes this object's name and a callback method name so that the platform layer can
        // report back through OnInstallWallpaperResult.
        PlatformUtils.InstallWallpaper(this.gameObject.name, "OnInstallWallpaperResult");
    }

    private void OnInstallWallpaperResult(string message)
    {
        // The section is refreshed for any result, but the confirmation popup appears only when
        // the message is exactly "success".
        UpdateWallpaperSection();
        
        if (message == "success")
        {
            DialogWindow.ShowModal(String.Empty,
                PrepatchStrings["WALLPAPER_POPUP_INSTALLED"],
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"]),
                false, null);
        }
    }

    private void UpdateRingtoneSection()
    {
        // The ringtone section needs telephony support and a non-Amazon device, and it reuses the
        // wallpaper label keys for its button text.
        if (!PlatformUtils.HasTelephonyFeature())
        {
            DisableRingtoneSection();
            return;
        }

        if (SocialController.isDeviceAmazon())
        {
            DisableRingtoneSection();
            return;
        }

        bool installed = PlatformUtils.IsRingtoneInstalled();
        InstallRingtoneButton.isEnabled = !installed;
        InstallRingtoneButton.GetComponentInChildren<UILabel>().text = StringTables.Ui[installed ? "SETTINGS_WALLPAPER_INSTALLED" : "SETTINGS_WALLPAPER_INSTALL"];
        RingtoneTitle.text = PrepatchStrings["RINGTONE_DIALOG_TITLE"];
    }

    private void OnInstallRingtone()
    {
        // Unlike the wallpaper path, there is no result callback here: the section is refreshed
        // and the popup is shown straight after the install call.
        PlatformUtils.InstallRingtone(true);

        UpdateRingtoneSection();

        DialogWindow.ShowModal(String.Empty,
            PrepatchStrings["RINGTONE_POPUP_INSTALLED_DEFAULT"],
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"]),
            false, null);
    }
}
