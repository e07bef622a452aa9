using System;
using System.Reflection;
using UnityEngine;

// The start: Unity would load a scene and call the scripts; here the scene is built in code
// (BuildScene, which the tests call too), the game logs in, and the typed-command host plays the device.
public static partial class Program
{
  public static int Main(string[] args)
  {
    BuildScene();
    Host.Run(Console.In, Console.Out);
    return 0;
  }

  /// Builds the home scene inside the engine's scene loader, then starts the login.
  public static void BuildScene()
  {
    Engine.LoadScene(() =>
    {
      new GameObject("GameManager", typeof(GameManager));
      AudioController audio = new GameObject("AudioController").AddComponent<AudioController>();
      FillAudioEvents(audio);

      // the prefabs the game instantiates: held outside the scene, so never shown themselves
      GameObject prefabs = new GameObject("Prefabs");
      prefabs.SetActive(false);

      GameObject uiRoot = new GameObject("UI Root");
      uiRoot.AddComponent<Camera>();
      uiRoot.AddComponent<UICamera>();

      // the HUD belongs to build mode: it shows once the login has brought the player home
      GameObject hud = Child(uiRoot, "HUD");
      hud.SetActive(false);
      s_hud = hud;
      s_playerInfo = Child(hud, "PlayerNameAndLevel").AddComponent<NameAndLevelDisplay>();
      s_playerInfo.NameGroup = Child(s_playerInfo.gameObject, "NameGroup");
      s_playerInfo.UnitName = Child(s_playerInfo.NameGroup, "NameLabel").AddComponent<UILabel>();
      s_playerInfo.LevelGroup = Child(s_playerInfo.gameObject, "LevelGroup");
      s_playerInfo.UnitLevel = Child(s_playerInfo.LevelGroup, "LevelLabel").AddComponent<UILabel>();
      Meter<ResourceMeter>(hud, "GoldMeter", ResourceMeter.Resource.Gold);
      Meter<ResourceMeter>(hud, "StoneMeter", ResourceMeter.Resource.Stone);
      Meter<ResourceMeter>(hud, "GemsMeter", ResourceMeter.Resource.Gems);
      Meter<ResourceMeter>(hud, "DreadstonesMeter", ResourceMeter.Resource.Dreadstones);
      ManaMeter mana = Meter<ManaMeter>(hud, "ManaMeter", ResourceMeter.Resource.Mana);
      mana.PurchaseButton = Message(mana.gameObject, "PurchaseButton", mana.gameObject, "OnPurchaseResourcesClicked");
      mana.PurchaseButton.SetActive(false);
      mana.PurchaseButtonTimeoutS = 5f;
      mana.EmptyIconTint = new Color(0.5f, 0.5f, 0.5f, 1f);

      Button<ShopButton>(hud, "ShopButton");
      GameObject raidButton = Button<RaidButton>(hud, "RaidButton").gameObject;
      hud.AddComponent<RaidButtonVisibility>().RaidButton = raidButton;
      Button<QuestButton>(hud, "QuestButton");
      Button<SummonButton>(hud, "SummonButton");
      Button<UpgradesButton>(hud, "UpgradesButton");
      Button<SlotMachineButton>(hud, "SlotMachineButton");
      Button<MoveButton>(hud, "MoveButton");
      Button<GuildButton>(hud, "GuildButton");
      NotificationsHudButton notifications = Button<NotificationsHudButton>(hud, "NotificationsHudButton");
      GameObject badge = Child(notifications.gameObject, "Badge");
      badge.AddComponent<UISprite>().spriteName = "badge";
      Set(notifications, "m_badge", badge);

      MenuBar(hud);
      MenuUIController menus = Child(uiRoot, "MenuUIController").AddComponent<MenuUIController>();
      menus.SettingsMenu = Hidden(uiRoot, "SettingsMenu");
      menus.GameSettingsMenu = Hidden(uiRoot, "GameSettingsMenu");
      menus.AchievementsWindow = Hidden(uiRoot, "AchievementsWindow");
      menus.DreadstoneConversionWindow = Hidden(uiRoot, "DreadstoneConversionWindow");
      menus.ReplayWindow = Hidden(uiRoot, "ReplayWindow");

      PanelManager panels = uiRoot.AddComponent<PanelManager>();
      panels.TimerPanel = Child(uiRoot, "TimerPanel");
      panels.HelpDialogPanel = Child(uiRoot, "HelpDialogPanel");
      Child(uiRoot, "HelpDialogController").AddComponent<HelpDialogController>();
      Resources.Add("UI/Help Dialog", HelpDialogPrefab(prefabs));
      Dialog(uiRoot);

      BuildUIController ui = Child(uiRoot, "BuildUIController").AddComponent<BuildUIController>();
      ui.FullscreenOverlay = Hidden(uiRoot, "FullscreenOverlay");
      ui.UnlocksWindow = Hidden(uiRoot, "UnlocksWindow");
      ui.RateMyAppWindow = Hidden(uiRoot, "RateMyAppWindow");
      ui.ShopWindow = Shop(uiRoot, prefabs);
      ui.RaidWindow = Hidden(uiRoot, "RaidWindow");
      ui.ChallengeWindow = Hidden(uiRoot, "ChallengeWindow");
      ui.ImmortalsWindow = Hidden(uiRoot, "ImmortalsWindow");
      ui.SummonWindow = Hidden(uiRoot, "SummonWindow");
      ui.SummonWindow.AddComponent<SummonWindow>();
      ui.QuestWindow = Hidden(uiRoot, "QuestWindow");
      ui.UpgradesWindow = Hidden(uiRoot, "UpgradesWindow");
      ui.NotificationsWindow = Hidden(uiRoot, "NotificationsWindow");
      ui.GuildWindow = Hidden(uiRoot, "GuildWindow");
      ui.RearmAllWindow = Hidden(uiRoot, "RearmAllWindow");
      ui.LibraryWindow = Hidden(uiRoot, "LibraryWindow");
      ui.TrainingRoomWindow = Hidden(uiRoot, "TrainingRoomWindow");
      ui.WithdrawTroopsWindow = Hidden(uiRoot, "WithdrawTroopsWindow");
      ui.BolsterWindow = Hidden(uiRoot, "BolsterWindow");
      ui.UpgradeBuildingWindow = Hidden(uiRoot, "UpgradeBuildingWindow");
      // the dungeon's pop-ups: blank and hidden until build mode builds the dungeon with its own (DungeonScene)
      ui.UnitInfo = Hidden(uiRoot, "UnitInfo").AddComponent<UnitInfo>();
      ui.UnitInfoWindow = Hidden(uiRoot, "UnitInfoWindow").AddComponent<UnitInfoWindow>();
      ui.DigInfo = Hidden(uiRoot, "DigInfo").AddComponent<DigInfo>();
      ui.AchievementUnlockedWindow = Hidden(uiRoot, "AchievementUnlockedWindow").AddComponent<AchievementUnlockedWindow>();
      // the HUD's windows whose code names no close of its own close through BuildUIController, as the back key does
      foreach (GameObject window in new[] { ui.ShopWindow.gameObject, ui.SummonWindow, ui.QuestWindow, ui.UpgradesWindow, ui.NotificationsWindow })
        Message(window, "CloseButton", ui.gameObject, "CloseOpenWindow");

      // each area's windows and controllers, in src/Scene/Program.<Area>.cs
      BuildShopScene(uiRoot, ui, prefabs);
      BuildRaidScene(uiRoot, ui, prefabs);
      BuildGuildScene(uiRoot, ui, prefabs);
      BuildFrameworkScene(uiRoot, ui, prefabs);
      BuildScoreboardScene(uiRoot, ui, prefabs);
    });
    GameStateMachine.GameState = new LoginState(false);
    // after LoginState's own handler, which enters build mode
    ClientNet.OnPlayerReceived -= ShowHud;
    ClientNet.OnPlayerReceived += ShowHud;
  }

  static partial void BuildShopScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs);
  static partial void BuildRaidScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs);
  static partial void BuildGuildScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs);
  static partial void BuildFrameworkScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs);
  static partial void BuildScoreboardScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs);

  static GameObject s_hud;

  static NameAndLevelDisplay s_playerInfo;

  static void ShowHud(PlayerData player)
  {
    if (s_hud && (GameStateMachine.GameState is BuildModeState || GameStateMachine.GameState is SyncState)) s_hud.SetActive(true);
    // the HUD's name plate: the player's dungeon and level
    s_playerInfo.UnitName.text = player.dungeon_name;
    s_playerInfo.UnitLevel.text = player.Level.ToString();
    s_playerInfo.Refresh();
  }

  /// A button the scene wires to a handler by name (NGUI's UIButtonMessage); a tap on it clicks (UIButtonAudioEvent).
  internal static GameObject Message(GameObject parent, string name, GameObject target, string functionName)
  {
    GameObject go = Child(parent, name);
    go.AddComponent<UIButton>();
    go.AddComponent<UIButtonAudioEvent>();
    UIButtonMessage message = go.AddComponent<UIButtonMessage>();
    message.target = target != null ? target : go;
    message.functionName = functionName;
    return go;
  }

  static UILabel Label(GameObject parent, string name)
  {
    return Widget<UILabel>(parent, name);
  }

  /// The modal dialog: hidden until a dialog is asked for.
  static void Dialog(GameObject uiRoot)
  {
    DialogWindow dialog = Child(uiRoot, "DialogWindow").AddComponent<DialogWindow>();
    GameObject window = dialog.WindowRoot = Hidden(dialog.gameObject, "Window");
    dialog.Background = Child(window, "Background");
    dialog.Background.AddComponent<UISprite>().spriteName = "dim";
    dialog.CornerImage = Child(window, "CornerImage").AddComponent<UISprite>();
    dialog.TitleLabel = Label(window, "TitleLabel");
    dialog.TextLabel = Label(window, "TextLabel");
    GameObject yes = Message(window, "YesButton", dialog.gameObject, "OnYesClicked");
    yes.AddComponent<UISprite>();
    dialog.YesButton = yes.GetComponent<UIButton>();
    dialog.YesLabel = Label(yes, "Label");
    dialog.YesIcon = Child(yes, "Icon").AddComponent<UISprite>();
    GameObject no = Message(window, "NoButton", dialog.gameObject, "OnNoClicked");
    no.AddComponent<UISprite>();
    dialog.NoButton = no.GetComponent<UIButton>();
    dialog.NoLabel = Label(no, "Label");
    dialog.CloseButton = Message(window, "CloseButton", dialog.gameObject, "OnCloseClicked");
  }

  /// The resource help pop-up that HelpDialogController instantiates from Resources.
  static GameObject HelpDialogPrefab(GameObject prefabs)
  {
    HelpDialog dialog = Child(prefabs, "Help Dialog").AddComponent<HelpDialog>();
    GameObject go = dialog.gameObject;
    dialog.TitleLabel = Label(go, "TitleLabel");
    dialog.DripRateLabel = Label(go, "DripRateLabel");
    dialog.DripRateValue = Label(go, "DripRateValue");
    dialog.MaxStorageLabel = Label(go, "MaxStorageLabel");
    dialog.MaxStorageValue = Label(go, "MaxStorageValue");
    dialog.DescriptionLabel = Label(go, "DescriptionLabel");
    dialog.ArrowFillAnchor = Child(go, "ArrowFill").AddComponent<UIAnchor>();
    return go;
  }

  /// The menu bar: collapsed at the side, slides in with its items when opened.
  static void MenuBar(GameObject hud)
  {
    GameObject go = Child(hud, "MenuBar");
    MenuBar bar = go.AddComponent<MenuBar>();
    Vector3 collapsed = new Vector3(-400f, 0f, 0f);
    go.transform.localPosition = collapsed;
    bar.PositionTweenIn = Slide(go, collapsed, Vector3.zero);
    bar.PositionTweenOut = Slide(go, Vector3.zero, collapsed);
    bar.CollapseButton = Message(go, "CollapseButton", go, "ToggleCollapsed");
    bar.CollapseButtonIcon = Child(bar.CollapseButton, "Icon").AddComponent<UISprite>();
    bar.CollapseButtonIcon.spriteName = "menu_arrow";
    bar.Grid = Child(go, "Grid").AddComponent<UIGrid>();
    GameObject items = bar.Grid.gameObject;
    Message(items, "SettingsButton", go, "OnMenuClicked");
    Message(items, "GameSettingsButton", go, "OnGameMenuClicked");
    Message(items, "AchievementsButton", go, "OnAchievementsClicked");
    Message(items, "ConversionButton", go, "OnConversionClicked");
    Message(items, "UpgradesButton", go, "OnAvailableUpgradesClicked");
    bar.GooglePlayOnlyButtons = Child(items, "GooglePlayOnlyButtons");
    Message(bar.GooglePlayOnlyButtons, "LeaderboardButton", go, "OnGooglePlayLeaderboardClicked");
    Message(bar.GooglePlayOnlyButtons, "GooglePlayAchievementsButton", go, "OnGooglePlayAchievementsClicked");
  }

  static TweenPosition Slide(GameObject go, Vector3 from, Vector3 to)
  {
    TweenPosition tween = go.AddComponent<TweenPosition>();
    tween.from = from;
    tween.to = to;
    tween.duration = 0.3f;
    tween.eventReceiver = go;
    tween.callWhenFinished = "OnPositionTweenFinished";
    tween.enabled = false;
    return tween;
  }

  /// A meter of the raid HUD's possible trophies: the trophies a PvP raid wins or loses (it hides its group elsewhere).
  internal static void TrophyMeter(GameObject parent, string name, RaidTrophyMeter.TrophyMeterType type)
  {
    RaidTrophyMeter meter = Child(parent, name).AddComponent<RaidTrophyMeter>();
    meter.TrophyType = type;
    meter.Label = Label(meter.gameObject, "Label");
    meter.TrophyValue = Label(meter.gameObject, "TrophyValue");
  }

  static ShopWindow Shop(GameObject uiRoot, GameObject prefabs)
  {
    GameObject window = Hidden(uiRoot, "ShopWindow");
    ShopWindow shop = window.AddComponent<ShopWindow>();
    shop.TitleLabel = Label(window, "TitleLabel");
    GameObject scroll = Child(window, "ScrollPanel");
    scroll.AddComponent<UIPanel>();
    shop.ViewDraggablePanel = scroll.AddComponent<UIDraggablePanel>();
    shop.View = Child(scroll, "View").AddComponent<ShopView>();
    shop.View.ButtonGrid = Child(shop.View.gameObject, "ButtonGrid").AddComponent<UIGrid>();
    shop.View.ButtonPrefab = Child(prefabs, "ShopItemButton").AddComponent<ShopItemButton>();
    return shop;
  }

  /// A window or popup the scene holds hidden until it is opened.
  internal static GameObject Hidden(GameObject parent, string name)
  {
    GameObject go = Child(parent, name);
    go.SetActive(false);
    return go;
  }

  /// A HUD button: NGUI's button with its click sound and the game's OnClick handler on it.
  static T Button<T>(GameObject parent, string name) where T : Component
  {
    GameObject go = Child(parent, name);
    go.AddComponent<UIButton>();
    go.AddComponent<UIButtonAudioEvent>();
    return go.AddComponent<T>();
  }

  /// Sets a private serialized field, as the scene file would.
  static void Set(object target, string field, object value)
  {
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
  }

  internal static GameObject Child(GameObject parent, string name)
  {
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent.transform, false);
    return go;
  }

  internal static T Widget<T>(GameObject parent, string name) where T : Component
  {
    return Child(parent, name).AddComponent<T>();
  }

  static T Meter<T>(GameObject parent, string name, ResourceMeter.Resource resource) where T : ResourceMeter
  {
    T meter = Child(parent, name).AddComponent<T>();
    meter.ResourceType = resource;
    meter.ResourceSource = ResourceMeter.Source.Player;
    // the "+" asks for more of the resource; a tap on the bar explains it
    meter.AddResourceButton = Message(meter.gameObject, "AddResourceButton", meter.gameObject, "OnAddResourcesClicked").transform;
    GameObject slider = Message(meter.gameObject, "Slider", meter.gameObject, "OnResourceSliderClick");
    meter.Slider = slider.AddComponent<UISlider>();
    Child(slider, "Fill").AddComponent<UISprite>();
    return meter;
  }

  /// The scene holds the Wwise names (events, volumes, switches, cues); here each is named after its group and field,
  /// and the voice lines (Horny's, the groups named Voice) as Wwise names them: play_vo_horny_<field>.
  static void FillAudioEvents(object target)
  {
    foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
    {
      if (f.FieldType == typeof(string) && (f.IsDefined(typeof(AudioEventAttribute), false) || target.GetType().DeclaringType == typeof(AudioController)))
      {
        string name = target.GetType().Name.Contains("Voice") ? "play_vo_horny_" + f.Name.ToLowerInvariant() : target.GetType().Name + "." + f.Name;
        if (string.IsNullOrEmpty((string)f.GetValue(target))) f.SetValue(target, name);
      }
      else if (f.FieldType.DeclaringType == typeof(AudioController) && f.FieldType.IsClass && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
      {
        object group = f.GetValue(target) ?? Activator.CreateInstance(f.FieldType);
        f.SetValue(target, group);
        FillAudioEvents(group);
      }
    }
  }
}
