/*
 * Builds the guild part of the home scene at runtime by adding components to named child objects
 * and then filling their fields and button messages. BuildGuildScene creates the guild controller
 * and new guild and army data, and hooks the player-received event. It then builds one list-item
 * prefab and one guild creature button prefab. The list item is shared by every guild list and the
 * tournament winner list, and the creature button by the donate and withdraw dialogs. Buttons
 * route clicks by method name to the window, a view or a dialog. Fields of the qualified splash
 * that are not public are filled by field name through Set and SplashView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The guild part of the home scene: the guild controller and window (its seven views, selector buttons, create
// dialog, donate dialog and the friends page), the withdraw-troops dialog of the guild lair, the summon window's
// creature grid, the achievement pop-up, and the tournament controller with its qualified and winner splashes.
public static partial class Program
{
  static partial void BuildGuildScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs)
  {
    // The controller exists only as a new GameObject carrying the component, and no reference is
    // kept; the code here reaches it only through static calls such as SendGuildInfoRequest.
    new GameObject("GuildController", typeof(GuildController));
    // Both data objects are replaced outright, so a rebuilt scene drops whatever guild and army
    // state GameManager held before.
    GameManager.GuildData = new GuildData();
    GameManager.GuildArmy = new GuildArmyData();
    // Removing the handler before adding it keeps a single subscription even if the scene is built
    // more than once. Otherwise one received player would send two guild info requests and
    // subscribe the pop-up queue twice.
    ClientNet.OnPlayerReceived -= OnGuildPlayerReceived;
    ClientNet.OnPlayerReceived += OnGuildPlayerReceived;

    // This single row prefab is handed to the roster, perks, search, chat, notifications and
    // achievements views and to the tournament winner list, so any change to its children affects
    // all of them.
    GuildListItem item = ListItem(prefabs, "GuildListItem");
    // Only the guild troop dialogs use this subclass button; the summon window gets a plain
    // CreatureGridButton built from a different prefab child.
    GuildCreatureGridButton creatureButton = CreatureButton<GuildCreatureGridButton>(prefabs, "GuildCreatureGridButton");
    BuildGuildWindow(ui.GuildWindow, item, creatureButton, prefabs);
    WithdrawTroops(ui.WithdrawTroopsWindow, creatureButton);
    SummonGrid(ui.SummonWindow.GetComponent<SummonWindow>(), CreatureButton<CreatureGridButton>(prefabs, "CreatureGridButton"));
    AchievementPopup(ui.AchievementUnlockedWindow);
    Tournaments(uiRoot, item);
  }

  // The guild news come with the player: the guild data, and the achievements the player unlocks show a pop-up.
  static void OnGuildPlayerReceived(PlayerData player)
  {
    // A guild info request is sent every time a player arrives, not only the first time.
    GuildController.SendGuildInfoRequest();
    // The subscription is made on each received player object. BuildUIController.Instance and its
    // pop-up must therefore exist by the time this event fires.
    player.AchievementUnlocked += BuildUIController.Instance.AchievementUnlockedWindow.QueueAchievement;
  }

  /// A row of the guild lists: three labels and an icon; a tap on it is its OnClick.
  static GuildListItem ListItem(GameObject prefabs, string name)
  {
    // The UIButton on the row's root makes the whole row the tap target, and the three labels and
    // the icon sit as children under it.
    GuildListItem item = Child(prefabs, name).AddComponent<GuildListItem>();
    item.gameObject.AddComponent<UIButton>();
    item.Title = Label(item.gameObject, "Title");
    item.Detail = Label(item.gameObject, "Detail");
    item.Value = Label(item.gameObject, "Value");
    item.Icon = Child(item.gameObject, "Icon").AddComponent<UISprite>();
    return item;
  }

  /// <summary>
  /// Every list container in the guild window is a UIGrid made this way, so the grid component lays
  /// out the rows it holds.
  /// </summary>
  static UIGrid Grid(GameObject parent, string name)
  {
    return Child(parent, name).AddComponent<UIGrid>();
  }

  /// <summary>
  /// Each caller gets its own emblem child named GuildIcon, with the icon and banner sprites as its
  /// children; the roster and settings views each build one.
  /// </summary>
  static GuildIcon Emblem(GameObject parent)
  {
    GuildIcon icon = Child(parent, "GuildIcon").AddComponent<GuildIcon>();
    icon.Icon = Child(icon.gameObject, "Icon").AddComponent<UISprite>();
    icon.Banner = Child(icon.gameObject, "Banner").AddComponent<UISprite>();
    return icon;
  }

  /// <summary>
  /// The Label child is the text the input displays. The search view later looks it up by that
  /// exact name.
  /// </summary>
  static UIInput TextInput(GameObject parent, string name)
  {
    UIInput input = Child(parent, name).AddComponent<UIInput>();
    Label(input.gameObject, "Label");
    return input;
  }

  /// <summary>
  /// The window component holds a reference to every view and dialog, and each of them is a child
  /// of the window object. Navigation buttons such as Perks, Leave and Create send to the window
  /// object go, while action buttons such as Search, Send and Donate send to their own view.
  /// </summary>
  static void BuildGuildWindow(GameObject go, GuildListItem item, GuildCreatureGridButton creatureButton, GameObject prefabs)
  {
    GuildWindow window = go.AddComponent<GuildWindow>();
    window.Shrink = go.AddComponent<UIShrinkKeepingRatio>();
    window.Background = Child(go, "Background").AddComponent<UISprite>();
    window.Background.spriteName = "guild_background";
    window.WindowTitle = Label(go, "WindowTitle");
    window.WindowTitle.text = StringTables.Guild["GUILD_TITLE"];
    window.CenterTextLabel = Label(go, "CenterTextLabel");
    Message(go, "CloseButton", go, "CloseButtonClicked");
    // The three selector states are opaque white for active, 60% grey for inactive and 30% grey
    // for disabled.
    window.SelectorActiveColor = Color.white;
    window.SelectorInactiveColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    window.SelectorDisabledColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    window.SelectorButtonBackground = Child(go, "SelectorButtonBackground").AddComponent<UISprite>();
    window.SelectorButtonGrid = Grid(go, "SelectorButtons");
    window.SelectorButtons = new List<GuildWindowSelectorButton>();
    // The call order fixes the order of SelectorButtons and of the selector children in the grid.
    // The handler strings are matched by name when a click arrives, so they must match
    // GuildWindow's methods exactly as spelled.
    Selector(window, GuildWindow.SelectorButtonType.ROSTER, "RosterSelectorClicked");
    Selector(window, GuildWindow.SelectorButtonType.SEARCH, "SearchSelectorClicked");
    Selector(window, GuildWindow.SelectorButtonType.CHAT, "ChatSelectorClicked");
    Selector(window, GuildWindow.SelectorButtonType.SETTINGS, "SettingsSelectorClicked");
    Selector(window, GuildWindow.SelectorButtonType.NOTIFICATIONS, "MessagesSelectorClicked");
    Selector(window, GuildWindow.SelectorButtonType.ACHIEVEMENTS, "AcheivementsSelectorClicked");
    Selector(window, GuildWindow.SelectorButtonType.DONATE_TROOPS, "DonateTroopsSelectorClicked");

    GuildWindowRosterView roster = View<GuildWindowRosterView>(go, "RosterView");
    window.RosterView = roster;
    roster.GuildName = Label(roster.gameObject, "GuildName");
    roster.GuildInfo = Label(roster.gameObject, "GuildInfo");
    roster.Description = Label(roster.gameObject, "Description");
    roster.Icon = Emblem(roster.gameObject);
    roster.MemberGrid = Grid(roster.gameObject, "MemberGrid");
    roster.MemberPrefab = item;
    // Perks and Leave are handled by the window rather than the roster view, because they change
    // which view or dialog the window shows.
    Message(roster.gameObject, "PerksButton", go, "ShowPerksView");
    Message(roster.gameObject, "LeaveButton", go, "ShowLeaveGuildDialog");

    GuildWindowPerksView perks = View<GuildWindowPerksView>(go, "PerksView");
    window.PerksView = perks;
    perks.GoldDonatedLabel = Label(perks.gameObject, "GoldDonatedLabel");
    perks.LevelGrid = Grid(perks.gameObject, "LevelGrid");
    perks.LevelPrefab = item;
    // GetComponent returns null on an object without a UIButton, so DonateButton is only set if
    // the object made by Message carries one.
    perks.DonateButton = Message(perks.gameObject, "DonateButton", perks.gameObject, "OnDonateGoldClicked").GetComponent<UIButton>();
    Message(perks.gameObject, "BackButton", go, "HidePerksView");

    GuildWindowSearchView search = View<GuildWindowSearchView>(go, "SearchView");
    window.SearchView = search;
    search.SearchBox = TextInput(search.gameObject, "SearchBox");
    // Find looks for the child named "Label" that TextInput created. If that name changes, Find
    // returns null and GetComponent throws a NullReferenceException.
    window.SearchInputLabel = search.SearchBox.transform.Find("Label").GetComponent<UILabel>();
    Message(search.gameObject, "SearchButton", search.gameObject, "OnSearchClicked");
    search.ResultGrid = Grid(search.gameObject, "ResultGrid");
    search.ResultPrefab = item;
    search.ResponseLabel = Label(search.gameObject, "ResponseLabel");
    // The create button lives in the search view, but its click goes to the window, whose
    // ShowCreateGuildDialog handler it names.
    GameObject start = Message(search.gameObject, "CreateGuildButton", go, "ShowCreateGuildDialog");
    window.StartGuildLabel = Label(start, "Label");
    window.StartGuildLabel.text = StringTables.Guild["START_GUILD"];

    GuildWindowChatView chat = View<GuildWindowChatView>(go, "ChatView");
    window.ChatView = chat;
    chat.ChatInput = TextInput(chat.gameObject, "ChatInput");
    Message(chat.gameObject, "SendButton", chat.gameObject, "OnSendClicked");
    chat.MessageGrid = Grid(chat.gameObject, "MessageGrid");
    chat.MessagePrefab = item;

    GuildWindowSettingsView settings = View<GuildWindowSettingsView>(go, "SettingsView");
    window.SettingsView = settings;
    settings.GuildName = Label(settings.gameObject, "GuildName");
    settings.Icon = Emblem(settings.gameObject);
    settings.RecruitingLabel = Label(settings.gameObject, "RecruitingLabel");

    GuildWindowNotificationsView notifications = View<GuildWindowNotificationsView>(go, "NotificationsView");
    window.NotificationsView = notifications;
    notifications.NotificationGrid = Grid(notifications.gameObject, "NotificationGrid");
    notifications.NotificationPrefab = item;
    notifications.EmptyLabel = Label(notifications.gameObject, "EmptyLabel");

    GuildWindowAchievementsView achievements = View<GuildWindowAchievementsView>(go, "AchievementsView");
    window.AchievementsView = achievements;
    achievements.EarnedLabel = Label(achievements.gameObject, "EarnedLabel");
    achievements.AchievementGrid = Grid(achievements.gameObject, "AchievementGrid");
    achievements.AchievementPrefab = item;

    // Both dialogs are made with Hidden directly, just as View does for the views. The create
    // dialog handles its own Create and Cancel clicks.
    GuildWindowCreateDialog create = Hidden(go, "CreateDialog").AddComponent<GuildWindowCreateDialog>();
    window.CreateDialog = create;
    create.NameInput = TextInput(create.gameObject, "NameInput");
    create.InviteOnlyCheckbox = Child(create.gameObject, "InviteOnlyCheckbox").AddComponent<UICheckbox>();
    create.CostDisplay = Child(create.gameObject, "CostDisplay").AddComponent<UIResourceDisplay>();
    create.ErrorLabel = Label(create.gameObject, "ErrorLabel");
    Message(create.gameObject, "CreateButton", create.gameObject, "OnCreateClicked");
    Message(create.gameObject, "CancelButton", create.gameObject, "OnCancelClicked");

    GuildWindowDonateTroopsDialog donate = Hidden(go, "DonateTroopsDialog").AddComponent<GuildWindowDonateTroopsDialog>();
    window.DonateTroopsDialog = donate;
    // The donate dialog gets only the shared troop-dialog parts. WithdrawTroops builds the same
    // parts and then adds the rush controls.
    TroopsDialog(donate, creatureButton);

    // the friends page: the scene shows it with its own button (nothing in the window's code opens it)
    GuildWindowFriendsView friends = FriendsView(go, prefabs);
    Message(go, "FriendsButton", friends.gameObject, "Show");
  }

  /// <summary>
  /// The child name comes from the enum value's ToString, so ROSTER gives "ROSTERSelector". Each
  /// selector gets a border sprite and a Badge made by Hidden, and is appended to the window's list
  /// in call order.
  /// </summary>
  static void Selector(GuildWindow window, GuildWindow.SelectorButtonType type, string handler)
  {
    GameObject go = Message(window.SelectorButtonGrid.gameObject, type + "Selector", window.gameObject, handler);
    GuildWindowSelectorButton selector = go.AddComponent<GuildWindowSelectorButton>();
    selector.ButtonType = type;
    selector.Border = Child(go, "Border").AddComponent<UISprite>();
    selector.Border.spriteName = "selector_border";
    selector.Badge = Hidden(go, "Badge");
    selector.Badge.AddComponent<UISprite>().spriteName = "badge";
    window.SelectorButtons.Add(selector);
  }

  /// <summary>
  /// Every guild view is a child made by Hidden with the view component T added to it.
  /// </summary>
  static T View<T>(GameObject window, string name) where T : Component
  {
    return Hidden(window, name).AddComponent<T>();
  }

  // The friends of the social services, by service, and the daily friends tribute.
  static GuildWindowFriendsView FriendsView(GameObject window, GameObject prefabs)
  {
    GuildWindowFriendsView view = View<GuildWindowFriendsView>(window, "FriendsView");
    GameObject go = view.gameObject;
    // The handler string is matched by name against the friends view's method, spelling included.
    view.PlatformSocialButton = Message(go, "PlatformSocialButton", go, "OnPlatfromSocialButtonClick");
    view.SocialPlatformButtonIcon = Child(view.PlatformSocialButton, "Icon").AddComponent<UISprite>();
    view.SocialPlatformButtonLabel = Label(view.PlatformSocialButton, "Label");
    view.FacebookButton = Child(go, "FacebookButton");
    view.FacebookToggleButton = Button<ToggleButton>(view.FacebookButton, "Toggle");
    view.FacebookToggleButton.Label = Label(view.FacebookToggleButton.gameObject, "Label");
    // The toggle's background sprite and ParentObject are both its own object, so the toggle is
    // the object being switched and drawn.
    view.FacebookToggleButton.Background = view.FacebookToggleButton.gameObject.AddComponent<UISprite>();
    view.FacebookToggleButton.ParentObject = view.FacebookToggleButton.gameObject;
    view.FriendsExplanationLabel = Label(go, "FriendsExplanationLabel");
    view.NoFriendsLabel = Label(go, "NoFriendsLabel");
    view.ButtonLeft = Child(go, "ButtonLeft").transform;
    view.ButtonCenter = Child(go, "ButtonCenter").transform;
    view.ButtonRight = Child(go, "ButtonRight").transform;
    view.FriendsListMid = Child(go, "FriendsListMid").transform;
    view.FriendsListTop = Child(go, "FriendsListTop").transform;
    view.FriendsListPanel = Child(go, "FriendsListPanel").AddComponent<UIPanel>();
    // The draggable panel sits on the same object as the UIPanel. Rows carry UIDragPanelContents,
    // so drags that start on them can move this panel.
    view.FriendsDragPanel = view.FriendsListPanel.gameObject.AddComponent<UIDraggablePanel>();
    view.FriendsListPanelBounds = Child(view.FriendsListPanel.gameObject, "Bounds").transform;
    view.FriendsContainer = Child(view.FriendsListPanel.gameObject, "FriendsContainer");
    view.FriendsGrid = Grid(view.FriendsContainer, "FriendsGrid");

    // Two prefabs are made: a title row that heads each social service's group, and a friend row.
    // Each has its own root button and drag contents.
    GuildWindowFriendsTitleItem title = Child(prefabs, "FriendsTitleItem").AddComponent<GuildWindowFriendsTitleItem>();
    title.gameObject.AddComponent<UIButton>();
    title.DisplayName = Label(title.gameObject, "DisplayName");
    title.DragPanelContents = title.gameObject.AddComponent<UIDragPanelContents>();
    title.Icon = Child(title.gameObject, "Icon").AddComponent<UISprite>();
    view.FriendsTitlePrefab = title;

    GuildWindowFriendItem friend = Child(prefabs, "FriendItem").AddComponent<GuildWindowFriendItem>();
    GameObject f = friend.gameObject;
    f.AddComponent<UIButton>();
    friend.DisplayName = Label(f, "DisplayName");
    friend.DragPanelContents = f.AddComponent<UIDragPanelContents>();
    friend.ItemButton = f.transform;
    friend.BackgroundSprite = Child(f, "Background").AddComponent<UISprite>();
    // Rows use full white, or 50% grey via TintNoPlay, as their tint.
    friend.Tint = Color.white;
    friend.TintNoPlay = new Color(0.5f, 0.5f, 0.5f, 1f);
    friend.ButtonsShadow = Hidden(f, "ButtonsShadow");
    // Each action button passes its UIDragPanelContents back through the out argument. A drag that
    // begins on a button still scrolls the list. All four buttons start inactive inside
    // FriendButton.
    friend.InviteButton = FriendButton(f, "InviteButton", "OnClickInvite", out friend.InviteDragPanelContents);
    friend.VisitButton = FriendButton(f, "VisitButton", "OnClickVisit", out friend.VisitDragPanelContents);
    friend.TestButton = FriendButton(f, "TestButton", "OnClickTest", out friend.TestDragPanelContents);
    friend.ChallengeButton = FriendButton(f, "ChallengeButton", "OnClickChallenge", out friend.ChallengeDragPanelContents);
    // Both scales are one, so the expanded and collapsed button sizes are identical.
    friend.ButtonExpandedScale = friend.ButtonCollapsedScale = Vector3.one;
    view.FriendPrefab = friend;

    view.TributePanel = Child(go, "TributePanel");
    view.TributeLabel = Label(view.TributePanel, "TributeLabel");
    view.TributeGemLabel = Label(view.TributePanel, "TributeGemLabel");
    view.TributeDreadstoneLabel = Label(view.TributePanel, "TributeDreadstoneLabel");
    // The claim button lives inside TributePanel, but its click goes to the friends view itself.
    GameObject claim = Message(view.TributePanel, "TributeClaimButton", go, "OnClaimFriendsTributeClicked");
    view.TributeClaimButton = claim.GetComponent<UIButton>();
    view.TributeClaimButtonLabel = Label(claim, "Label");
    Message(go, "CloseButton", go, "Hide");
    return view;
  }

  /// <summary>
  /// The button is deactivated right after it is made, so it stays hidden until the row code
  /// activates it. Its own UIDragPanelContents keeps drags on it scrolling the list.
  /// </summary>
  static GameObject FriendButton(GameObject item, string name, string handler, out UIDragPanelContents drag)
  {
    GameObject go = Message(item, name, item, handler);
    go.SetActive(false);
    drag = go.AddComponent<UIDragPanelContents>();
    return go;
  }

  /// A creature button of a creature grid: icon, tier or count, cost, requirement; its Button part is held to summon.
  static T CreatureButton<T>(GameObject prefabs, string name) where T : CreatureGridButton
  {
    // T lets the same builder fill either CreatureGridButton or its guild subclass from the named
    // prefab child. The subclass-only parts are added at the end.
    T button = Child(prefabs, name).AddComponent<T>();
    GameObject go = button.gameObject;
    button.Background = Child(go, "Background").AddComponent<UISprite>();
    button.Icon = Child(go, "Icon").AddComponent<UISprite>();
    button.Border = Child(go, "Border").AddComponent<UISprite>();
    // Chained assignment gives the border and background the same tints: white normally and 50%
    // grey when greyed.
    button.BorderTintNormal = button.BackgroundTintNormal = Color.white;
    button.BorderTintGray = button.BackgroundTintGray = new Color(0.5f, 0.5f, 0.5f, 1f);
    button.Button = Child(go, "Button");
    button.Button.AddComponent<UIButton>();
    // The BoxCollider is what lets NGUI deliver presses and releases to the Button child.
    button.Button.AddComponent<BoxCollider>();
    button.ButtonDragPanelContents = button.Button.AddComponent<UIDragPanelContents>();
    // OnClick is sent on press rather than on a completed click, so the action starts as soon as
    // the finger goes down. The separate OnRelease message marks when it ends. Both go to the root
    // object, not to Button.
    Trigger(button.Button, go, "OnClick", UIButtonMessage.Trigger.OnPress);
    Trigger(button.Button, go, "OnRelease", UIButtonMessage.Trigger.OnRelease);
    button.InfoButton = Message(go, "InfoButton", go, "OnInfoClick");
    button.CostDisplay = Child(go, "CostDisplay").AddComponent<CostDisplay>();
    button.CostDisplay.ParentObject = button.CostDisplay.gameObject;
    button.CostDisplay.Icon = Child(button.CostDisplay.gameObject, "Icon").AddComponent<UISprite>();
    button.CostDisplay.Label = Label(button.CostDisplay.gameObject, "Label");
    button.LevelTransform = Child(go, "Level").transform;
    button.LevelText = Label(button.LevelTransform.gameObject, "LevelText");
    button.CountTransform = Child(go, "Count").transform;
    button.CountText = Label(button.CountTransform.gameObject, "CountText");
    button.RequirementText = Label(go, "RequirementText");
    button.DisabledOverlay = Hidden(go, "DisabledOverlay").AddComponent<UISprite>();
    button.DisabledOverlayDragPanelContents = button.DisabledOverlay.gameObject.AddComponent<UIDragPanelContents>();
    button.Badge = Hidden(go, "Badge");
    button.SummonTweenGroup = go.AddComponent<UITweenGroup>();
    // The as-cast is null for the plain CreatureGridButton used by the summon window. Only guild
    // buttons get the queue and dungeon labels and a cancel button.
    GuildCreatureGridButton guild = button as GuildCreatureGridButton;
    if (guild != null)
    {
      guild.InQueueText = Label(go, "InQueueText");
      guild.InDungeonText = Label(go, "InDungeonText");
      guild.CancelButton = Message(go, "CancelButton", go, "OnCancelClicked");
    }
    return button;
  }

  /// <summary>
  /// Each call adds another UIButtonMessage component, so one object can carry several, each with
  /// its own trigger and function name.
  /// </summary>
  static void Trigger(GameObject go, GameObject target, string functionName, UIButtonMessage.Trigger trigger)
  {
    UIButtonMessage message = go.AddComponent<UIButtonMessage>();
    message.target = target;
    message.functionName = functionName;
    message.trigger = trigger;
  }

  // The summon window's creature grid: a creature button per creature of the player.
  static void SummonGrid(SummonWindow window, CreatureGridButton button)
  {
    // The nesting is CreatureGrid, then MinionGrid, then a UIGrid named Grid, the same three
    // levels TroopsDialog builds for the guild grids.
    window.CreatureGrid = Child(window.gameObject, "CreatureGrid").AddComponent<CreatureGrid>();
    window.CreatureGrid.MinionGrid = Child(window.CreatureGrid.gameObject, "MinionGrid").AddComponent<MinionGridPanel>();
    window.CreatureGrid.MinionGrid.Grid = Grid(window.CreatureGrid.MinionGrid.gameObject, "Grid");
    window.CreatureGrid.ButtonPrefab = button;
  }

  // The parts of a guild troop dialog: the creature grid, the capacity prompt, the action button and the cooldown.
  static void TroopsDialog(GuildWindowManageTroopsDialog dialog, GuildCreatureGridButton creatureButton)
  {
    // Both troop dialogs share this layout. Every button sends to the dialog's own object, and the
    // cooldown label and slider are children of CoolDownOverlay.
    GameObject go = dialog.gameObject;
    dialog.CreatureGrid = Child(go, "CreatureGrid").AddComponent<GuildCreatureGrid>();
    dialog.CreatureGrid.MinionGrid = Child(dialog.CreatureGrid.gameObject, "MinionGrid").AddComponent<MinionGridPanel>();
    dialog.CreatureGrid.MinionGrid.Grid = Grid(dialog.CreatureGrid.MinionGrid.gameObject, "Grid");
    dialog.CreatureGrid.ButtonPrefab = creatureButton;
    dialog.CapacityPrompt = Label(go, "CapacityPrompt");
    GameObject action = Message(go, "ActionButton", go, "OnActionButtonClicked");
    dialog.ActionButton = action.GetComponent<UIButton>();
    dialog.ActionButtonLabel = Label(action, "Label");
    dialog.CoolDownOverlay = Hidden(go, "CoolDownOverlay");
    dialog.CoolDownLabel = Label(dialog.CoolDownOverlay, "CoolDownLabel");
    dialog.CoolDownSlider = Child(dialog.CoolDownOverlay, "CoolDownSlider").AddComponent<UISlider>();
    Message(go, "CloseButton", go, "OnCloseButtonClicked");
  }

  // The guild lair's dialog taking creatures out of the guild's deposit, with the cooldown that can be rushed for gems.
  static void WithdrawTroops(GameObject go, GuildCreatureGridButton creatureButton)
  {
    // TroopsDialog has to run first, because it creates the CoolDownOverlay that the rush parts
    // below are parented to.
    GuildWindowWithdrawTroopsDialog dialog = go.AddComponent<GuildWindowWithdrawTroopsDialog>();
    TroopsDialog(dialog, creatureButton);
    dialog.CoolDownParent = Child(dialog.CoolDownOverlay, "CoolDownParent");
    GameObject rush = Message(dialog.CoolDownParent, "RushButton", go, "RushCoolDownClicked");
    dialog.ResourceDisplay = Child(rush, "Cost").AddComponent<UIResourceDisplay>();
    dialog.RushTimeParent = Hidden(dialog.CoolDownOverlay, "RushTimeParent");
    dialog.RushTimeSlider = Child(dialog.RushTimeParent, "RushTimeSlider").AddComponent<UISlider>();
    Message(dialog.RushTimeParent, "CancelRushButton", go, "CancelRushClicked");
  }

  static void AchievementPopup(AchievementUnlockedWindow popup)
  {
    GameObject go = popup.gameObject;
    // The root is made active here, while the visible Window child is made by Hidden and is moved
    // by the tweens.
    go.SetActive(true);
    popup.Window = Hidden(go, "Window");
    popup.Icon = Child(popup.Window, "Icon").AddComponent<UISprite>();
    popup.AchievementName = Label(popup.Window, "AchievementName");
    popup.RewardParent = Child(popup.Window, "Reward");
    popup.RewardAmount = Label(popup.RewardParent, "RewardAmount");
    // The pop-up slides between y 300 and y 200, a drop of 100 units: in runs from 300 to 200 and
    // out runs back from 200 to 300.
    Vector3 hidden = new Vector3(0f, 300f, 0f), shown = new Vector3(0f, 200f, 0f);
    popup.TweenIn = PopupTween(popup.Window, hidden, shown, null);
    popup.TweenOut = PopupTween(popup.Window, shown, hidden, "OnTweenOutFinished");
    // The tweens sit on the Window child, so this points the out tween's finish callback at the
    // root object, where the AchievementUnlockedWindow component lives.
    popup.TweenOut.eventReceiver = go;
  }

  /// <summary>
  /// Each tween lasts 0.4 seconds and starts disabled, so nothing moves until the pop-up enables
  /// it. A null callWhenFinished means the in tween sends nothing when it ends.
  /// </summary>
  static TweenPosition PopupTween(GameObject go, Vector3 from, Vector3 to, string callWhenFinished)
  {
    TweenPosition tween = go.AddComponent<TweenPosition>();
    tween.from = from;
    tween.to = to;
    tween.duration = 0.4f;
    tween.callWhenFinished = callWhenFinished;
    tween.enabled = false;
    return tween;
  }

  // The tournament controller with the qualified splash (elite or standard) and the winner splash of a finished bracket.
  static void Tournaments(GameObject uiRoot, GuildListItem item)
  {
    // The qualified splash's fields are set by name, since the splash takes Parent, Elite and
    // Standard in that form. Both views are children of the same Splash parent.
    TournamentQualifiedSplash qualified = Child(uiRoot, "TournamentQualifiedSplash").AddComponent<TournamentQualifiedSplash>();
    GameObject parent = Hidden(qualified.gameObject, "Splash");
    Set(qualified, "Parent", parent);
    Set(qualified, "Elite", SplashView(qualified, "Elite", parent));
    Set(qualified, "Standard", SplashView(qualified, "Standard", parent));
    Message(parent, "BackButton", qualified.gameObject, "OnBackButtonClicked");

    // The winner splash sits inside its own panel made by Hidden, and its guild winners list uses
    // the shared guild list row as its entry prefab.
    GameObject panel = Hidden(uiRoot, "TournamentWinnerPanel");
    TournamentWinnerSplash winner = Child(panel, "TournamentWinnerSplash").AddComponent<TournamentWinnerSplash>();
    winner.Shrink = winner.gameObject.AddComponent<UIShrinkKeepingRatio>();
    winner.GuildTournament = Hidden(winner.gameObject, "GuildTournament").AddComponent<GuildTournamentWinners>();
    winner.GuildTournament.Title = Label(winner.GuildTournament.gameObject, "Title");
    winner.GuildTournament.EntryGrid = Grid(winner.GuildTournament.gameObject, "EntryGrid");
    winner.GuildTournament.EntryPrefab = item;
    Message(winner.gameObject, "ReturnToDungeonButton", winner.gameObject, "OnReturnToDungeonClicked");

    // The controller gets its own new object and is given both splashes, which it holds as fields
    // named QualifiedSplash and TournamentWinnerSplashScreen.
    TournamentController controller = new GameObject("TournamentController").AddComponent<TournamentController>();
    Set(controller, "QualifiedSplash", qualified);
    Set(controller, "TournamentWinnerSplashScreen", winner);
  }

  // An EliteView/StandardView of the qualified splash (private [Serializable] classes the scene fills).
  static object SplashView(TournamentQualifiedSplash splash, string name, GameObject parent)
  {
    // The instance field named Elite or Standard is looked up among non-public fields, and an
    // object of its declared type is made. Passing true allows a non-public constructor. If the
    // field is absent, GetField returns null and this line throws. The same name is also used for
    // the view's child object.
    object view = Activator.CreateInstance(splash.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType, true);
    GameObject go = Hidden(parent, name);
    Set(view, "Parent", go);
    Set(view, "Title", Label(go, "Title"));
    Set(view, "Message", Label(go, "Message"));
    return view;
  }
}
