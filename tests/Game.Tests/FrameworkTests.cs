using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// F2-F5, F7-F9: telemetry, the settings, e-mail, rate-the-app, what's-new and notifications windows, the UI helpers
// and the start-up helpers, run through the program's own scene and typed commands.
public class FrameworkTests
{
  // A command as the host runs it: then one frame.
  static void Do(string command)
  {
    Host.Execute(command);
    // One frame at the host's rate lets the command's effects show in the scene.
    Engine.Step(1f / Host.FramesPerSecond);
  }

  static void Tap(string path)
  {
    Do("tap " + path);
  }

  // The host's quit; the audio it paused starts unmuted in the next run, as a new process would.
  static void Quit()
  {
    Engine.Quit();
    AudioController.UnmuteAudio();
  }

  static bool Tracked(SynergyTrackingEventType type)
  {
    // The event type is stored as the enum's integer value in text form.
    return NimbleBridge_Tracking.Events.Any(e => e.Parameters["eventType"] == ((int)type).ToString());
  }

  static Flurry.LoggedEvent Flurried(string name)
  {
    // This is the latest event of that name, or null if none was logged.
    return Flurry.Instance.Events.LastOrDefault(e => e.Name == name);
  }

  // A new run of the program: the saved preferences are read again and the app has not logged its start yet.
  static void NewRun()
  {
    // The store is read again, as a new process would read it.
    PlayerPrefs.Reload();
    // These static flags last for the process, so they are reset by reflection. Without this,
    // Scene.Start would neither log the app start again nor decide afresh whether this is a first
    // run.
    typeof(TelemetryManager).GetField("m_loggedAppStart", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
    typeof(TelemetryManager).GetField("m_isFirstRun", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    NimbleBridge_Tracking.Events.Clear();
    Flurry.Instance.Events.Clear();
    Scene.Start();
  }

  // F2: the app start after an install, a run that ends without a pause (a crash), then a clean quit, each seen by the next run.
  [Fact]
  public void TelemetryLogsAppStartsSessionsAndAnAbnormalEnd()
  {
    // Save after DeleteAll, so the reload in NewRun reads an empty store, as on a fresh install.
    PlayerPrefs.DeleteAll();
    PlayerPrefs.Save();
    NewRun();
    Assert.True(Tracked(SynergyTrackingEventType.EVT_APPSTART_AFTERINSTALL));
    Assert.Equal("initial", Flurried("app.start").Parameters["status"]);
    Assert.NotNull(Flurried("player.session_start"));
    Tap("UI Root/HUD/MenuBar/CollapseButton");
    Assert.Equal("Menu", Flurried("ui.window.opened").Parameters["window"]);

    NewRun(); // the last run was killed: no pause, so no clean shutdown was saved
    Assert.True(Tracked(SynergyTrackingEventType.EVT_APPEND_ABNORMALLY));
    Assert.Equal("error", Flurried("app.end").Parameters["status"]);
    Assert.True(Tracked(SynergyTrackingEventType.EVT_APPSTART_NORMALLY));

    // Quitting is what records the clean end. Without it, the next run would log an abnormal end
    // again.
    Quit();
    Assert.True(Tracked(SynergyTrackingEventType.EVT_GAMEPLAY_PROGRESSION_SPGAME_QUIT));
    Assert.Equal("normal", Flurried("app.end").Parameters["status"]);
    NewRun();
    Assert.False(Tracked(SynergyTrackingEventType.EVT_APPEND_ABNORMALLY));
    Assert.Equal("normal", Flurried("app.start").Parameters["status"]);
  }

  // F3: a toggle is saved and read back by the next run; level badges leave and return; the wallpaper and ringtone end in dialogs.
  [Fact]
  public void SettingsAreSavedBadgesToggleAndInstallsEndInDialogs()
  {
    PlayerPrefs.DeleteKey("LEVEL_BADGES");
    PlayerPrefs.DeleteKey("PVE_HINTS_SETTING");
    Scene.Start();
    const string window = "UI Root/GameSettingsMenu/";
    Tap("UI Root/HUD/MenuBar/Grid/GameSettingsButton");
    Assert.True(GameSettingsWindow.WindowShowing);
    Assert.NotNull(GameObject.Find("Dungeon/Buildings/gold_mine 2 2/LevelIndicator"));

    Tap(window + "(3) Level Badges/Off");
    Assert.Null(GameObject.Find("Dungeon/Buildings/gold_mine 2 2/LevelIndicator"));
    Tap(window + "(1) PvE Hints/Off");
    Tap(window + "(1) PvE Hints/Off"); // a checked option stays checked
    // Saved here, so that the reload after quitting reads both toggles back from the store.
    PlayerPrefs.Save();

    Quit();
    PlayerPrefs.Reload();
    Scene.Start();
    Assert.False(GameSettingsWindow.LevelBadges);
    Assert.False(GameSettingsWindow.PveHints);
    Assert.Null(GameObject.Find("Dungeon/Buildings/gold_mine 2 2/LevelIndicator"));
    Tap("UI Root/HUD/MenuBar/Grid/GameSettingsButton");
    Assert.Contains("Off [checked]", Host.Look(window + "(3) Level Badges"));
    Tap(window + "(3) Level Badges/On");
    Tap(window + "(1) PvE Hints/On");
    Assert.NotNull(GameObject.Find("Dungeon/Buildings/gold_mine 2 2/LevelIndicator"));

    // These keys are cleared so both install buttons act as if nothing were installed yet.
    PlayerPrefs.DeleteKey("platform_wallpaper_installed");
    PlayerPrefs.DeleteKey("platform_ringtone_installed");
    Tap(window + "CloseButton");
    Tap("UI Root/HUD/MenuBar/Grid/GameSettingsButton");
    Tap(window + "(5) Install Wallpaper/InstallButton");
    Assert.Equal(GameSettingsWindow.PrepatchStrings["WALLPAPER_POPUP_INSTALLED"], Scene.Label("UI Root/DialogWindow/Window/TextLabel"));
    // After one install, the button stays disabled for as long as the key stays set.
    Assert.Contains("InstallButton [button disabled]", Host.Look(window + "(5) Install Wallpaper"));
    Tap("UI Root/DialogWindow/Window/YesButton");
    Tap(window + "(6) Install Ringtone/InstallButton");
    Assert.Equal(GameSettingsWindow.PrepatchStrings["RINGTONE_POPUP_INSTALLED_DEFAULT"], Scene.Label("UI Root/DialogWindow/Window/TextLabel"));
    Tap("UI Root/DialogWindow/Window/YesButton");
    // The keys are cleared again so later tests start with nothing installed.
    PlayerPrefs.DeleteKey("platform_wallpaper_installed");
    PlayerPrefs.DeleteKey("platform_ringtone_installed");
  }

  // F4: a malformed address is refused with the error label; a good one is sent and the reply closes the dialog with the gems
  // message; reopened, it closes again, and a second sign-up is refused.
  [Fact]
  public void EmailSignUpRefusesAMalformedAddressAndSendsAGoodOne()
  {
    Scene.Start();
    Tap("UI Root/HUD/MenuBar/Grid/SettingsButton");
    Tap("UI Root/SettingsMenu/EmailSignUpButton");
    Assert.Equal(StringTables.Ui["EMAIL_DIALOG_TITLE", GameManager.CoreData.email_sign_up_gem_reward_amount], Scene.Label("UI Root/EmailDialogWindow/TitleLabel"));

    // There is no dot in the domain, so the e-mail check refuses it.
    Do("type UI Root/EmailDialogWindow/EmailInput keeper@dungeon");
    Tap("UI Root/EmailDialogWindow/SubmitButton");
    Assert.Equal(StringTables.Support["FORM_EMAIL_ERROR"], Scene.Label("UI Root/EmailDialogWindow/ErrorLabel"));

    Do("type UI Root/EmailDialogWindow/EmailInput keeper@dungeon.com");
    Tap("UI Root/EmailDialogWindow/Options/DK");
    Tap("UI Root/EmailDialogWindow/SubmitButton");
    Assert.Null(GameObject.Find("UI Root/EmailDialogWindow/ErrorLabel"));
    // This allows time for the reply to arrive and close the dialog.
    Engine.Run(0.2f);
    Assert.Null(GameObject.Find("UI Root/EmailDialogWindow"));
    string gained = StringTables.CenterScreenMessage["GAINED_GEMS_FROM_EMAIL_SIGN_UP", GameManager.CoreData.email_sign_up_gem_reward_amount];
    for (int i = 0; i < 10 && Scene.Label("UI Root/CenterScreenMessage/MessageLabel") != gained; ++i) Engine.Run(1f); // after messages queued before
    Assert.Equal(gained, Scene.Label("UI Root/CenterScreenMessage/MessageLabel"));

    // reopened: a second sign-up earns nothing and says so; the close button still closes it
    uint gems = GameManager.CurrentPlayer.gems;
    Tap("UI Root/SettingsMenu/EmailSignUpButton");
    // This resubmits the address from the first sign-up. The reply refuses it and the gems stay
    // the same.
    Tap("UI Root/EmailDialogWindow/SubmitButton");
    Engine.Run(0.2f);
    Assert.Equal(StringTables.Ui["EMAIL_DIALOG_ERROR"], Scene.Label("UI Root/EmailDialogWindow/ErrorLabel"));
    Assert.Equal(gems, GameManager.CurrentPlayer.gems);
    Tap("UI Root/EmailDialogWindow/CloseButton");
    Assert.Null(GameObject.Find("UI Root/EmailDialogWindow"));
  }

  // F5: a device new to the licence agreement shows it before the login; accepted, it is recorded. Home, the rate-the-app
  // window a won raid made due comes first (Rate opens the store; F8: its out-tween plays before it closes), then what's new.
  [Fact]
  public void EulaThenRateAppThenWhatsNew()
  {
    // Queued windows from earlier tests would otherwise show before the licence agreement.
    ActionQueue.Clear();
    PlayerPrefs.DeleteKey("saw_eula");
    PlayerPrefs.DeleteKey("last_seen_whats_new");
    PlayerPrefs.DeleteKey("has_rated_app");
    // The tutorial ended ten days back, with a won raid and no suppression. This makes the
    // rate-the-app window due at home.
    PlayerPrefs.SetString("finished_tutorial_at", DateTime.Now.AddDays(-10).ToString());
    PlayerPrefs.SetInt("has_won_raid_after_delay", 1);
    PlayerPrefs.SetInt("rate_app_suppress_counter", 0);
    try
    {
      Scene.Boot();
      Engine.Run(0.3f);
      Assert.Equal(StringTables.Ui["EULA_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
      Assert.Null(GameObject.Find("UI Root/HUD"));                 // not logged in yet
      Do("back");                                                   // closed without accepting: it comes back
      Assert.Equal(StringTables.Ui["EULA_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
      Tap("UI Root/DialogWindow/Window/YesButton");
      PlayerPrefs.Reload();                                         // saved on the device
      Assert.True(PlayerPrefs.HasKey("saw_eula"));
      Engine.Run(0.5f);
      Assert.NotNull(GameObject.Find("UI Root/HUD"));
      Assert.Null(GameObject.Find("WhatsNewWindow/WindowRoot"));

      Tap("UI Root/RateMyAppWindow/RateAppWindow/RateButton");     // not yet revealed: ignored
      Assert.Equal(0, PlayerPrefs.GetInt("has_rated_app", 0));
      // Two seconds lets the in-tween finish at full scale, so the Rate button is live.
      Engine.Run(2f);
      Assert.Equal(Vector3.one, GameObject.Find("UI Root/RateMyAppWindow/RateAppWindow").transform.localScale);
      Tap("UI Root/RateMyAppWindow/RateAppWindow/RateButton");
      Assert.Equal(1, PlayerPrefs.GetInt("has_rated_app", 0));
      Assert.Equal("market://details?id=" + NimbleController.GetBundleId(), Application.OpenedUrls.Last());
      // This is part way through the out-tween, so the window is still there, but smaller.
      Engine.Run(0.2f);
      Assert.True(GameObject.Find("UI Root/RateMyAppWindow/RateAppWindow").transform.localScale.x < 1f);
      Engine.Run(0.3f);
      Assert.Null(GameObject.Find("UI Root/RateMyAppWindow"));
      // Once rated, the window is never due again.
      Assert.False(RateAppWindow.CanShowRateMyApp());

      // What's new shows only after the rate window has gone.
      Assert.Equal(StringTables.Ui[GameManager.CoreData.new_features[1].title], Scene.Label("WhatsNewWindow/WindowRoot/Grid/RightEntry1/TitleLabel"));
      Tap("WhatsNewWindow/WindowRoot/BackButton");
      Assert.Null(GameObject.Find("WhatsNewWindow/WindowRoot"));
    }
    finally
    {
      // Removed even when an assertion fails, so later tests start clean.
      foreach (string key in new[] { "saw_eula", "has_rated_app", "finished_tutorial_at", "has_won_raid_after_delay", "rate_app_suppress_counter" })
        PlayerPrefs.DeleteKey(key);
      ActionQueue.Clear();
    }
  }

  // The dialog window: a dialog asked for while one shows and another waits in the queue takes the shown one's place;
  // the queued one waits for it, then shows, and its on-closed callback runs when it is closed.
  [Fact]
  public void AQueuedDialogWaitsForTheDialogShownOverTheCurrentOne()
  {
    Scene.Start();
    ActionQueue.Clear();
    bool closed = false;
    // A dialog shown while another is on screen replaces it. A queued dialog waits for whichever
    // one is shown.
    DialogWindow.ShowModal("First", "1", new DialogWindow.DialogButtonParams("OK"));
    DialogWindow.QueueModal("Queued", "2", new DialogWindow.DialogButtonParams("OK"), null, null, true, () => closed = true);
    DialogWindow.ShowModal("Over", "3", new DialogWindow.DialogButtonParams("OK"));
    Assert.Equal("Over", Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Tap("UI Root/DialogWindow/Window/YesButton");
    Assert.Equal("Queued", Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    // Back closes the queued dialog as its buttons would, and its on-closed callback still runs.
    Do("back");
    Assert.True(closed);
    Assert.Null(GameObject.Find("UI Root/DialogWindow/Window"));
  }

  // F7: the notifications window lists the player's current messages; an expired one is left out.
  [Fact]
  public void NotificationsWindowListsCurrentMessages()
  {
    Scene.Start();
    // This end time is long past, so the message must not be listed.
    GameManager.CurrentPlayer.notifications.Add(new NotificationData.Message
    {
      uuid = "old", end_time = "2001-01-01T00:00:00Z", raw_string = new Dictionary<string, string> { { "en", "Gone" } }
    });
    GameManager.CurrentPlayer.notifications.Add(new NotificationData.Message
    {
      uuid = "tournament", icon_id = "icon_tournament", string_id = "EMAIL_DIALOG_TITLE", string_params = new[] { "7" }
    });
    Tap("UI Root/HUD/NotificationsHudButton");
    Assert.Equal("Welcome back, Keeper! Your gold mine is digging.", Scene.Label("UI Root/NotificationsWindow/Grid/welcome-1/Text"));
    // string_id and string_params are formatted through the same UI string table.
    Assert.Equal(StringTables.Ui["EMAIL_DIALOG_TITLE", "7"], Scene.Label("UI Root/NotificationsWindow/Grid/tournament/Text"));
    Assert.Null(GameObject.Find("UI Root/NotificationsWindow/Grid/old"));
  }

  // F9: the start records when the tutorial was finished, and quitting destroys the network cleanup object, which shuts the client down.
  [Fact]
  public void StartUpHelpersRecordTutorialEndAndShutTheNetworkDown()
  {
    PlayerPrefs.DeleteKey("finished_tutorial_at");
    Scene.Start();
    Assert.True(InstallationDialogsController.ShowInstallationDialogs);
    // The recorded time must be within a minute of now, so it was written by this start.
    Assert.True(DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("finished_tutorial_at")) < TimeSpan.FromMinutes(1));

    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
    // The quit command goes through the host's own loop. Its output is thrown away.
    Host.Run(new System.IO.StringReader("quit\n"), System.IO.TextWriter.Null);
    Assert.Null(GameObject.Find("Network Cleanup"));
    Assert.IsType<LoginState>(GameStateMachine.GameState); // the client was shut down: build mode lost its connection
    PlayerPrefs.DeleteKey("finished_tutorial_at");
  }

  // F8: the drop-down fills, selects, reports and flips its arrow; a held button repeats faster; double align takes x and y from two transforms.
  [Fact]
  public void DropDownClickAndHoldAndDoubleAlignDoTheirWork()
  {
    Scene.Start();
    GameObject root = new GameObject("HelperWindow");
    // A component added to an inactive object gets no Awake or OnEnable until the object is
    // activated. This lets the fields below be set first.
    root.SetActive(false);
    DropDownControl control = root.AddComponent<DropDownControl>();
    control.DropDown = new GameObject("PopupList").AddComponent<UIPopupList>();
    control.DropDown.transform.parent = root.transform;
    control.DropDown.eventReceiver = root;
    control.DropDownArrowIcon = new GameObject("Arrow").AddComponent<UISprite>();
    control.DropDownArrowIcon.transform.parent = root.transform;
    control.OpenCloseButton = new GameObject("OpenClose");
    string reported = null;
    control.OnSelectionChangeDelegate += s => reported = s;
    // The control's start-up runs only now, with its drop-down, arrow and button already wired.
    root.SetActive(true);
    // Setting a selection reports it through the delegate as well.
    control.PopulateList(new List<string> { "gold", "stone" }, "stone");
    Assert.Equal("stone", control.GetSelection());
    Assert.Equal("stone", reported);
    Assert.True(control.OpenCloseButton.activeSelf);
    // The same message the popup list sends to its receiver when clicked.
    root.SendMessage("OnDropDownClick");
    // While the list is open, the arrow is flipped by a negative y scale.
    Assert.True(control.DropDownArrowIcon.transform.localScale.y < 0f);
    Tap("HelperWindow/Drop-down List/gold");
    Assert.Equal("gold", reported);
    Assert.False(control.DropDown.isOpen);
    Assert.True(control.DropDownArrowIcon.transform.localScale.y > 0f);
    // With a single item there is nothing to choose, so the open/close button is hidden.
    control.PopulateList(new List<string> { "mana" });
    Assert.False(control.OpenCloseButton.activeSelf);

    ClickAndHold hold = root.AddComponent<ClickAndHold>();
    var button = new ClickAndHold.ActionButton { Collider = root.AddComponent<BoxCollider>(), ButtonFunction = ClickAndHold.ActionButton.Functionality.INCREMENT };
    int increments = 0;
    ClickAndHold.ActionButton.ActionHandler = f => { if (f == ClickAndHold.ActionButton.Functionality.INCREMENT) increments++; };
    hold.DoPress(button);
    hold.DoRelease();
    Assert.Equal(1, increments); // a tap acts once
    hold.DoPress(button);
    // Worked count: the interval goes 0.4, then 0.4 / 1.8 ≈ 0.22, then ≈ 0.12, then the 0.1 floor.
    // The next repeat would come at 1.04 s, past the one second run.
    Engine.Run(1f); // after 0.1 s, then every 0.4 s shortened 1.8 times down to 0.1 s: 0.1, 0.5, 0.72, 0.84, 0.94
    hold.DoRelease();
    // The press acts once at once, and the five repeats above make six.
    Assert.Equal(6, increments);

    DoubleAlign align = new GameObject("Aligned").AddComponent<DoubleAlign>();
    align.HorizontalAlign = new GameObject("H").transform;
    align.HorizontalAlign.position = new Vector3(3f, 9f, 0f);
    align.VerticalAlign = new GameObject("V").transform;
    align.VerticalAlign.position = new Vector3(8f, 5f, 0f);
    align.Offset = new Vector3(1f, 2f, 7f);
    // One frame, so the alignment's per-frame update runs once.
    Engine.Run(1f / 30f);
    // x comes from H (3 + 1) and y from V (5 + 2). z stays 0 even though the offset's z is 7.
    Assert.Equal(new Vector3(4f, 7f, 0f), align.transform.position);
    ClickAndHold.ActionButton.ActionHandler = null;
  }

  // The e-mail check: a name, an @, a domain with a dot and a 2+ letter ending.
  [Theory]
  [InlineData("keeper@dungeon.com", true)]
  [InlineData("first.last+dk@mail.example.co.uk", true)]
  [InlineData("keeper@dungeon", false)]
  [InlineData("keeper.dungeon.com", false)]
  [InlineData("kee per@dungeon.com", false)]
  [InlineData("keeper@dungeon.c", false)]
  public void EmailAddressCheck(string address, bool valid)
  {
    Assert.Equal(valid, DKConsts.c_EMAIL_REGEX.IsMatch(address));
  }

  // Resource sources are folded into a few telemetry names (the first matching prefix wins), others pass unchanged.
  [Theory]
  [InlineData("stolen_from_123", "pvp")]
  [InlineData("achievement_first_raid", "achievement")]
  [InlineData("SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN", "premium")]
  [InlineData("SCOREBOARD_RESOURCE_BONUS_DAILY_RAID_3", "daily_raid_bonus")]
  [InlineData("daily_raid_reward", "daily_raid")]
  [InlineData("item_imp", "imp")]
  [InlineData("email_sign_up", "email_sign_up")]
  public void GoldSourcesAreSanitized(string source, string sanitized)
  {
    // Cleared first, so Last() is the event from this call.
    Flurry.Instance.Events.Clear();
    TelemetryManager.LogGoldGained(10, source);
    Assert.Equal("player.gold_gained." + sanitized, Flurry.Instance.Events.Last().Name);
    // The sanitized name only groups events. The raw source is still sent as a parameter.
    Assert.Equal(source, Flurry.Instance.Events.Last().Parameters["source"]);
  }

  // The rate-the-app window waits for the delay after the tutorial, a won raid, no decision and no suppression.
  [Fact]
  public void RateAppNeedsTheDelayAWinAndNoDecision()
  {
    Scene.Start();
    string[] keys = { "finished_tutorial_at", "has_won_raid_after_delay", "rate_app_suppress_counter", "has_declined_rate_app" };
    try
    {
      // One day short of the delay: not yet passed.
      PlayerPrefs.SetString("finished_tutorial_at", DateTime.Now.AddDays(-(GameManager.CoreData.days_to_delay_rate_my_app - 1)).ToString());
      PlayerPrefs.SetInt("has_won_raid_after_delay", 1);
      PlayerPrefs.SetInt("rate_app_suppress_counter", 0);
      Assert.False(RateAppWindow.DelayHasPassed());
      // Exactly the delay counts as passed.
      PlayerPrefs.SetString("finished_tutorial_at", DateTime.Now.AddDays(-GameManager.CoreData.days_to_delay_rate_my_app).ToString());
      Assert.True(RateAppWindow.CanShowRateMyApp());
      // Any nonzero suppress counter holds the window back.
      PlayerPrefs.SetInt("rate_app_suppress_counter", 3);
      Assert.False(RateAppWindow.CanShowRateMyApp());
      PlayerPrefs.SetInt("rate_app_suppress_counter", 0);
      PlayerPrefs.SetInt("has_declined_rate_app", 1);
      Assert.False(RateAppWindow.CanShowRateMyApp());
    }
    finally
    {
      foreach (string key in keys) PlayerPrefs.DeleteKey(key);
    }
  }

  // Notification texts: the player's language, else English; start and end times read once from their text.
  [Fact]
  public void NotificationMessageFallsBackToEnglishAndParsesItsTimes()
  {
    var message = new NotificationData.Message
    {
      start_time = "2026-01-01T00:00:00Z",
      raw_string = new Dictionary<string, string> { { "fr", "Bonjour" }, { "en", "Hello" } }
    };
    Assert.Equal("Hello", message.GetLocalizedRawString());
    // The start time is parsed from its text on the first call and kept.
    Assert.Equal(new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), message.GetStartTimeMS());
    message.start_time = "2030-01-01T00:00:00Z";
    // Changing the text afterwards leaves the kept value unchanged.
    Assert.Equal(new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), message.GetStartTimeMS());
    // A message with no end time reports 0.
    Assert.Equal(0, message.GetEndTimeMS());
    message.raw_string = new Dictionary<string, string> { { "fr", "Bonjour" } };
    // The player's language is not French (English was picked above), and with no English entry
    // there is no fallback, so the result is null.
    Assert.Null(message.GetLocalizedRawString());
  }

  // The launch URL's referrer and content; the Swrve anonymous id is marked done once.
  [Fact]
  public void ReferrerUrlIsParsedAndSwrveAnonymousIdIsMarkedDone()
  {
    string referrer = "", content = "";
    // The two keys are found anywhere in the query. The x=1 between them is ignored.
    TelemetryManager.ParseRefferURL("dk://open?URL_REF=facebook&x=1&URL_CONTENT=promo_gems", ref referrer, ref content);
    Assert.Equal("facebook", referrer);
    Assert.Equal("promo_gems", content);

    PlayerPrefs.DeleteKey("swrve_anon_ident");
    SwrveLight.MarkAnonComplete();
    Assert.Equal("done", PlayerPrefs.GetString("swrve_anon_ident"));
  }
}
