/*
 * Keeps the home screen's windows to one at a time. Each HUD entry point goes through Open, which
 * closes any other window, hides the building and dig popups, records CurrentState, shows the
 * fullscreen overlay and pushes CloseOpenWindow onto BackKeyController's stack; CloseOpenWindow
 * undoes all of that. CurrentState is static, so other code reads it without an instance, and
 * several closers act only when it still names their own window. The UnitInfo and DigInfo popups
 * exclude each other the same way, and a building under construction also wires the speed-up
 * button to the BuildJob on its tile.
 */
using System;
using UnityEngine;
using dkprotocol;

// The home screen's window switch: the HUD buttons open their window through it, one at a time, with the back key
// closing it again; it also places the building popups (UnitInfo, DigInfo).
public class BuildUIController : MonoSingleton<BuildUIController>
{
    public enum State
    {
        Initial, Shop, Raid, Challenge, Immortals, Summon, Quest, Upgrades, Notifications, Guild, RearmAll,
        Library, TrainingRoom, WithdrawTroops, Bolster, UpgradeBuilding, UnitInfoWindow, RateMyApp, WhatsNew, BuildingPlacement,
    }

    public enum RaidState { NONE, RAID }

    public GameObject FullscreenOverlay;
    public GameObject UnlocksWindow;
    public GameObject RateMyAppWindow;
    public ShopWindow ShopWindow;
    public GameObject RaidWindow;
    public GameObject ChallengeWindow;
    public GameObject ImmortalsWindow;
    public GameObject SummonWindow;
    public GameObject QuestWindow;
    public GameObject UpgradesWindow;
    public GameObject NotificationsWindow;
    public GameObject GuildWindow;
    public GameObject RearmAllWindow;
    public GameObject LibraryWindow;
    public GameObject TrainingRoomWindow;
    public GameObject WithdrawTroopsWindow;
    public GameObject BolsterWindow;
    public GameObject UpgradeBuildingWindow;
    public UnitInfo UnitInfo;
    public UnitInfoWindow UnitInfoWindow;
    public DigInfo DigInfo;
    public AchievementUnlockedWindow AchievementUnlockedWindow;
    public RewardWindow RewardWindow;
    public DelayedPurchaseButton SpeedUpButton;

    /// <summary>
    /// Open sets this and CloseOpenWindow puts it back to Initial; the single-purpose closers below
    /// reset it only when it still names their own window.
    /// </summary>
    public static State CurrentState { get; private set; }
    public static RaidState LastRaidState = RaidState.NONE;
    /// <summary>
    /// One-shot flag: when set, the next OpenRaidClicked opens the raid window without pushing a
    /// back-key entry and clears the flag again.
    /// </summary>
    public static bool NoNeedToPushCloseRaidWindowCallback;

    /// <summary>
    /// The window Open last showed, or null; CloseOpenWindow hides it and clears this.
    /// </summary>
    private GameObject m_openWindow;
    /// <summary>
    /// The building behind the UnitInfo popup. HideUnitInfo clears it, and Open calls HideUnitInfo,
    /// so code that needs it after Open must read it first (see ShowUnitInfoWindow).
    /// </summary>
    private Building m_selectedUnit;
    /// <summary>
    /// The job behind the DigInfo popup; RepositionDigInfo uses its position.
    /// </summary>
    private Job m_digJob;

    // the scene's UI starts with no window open
    private void Awake()
    {
        // Static fields keep their value across scene loads, so each new instance resets the state
        // here.
        CurrentState = State.Initial;
    }

    // Shows window as the one open window; the back key or the window's close button closes it.
    private void Open(State state, GameObject window, bool pushBackKey = true)
    {
        // Switching from one window to another runs the full close path (back-key entries,
        // overlay, close sound) before the new one opens; reopening the window already open skips
        // it.
        if (m_openWindow != null && m_openWindow != window)
        {
            CloseOpenWindow();
        }
        // A window and a building popup never show together.
        HideUnitInfo();
        HideDigInfo();
        CurrentState = state;
        m_openWindow = window;
        if (window != null) window.SetActive(true);
        // With no window object (e.g. a shop whose ShopWindow is unassigned), the state still
        // changes but the overlay is switched off.
        if (FullscreenOverlay != null) FullscreenOverlay.SetActive(window != null);
        // Callers that need a different close action pass false and push their own entry
        // (ShowUnitInfoWindow, the one-shot raid case).
        if (pushBackKey) BackKeyController.PushNavigationCallback(CloseOpenWindow);
        AudioController.PostEvent(AudioController.Ui.MenuOpen, 0f);
    }

    private void CloseOpenWindow()
    {
        // Drops the back-key entries at the top of the stack whose delegate targets this
        // controller, which covers both CloseOpenWindow and CloseUnitInfoWindow, so a close by
        // button leaves no stale entry. When the back key did the closing, GoBack has already
        // popped its entry. An entry pushed by another object sitting above them stops the
        // removal.
        BackKeyController.RemoveAllLastWithTarget(this);
        if (m_openWindow != null) m_openWindow.SetActive(false);
        m_openWindow = null;
        CurrentState = State.Initial;
        if (FullscreenOverlay != null) FullscreenOverlay.SetActive(false);
        AudioController.PostEvent(AudioController.Ui.MenuClose, 0f);
    }

    // Leaving home (a raid, a replay, a visit) closes the window that is open, with its overlay.
    public static void CloseOpenWindowOnLeave()
    {
        // The check keeps the close sound and the back-key cleanup from running when nothing is
        // open.
        if (Instance.m_openWindow != null) Instance.CloseOpenWindow();
    }

    private static void OpenShop(ShopData.Category category)
    {
        BuildUIController ui = Instance;
        // ShopWindow is a component, so its GameObject is what Open shows; Show then picks the tab
        // once the window is active.
        ui.Open(State.Shop, ui.ShopWindow != null ? ui.ShopWindow.gameObject : null);
        if (ui.ShopWindow != null) ui.ShopWindow.Show(category);
    }

    public static void OpenShopClicked() { OpenShop(ShopData.Category.Main); }
    public static void OpenGemShopClicked() { OpenShop(ShopData.Category.Gems); }
    public static void OpenResourceShopClicked() { OpenShop(ShopData.Category.Resources); }
    public static void OpenImpShopClicked() { OpenShop(ShopData.Category.Imps); }
    public static void OpenTrapShopClicked() { OpenShop(ShopData.Category.Defense); }

    public static void OpenRaidClicked()
    {
        // The flag is consumed here, so only this one opening goes without a back-key entry.
        if (NoNeedToPushCloseRaidWindowCallback)
        {
            NoNeedToPushCloseRaidWindowCallback = false;
            Instance.Open(State.Raid, Instance.RaidWindow, false);
            return;
        }
        Instance.Open(State.Raid, Instance.RaidWindow);
    }

    public static void CloseRaidClicked()
    {
        // Acts only when the raid window is the one open, so a call made from elsewhere never
        // closes some other window.
        if (CurrentState == State.Raid) Instance.CloseOpenWindow();
    }

    public static void OpenChallengeClicked() { Instance.Open(State.Challenge, Instance.ChallengeWindow); }
    public static void OpenImmortalsClicked() { Instance.Open(State.Immortals, Instance.ImmortalsWindow); }
    public static void OpenSummonClicked() { Instance.Open(State.Summon, Instance.SummonWindow); }
    public static void OpenQuestClicked() { Instance.Open(State.Quest, Instance.QuestWindow); }
    public static void OpenAvailableUpgradesClicked() { Instance.Open(State.Upgrades, Instance.UpgradesWindow); }
    public static void OpenNotificationsClicked() { Instance.Open(State.Notifications, Instance.NotificationsWindow); }
    public static void OpenGuildClicked() { Instance.Open(State.Guild, Instance.GuildWindow); }
    public static void OpenRearmAllWindowClicked() { Instance.Open(State.RearmAll, Instance.RearmAllWindow); }
    public static void OpenLibraryClicked() { Instance.Open(State.Library, Instance.LibraryWindow); }
    public static void OpenTrainingRoomClicked() { Instance.Open(State.TrainingRoom, Instance.TrainingRoomWindow); }
    public static void OpenWithdrawTroopsClicked()
    {
        Instance.Open(State.WithdrawTroops, Instance.WithdrawTroopsWindow);
        // GetComponent needs WithdrawTroopsWindow assigned; ShowDialog runs after Open has made
        // the window active.
        Instance.WithdrawTroopsWindow.GetComponent<GuildWindowWithdrawTroopsDialog>().ShowDialog();
    }

    public static void OpenBolsterClicked(Building building)
    {
        Instance.m_selectedUnit = building;
        Instance.Open(State.Bolster, Instance.BolsterWindow);
    }

    public static void OpenUpgradeWindowClicked(Building building)
    {
        Instance.m_selectedUnit = building;
        Instance.Open(State.UpgradeBuilding, Instance.UpgradeBuildingWindow);
        // Open has already cleared m_selectedUnit through HideUnitInfo, so the building is handed
        // to the window directly.
        Instance.UpgradeBuildingWindow.GetComponent<UpgradeBuildingWindow>().SetUnit(building);
    }

    // A shop item that is a building: the shop closes and the build cursor takes the building.
    public static void StartBuildingPlacement(string buildingType)
    {
        // This runs even when no window is open, so the close sound always plays. The state is set
        // after the close because the close resets it to Initial.
        Instance.CloseOpenWindow();
        CurrentState = State.BuildingPlacement;
        // Without a BuildManager, only the state changes.
        if (GameManager.BuildManager != null) GameManager.BuildManager.StartPlacement(buildingType);
    }

    // The build cursor is done (placed or called off): the home screen is idle again.
    public static void EndBuildingPlacement()
    {
        // Resets only while placement is still the current state, so a window opened in the
        // meantime keeps its own state.
        if (CurrentState == State.BuildingPlacement) CurrentState = State.Initial;
    }

    public static void FindDefenseRaidClicked(string raidName)
    {
        // Closes the raid window, if it is the one open, before the raid starts.
        CloseRaidClicked();
        RaidSelectUtils.StartRaid(new SelectedRaid(raidName, RaidType.RAID_DEFEND, SelectedRaid.RaidMode.PVE_RAID));
    }

    public static void OnRevengeClicked(ulong playerId)
    {
        Instance.CloseOpenWindow();
        // A revenge fight has no raid name or raid type; the opponent is given by playerId.
        RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID), true, playerId);
    }

    public static void OnReplayClicked(string replayName)
    {
        Instance.CloseOpenWindow();
        ClientNet.RequestReplay(replayName);
    }

    // A reward the server granted: the chest pops up in turn with the other pop-ups; claiming it lets the next one come.
    public static void ShowReward(RewardData reward, string reason)
    {
        // reward and reason are captured by the lambda, so the window is filled only when the
        // queue reaches this action, not at the moment of the call.
        ActionQueue.QueueAction(() =>
        {
            Instance.RewardWindow.SetData(reward, reason);
            Instance.RewardWindow.OnClaim += ActionQueue.CallNextAction;
            Instance.RewardWindow.Show();
            return false;
        });
    }

    // The rate-the-app window is going: its out-tween plays, and its end (RateAppWindow.OnHideFinished) switches it off.
    public static void CloseRateMyAppWindow()
    {
        if (CurrentState == State.RateMyApp) CurrentState = State.Initial;
    }

    public static void CloseWhatsNewClicked()
    {
        if (CurrentState == State.WhatsNew) CurrentState = State.Initial;
        // Besides resetting the state, this turns the overlay off; no window is hidden and no
        // back-key entry is removed here.
        if (Instance.FullscreenOverlay != null) Instance.FullscreenOverlay.SetActive(false);
    }

    // Shows the achievements unlocked while the player was away; false when there were none.
    public static bool ProcessCachedAchievements()
    {
        // Returns false without a player or without the achievements window, and leaves the cached
        // entries untouched.
        if (GameManager.CurrentPlayer == null || Instance.AchievementUnlockedWindow == null) return false;
        var cached = GameManager.CurrentPlayer.GetCachedAchievements();
        if (cached.Count == 0) return false;
        foreach (PlayerData.CachedAchievement achievement in cached)
        {
            Instance.AchievementUnlockedWindow.QueueAchievement(achievement.key, achievement.rank);
        }
        // The returned collection is emptied once all its entries are queued: three cached
        // achievements are queued in order, and its count drops to 0.
        cached.Clear();
        return true;
    }

    // ---- building popups ----
    public static void ShowUnitInfo(Building building)
    {
        BuildUIController ui = Instance;
        // Only one building popup shows at a time, so the dig popup goes first.
        HideDigInfo();
        // The selection is kept even when no UnitInfo popup is assigned.
        ui.m_selectedUnit = building;
        if (ui.UnitInfo == null) return;
        ui.UnitInfo.gameObject.SetActive(true);
        ui.UnitInfo.SetUnit(building);
        RepositionUnitInfo();
        // a building under construction offers its speed-up purchase
        if (ui.SpeedUpButton == null) return;
        // Only a BuildJob on the building's tile counts; any other job type, or a missing
        // JobManager, gives null.
        BuildJob job = GameManager.JobManager != null ? GameManager.JobManager.GetJobAt(building.Tile) as BuildJob : null;
        // Hidden first, so a building without a build job never shows a button left over from the
        // previous selection.
        ui.SpeedUpButton.HideButton();
        if (job == null) return;
        ui.SpeedUpButton.building = building.BuildingController;
        // RushGems is truncated to int for the displayed cost.
        ui.SpeedUpButton.SetCost((int)job.RushGems());
        ui.SpeedUpButton.ShowButton();
        // a finished or cancelled build has nothing left to speed up
        job.OnJobEndDelegate += () => { if (ui.m_selectedUnit == building) ui.SpeedUpButton.HideButton(); };
    }

    public static void HideUnitInfo()
    {
        BuildUIController ui = Instance;
        // Clearing the selection also stops RepositionUnitInfo from moving the popup.
        ui.m_selectedUnit = null;
        if (ui.UnitInfo != null) ui.UnitInfo.gameObject.SetActive(false);
        if (ui.SpeedUpButton != null) ui.SpeedUpButton.HideButton();
    }

    // Keeps the popup over its building on screen.
    public static void RepositionUnitInfo()
    {
        BuildUIController ui = Instance;
        // Does nothing unless the popup, the selection and its BuildingController all exist.
        if (ui.UnitInfo != null && ui.m_selectedUnit != null && ui.m_selectedUnit.BuildingController != null)
        {
            ui.UnitInfo.transform.position = ui.m_selectedUnit.BuildingController.CenterPosition;
        }
    }

    public static void ShowUnitInfoWindow(BuildingController controller)
    {
        BuildUIController ui = Instance;
        // Read before Open, because Open calls HideUnitInfo, which clears m_selectedUnit.
        // controller is only checked for null; the window shows the selected building.
        Building unit = ui.m_selectedUnit;
        if (ui.UnitInfoWindow == null || controller == null || unit == null) return;
        // Opened without the default back-key entry; CloseUnitInfoWindow is pushed instead, so the
        // back key also plays the out animation.
        ui.Open(State.UnitInfoWindow, ui.UnitInfoWindow.gameObject, false);
        BackKeyController.PushNavigationCallback(ui.CloseUnitInfoWindow);
        ui.UnitInfoWindow.SetUnit(unit);
        ui.UnitInfoWindow.AnimateIn();
    }

    // The detail window's close (and the back key): the camera goes back and the window closes.
    private void CloseUnitInfoWindow()
    {
        // AnimateOut runs while the window is still active; CloseOpenWindow then drops any
        // back-key entries of this controller that remain on top.
        UnitInfoWindow.AnimateOut();
        CloseOpenWindow();
    }

    public static void ShowDigInfo(Job job)
    {
        BuildUIController ui = Instance;
        // The unit popup goes first, just as ShowUnitInfo hides the dig popup.
        HideUnitInfo();
        ui.m_digJob = job;
        if (ui.DigInfo == null) return;
        ui.DigInfo.gameObject.SetActive(true);
        ui.DigInfo.SetJob(job);
        RepositionDigInfo();
    }

    public static void HideDigInfo()
    {
        BuildUIController ui = Instance;
        ui.m_digJob = null;
        if (ui.DigInfo != null) ui.DigInfo.gameObject.SetActive(false);
    }

    // Keeps the dig popup over its tile.
    public static void RepositionDigInfo()
    {
        BuildUIController ui = Instance;
        if (ui.DigInfo != null && ui.m_digJob != null)
        {
            // Half a unit in x and z and one unit up from the job's position: a job at (3, 0, 4)
            // puts the popup at (3.5, 1, 4.5).
            ui.DigInfo.transform.position = ui.m_digJob.Position.ToVector3() + new Vector3(0.5f, 1f, 0.5f);
        }
    }
}
