/*
 * Finishes the framework part of the UI built by BuildScene. It creates telemetry, network-cleanup
 * and installation-dialog objects. It then fills in the game-settings, achievements,
 * settings-menu, rate-the-app, what's-new and notifications windows, finding some of them under
 * the UI root by their names. Two static handlers are subscribed: one logs telemetry when the
 * login delivers the player, and one queues the home-screen pop-ups when player data is set. They
 * reach the scene through the static fields kept here.
 */
using System.Collections;
using UnityEngine;

// The framework's scene objects: telemetry, the start-up helpers, the game-settings, e-mail, rate-the-app,
// what's-new and notifications windows.
public static partial class Program
{
  /// <summary>
  /// Held statically for the event handlers, which test them with Unity's object-to-bool check and
  /// do nothing once the objects are destroyed.
  /// </summary>
  static TelemetryManager s_telemetry;
  static GameObject s_rateMyApp;

  static partial void BuildFrameworkScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs)
  {
    s_telemetry = new GameObject("TelemetryManager").AddComponent<TelemetryManager>();
    NetworkCleanup.CreateIfNeeded();
    new GameObject("InstallationDialogsController").AddComponent<InstallationDialogsController>();

    // Find looks for the exact child names BuildScene gave these windows. If one of them is
    // renamed, Find returns null and this line throws.
    GameSettings(uiRoot.transform.Find("GameSettingsMenu").gameObject);
    Achievements(uiRoot.transform.Find("AchievementsWindow").gameObject, prefabs);
    GameObject email = EmailDialog(uiRoot);
    // the main menu's sign-up button opens the e-mail dialog (its requests name the source MAIN_MENU)
    GameObject settings = uiRoot.transform.Find("SettingsMenu").gameObject;
    // The sign-up button activates the e-mail dialog (state true), while the close button
    // deactivates the settings menu itself (state false).
    Activate(settings, "EmailSignUpButton", email, true);
    Activate(settings, "CloseButton", settings, false);

    s_rateMyApp = ui.RateMyAppWindow;
    RateApp(ui.RateMyAppWindow);
    WhatsNew(uiRoot, prefabs);
    Notifications(ui.NotificationsWindow);

    // Removing before adding keeps one subscription when BuildScene runs more than once, as the
    // tests do.
    ClientNet.OnPlayerReceived -= OnLoginTelemetry;
    ClientNet.OnPlayerReceived += OnLoginTelemetry;
    GameManager.PlayerDataSet -= OnPlayerHome;
    GameManager.PlayerDataSet += OnPlayerHome;
  }

  // The login's player: the app has started; once the dungeon is built, the session's start is logged.
  static void OnLoginTelemetry(PlayerData player)
  {
    // Only a player received during LoginState counts as an app start; later player updates are
    // ignored.
    if (!(GameStateMachine.GameState is LoginState) || !s_telemetry) return;
    TelemetryManager.LogAppStart();
    s_telemetry.StartCoroutine(LogSessionStart());
  }

  static IEnumerator LogSessionStart()
  {
    // Waiting to the end of the frame lets the frame's other work set up the dungeon.
    // Login-complete is logged only if GameManager.Layout exists by then, and is otherwise
    // skipped.
    yield return new WaitForEndOfFrame();
    if (GameManager.Layout != null) TelemetryManager.LogLoginComplete();
  }

  // Each time the player arrives home, the pop-ups wait their turn in the action queue: the rate-the-app prompt a won
  // raid made due first, then what's new.
  static void OnPlayerHome()
  {
    if (GameManager.CurrentPlayer == null || !s_rateMyApp) return;
    // The rate prompt is queued only when RateAppWindow allows it; the what's-new check follows
    // either way.
    if (RateAppWindow.CanShowRateMyApp()) ActionQueue.QueueAction(OpenRateMyApp);
    WhatsNewWindow.Instance.ShowWindowIfNeeded();
  }

  static bool OpenRateMyApp()
  {
    s_rateMyApp.SetActive(true);
    return false;
  }

  /// NGUI's UIButtonActivate: a button that shows (or hides) target.
  static GameObject Activate(GameObject parent, string name, GameObject target, bool state)
  {
    GameObject go = Child(parent, name);
    go.AddComponent<UIButton>();
    UIButtonActivate activate = go.AddComponent<UIButtonActivate>();
    activate.target = target;
    activate.state = state;
    return go;
  }

  /// Two check boxes, Off and On, of one group; the On box reports its state to the window.
  static UICheckbox[] OffOn(GameObject parent, string name, GameObject window, string functionName)
  {
    GameObject row = Child(parent, name);
    // The label is the name after its first space: "(1) PvE Hints" gives "PvE Hints". With no
    // space, IndexOf returns -1 and the whole name is used.
    Label(row, "Label").text = name.Substring(name.IndexOf(' ') + 1);
    UICheckbox[] boxes = new UICheckbox[2];
    for (int i = 0; i < 2; ++i)
    {
      // Both boxes share the row as their radio root, so checking one unchecks the other. Only the
      // On box (index 1) gets a receiver and handler name.
      UICheckbox box = Child(row, i == 0 ? "Off" : "On").AddComponent<UICheckbox>();
      box.radioButtonRoot = row.transform;
      box.functionName = i == 1 ? functionName : "";
      box.eventReceiver = i == 1 ? window : null;
      boxes[i] = box;
    }
    return boxes;
  }

  static void GameSettings(GameObject window)
  {
    GameSettingsWindow settings = window.AddComponent<GameSettingsWindow>();
    settings.PVEHintsButtons = OffOn(window, "(1) PvE Hints", window, "OnPVEHintsActivate");
    settings.PushNotificationButtons = OffOn(window, "(2) Push Notifications", window, "OnPushNotificationsActivate");
    // The Off box's parent is the whole row, so the window can show or hide the push-notification
    // option as a unit.
    settings.PushNotificationItem = settings.PushNotificationButtons[0].transform.parent.gameObject;
    settings.LevelBadgeButtons = OffOn(window, "(3) Level Badges", window, "OnLevelBadgeActivate");
    settings.ShowRaidBoostButtons = OffOn(window, "(4) Raid Boosts", window, "OnShowRaidBoostsActivate");
    GameObject wallpaper = Child(window, "(5) Install Wallpaper");
    Label(wallpaper, "Title").text = "Wallpaper";
    GameObject button = Message(wallpaper, "InstallButton", window, "OnInstallWallpaper");
    Label(button, "Label");
    settings.InstallWallpaperButton = button.GetComponent<UIButton>();
    GameObject ringtone = Child(window, "(6) Install Ringtone");
    settings.RingtoneTitle = Label(ringtone, "Title");
    button = Message(ringtone, "InstallButton", window, "OnInstallRingtone");
    Label(button, "Label");
    settings.InstallRingtoneButton = button.GetComponent<UIButton>();
    settings.SoundSettingsAnchor = Child(window, "SoundSettingsAnchor");
    // The close button deactivates the settings window itself.
    Activate(window, "CloseButton", window, false);
  }

  /// The menu's achievements window: title, ranks earned, a row per achievement, close.
  static void Achievements(GameObject window, GameObject prefabs)
  {
    AchievementsWindow achievements = window.AddComponent<AchievementsWindow>();
    Label(window, "TitleLabel").text = StringTables.Ui["ACHIEVEMENTS_TITLE"];
    achievements.EarnedLabel = Label(window, "EarnedLabel");
    achievements.Grid = Child(window, "Grid").AddComponent<UIGrid>();
    achievements.Grid.arrangement = UIGrid.Arrangement.Vertical;
    achievements.ItemPrefab = ListItem(prefabs, "AchievementListItem");
    Message(window, "CloseButton", window, "OnCloseClicked");
  }

  static GameObject EmailDialog(GameObject uiRoot)
  {
    GameObject go = Hidden(uiRoot, "EmailDialogWindow");
    EmailDialogWindow dialog = go.AddComponent<EmailDialogWindow>();
    dialog.TitleLabel = Label(go, "TitleLabel");
    dialog.EmailInput = Child(go, "EmailInput").AddComponent<UIInput>();
    Label(dialog.EmailInput.gameObject, "Label");
    dialog.ErrorLabel = Label(go, "ErrorLabel");
    // The error label starts hidden.
    dialog.ErrorLabel.gameObject.SetActive(false);
    GameObject options = Child(go, "Options");
    string[] names = { "Both", "DK", "EA" };
    for (int i = 0; i < names.Length; ++i)
    {
      UICheckbox box = Child(options, names[i]).AddComponent<UICheckbox>();
      box.radioButtonRoot = options.transform;
      // The three options form one radio group, and "Both" starts checked. Each box sends its name
      // plus "Checked" to the dialog, for example "DKChecked".
      box.isChecked = i == 0;
      box.eventReceiver = go;
      box.functionName = names[i] + "Checked";
    }
    Message(go, "SubmitButton", go, "SubmitClicked");
    Message(go, "CloseButton", go, "OnCloseButtonClicked");
    return go;
  }

  /// The rate-the-app pop-up: the window inside its holder scales in (group 1) and out (group 2).
  static void RateApp(GameObject holder)
  {
    GameObject go = Child(holder, "RateAppWindow");
    RateAppWindow window = go.AddComponent<RateAppWindow>();
    // These group numbers must match the Scale calls below. Group 1 grows the window from zero to
    // full size and calls OnRevealFinished; group 2 shrinks it back and calls OnHideFinished.
    window.TweenGroupIn = 1;
    window.TweenGroupOut = 2;
    window.AndroidAnchor = Child(go, "AndroidAnchor");
    window.IOSAnchor = Child(go, "IOSAnchor");
    window.AndroidImage = Child(go, "AndroidImage").AddComponent<UITexture>();
    window.IOSImage = Child(go, "IOSImage").AddComponent<UITexture>();
    Scale(go, 1, Vector3.zero, Vector3.one, "OnRevealFinished");
    Scale(go, 2, Vector3.one, Vector3.zero, "OnHideFinished");
    Message(go, "RateButton", go, "OnRateClicked");
    Message(go, "NoButton", go, "OnNoClicked");
    Message(go, "LaterButton", go, "OnLaterClicked");
    Message(go, "CloseButton", go, "OnCloseButtonClicked");
  }

  /// <summary>
  /// Each tween lasts 0.4 s and is added disabled, so it does not play when the scene is built and
  /// runs only once it is enabled.
  /// </summary>
  static void Scale(GameObject go, int group, Vector3 from, Vector3 to, string callWhenFinished)
  {
    TweenScale tween = go.AddComponent<TweenScale>();
    tween.tweenGroup = group;
    tween.from = from;
    tween.to = to;
    tween.duration = 0.4f;
    tween.eventReceiver = go;
    tween.callWhenFinished = callWhenFinished;
    tween.enabled = false;
  }

  static void WhatsNew(GameObject uiRoot, GameObject prefabs)
  {
    WhatsNewWindow window = Child(uiRoot, "WhatsNewWindow").AddComponent<WhatsNewWindow>();
    // Only the inner WindowRoot is hidden; the WhatsNewWindow object stays active and receives the
    // back button's message.
    window.WindowRoot = Hidden(window.gameObject, "WindowRoot");
    window.NothingNewLabel = Label(window.WindowRoot, "NothingNewLabel");
    window.GridRoot = Child(window.WindowRoot, "Grid").AddComponent<UIGrid>();
    // Both entry templates live under the inactive prefabs holder, so the templates themselves
    // never show.
    window.LeftTemplate = WhatsNewEntry(prefabs, "LeftEntry");
    window.RightTemplate = WhatsNewEntry(prefabs, "RightEntry");
    Message(window.WindowRoot, "BackButton", window.gameObject, "OnBackButtonClicked");
  }

  static WhatsNewWindowEntry WhatsNewEntry(GameObject prefabs, string name)
  {
    WhatsNewWindowEntry entry = Child(prefabs, name).AddComponent<WhatsNewWindowEntry>();
    entry.Icon = Child(entry.gameObject, "Icon").AddComponent<UISprite>();
    entry.TitleLabel = Label(entry.gameObject, "TitleLabel");
    entry.DescriptionLabel = Label(entry.gameObject, "DescriptionLabel");
    return entry;
  }

  static void Notifications(GameObject window)
  {
    NotificationsWindow notifications = window.AddComponent<NotificationsWindow>();
    notifications.Grid = Child(window, "Grid").AddComponent<UIGrid>();
    // The template is a hidden child of the window, with an icon sprite and a text label.
    notifications.EntryTemplate = Child(window, "EntryTemplate");
    notifications.EntryTemplate.SetActive(false);
    Child(notifications.EntryTemplate, "Icon").AddComponent<UISprite>();
    Label(notifications.EntryTemplate, "Text");
  }
}
