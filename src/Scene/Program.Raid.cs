/*
 * Builds the raid select screen and the challenge window at runtime on the scene's raid objects by
 * creating children and filling component fields. Many target fields are non-public or are
 * instances of nested serializable classes, so Put, Part, New and Nested set them by reflection.
 * Field lookup walks up from the runtime type through the base classes. BuildRaidScene first
 * registers the raid icon textures, then builds the select view and the campaign view, which share
 * one cave sprite object. The challenge window comes last, and the row prefabs are placed under
 * the Raid child of prefabs.
 */
using System;
using System.Reflection;
using UnityEngine;

// The raid area of the scene: the raid select screen (select view and campaign list) in the raid window, the
// challenge window, and the prefabs and textures they use.
public static partial class Program
{
  static partial void BuildRaidScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs)
  {
    GameObject raidPrefabs = Child(prefabs, "Raid");
    // Each icon is added under the key "UI/raid/" plus its name as a 128 by 128 texture carrying
    // that name, for example "UI/raid/icon_raid_daily".
    foreach (string icon in new[] { "icon_raid_single", "icon_raid_single_attack", "icon_raid_single_defense", "icon_raid_daily", "icon_raid_daily_skeleton" })
      Resources.Add("UI/raid/" + icon, new Texture2D(128, 128) { name = icon });

    // the placeholder raid window becomes the raid select screen
    GameObject window = ui.RaidWindow;
    RaidSelectScreen screen = window.AddComponent<RaidSelectScreen>();
    // Close and Back both go to the raid window's own handlers. Only BackButton is stored on the
    // screen.
    Message(window, "CloseButton", window, "OnClose");
    screen.BackButton = Message(window, "BackButton", window, "OnBack");
    // The cave object is made once on the window and passed to Campaign, so the select screen and
    // the campaign view refer to the same sprite object.
    GameObject cave = Child(window, "StalactitesAndStalagmites");
    cave.AddComponent<UISprite>().spriteName = "cave_stalactites";
    screen.SelectView = SelectView(window);
    screen.CampaignView = Campaign(window, cave, raidPrefabs);

    ChallengeWindow(ui.ChallengeWindow, raidPrefabs);
  }

  static RaidSelectView SelectView(GameObject window)
  {
    RaidSelectView view = Child(window, "SelectView").AddComponent<RaidSelectView>();
    GameObject go = view.gameObject;
    view.Grid = Child(go, "Grid").AddComponent<UIGrid>();
    GameObject grid = view.Grid.gameObject;

    // PvE: the campaign button, or a small one beside the daily raid
    view.PveRaidGridButton = Child(grid, "PveRaidGridButton");
    // The PveRaidButton is added to the clicked object itself, so the object that sends
    // OnPveRaidClicked to the view is also the raid button component.
    view.CampaignButton = Message(view.PveRaidGridButton, "CampaignButton", go, "OnPveRaidClicked").AddComponent<PveRaidButton>();
    GameObject primary = RaidButtonViews(view.CampaignButton);
    // the raid icon is fitted into its slot on the button
    GameObject fit = Child(primary, "IconFit");
    // RaidSelectScale sits on IconFit, the parent of the icon, and measures against the IconBounds
    // transform. Both sizes are set as local scales: 128 by 96 for the bounds and 256 by 256 for
    // the icon.
    RaidSelectScale scale = fit.AddComponent<RaidSelectScale>();
    scale.Bounds = Child(primary, "IconBounds").transform;
    scale.Bounds.localScale = new Vector3(128f, 96f, 1f);
    GameObject icon = Child(fit, "RaidIcon");
    icon.transform.localScale = new Vector3(256f, 256f, 1f);
    icon.AddComponent<UITexture>();
    // The icon object carries a UITexture and a UIImage. The UIImage goes into the button's
    // RaidIcon field by name.
    Put(view.CampaignButton, "RaidIcon", icon.AddComponent<UIImage>());
    GameObject loot = Child(primary, "Loot"), progress = Child(primary, "Progress");
    GameObject immortal = Child(primary, "ImmortalIcon");
    immortal.AddComponent<UITexture>();
    UISprite background = Child(primary, "BonusBackground").AddComponent<UISprite>();
    background.spriteName = "bonus_background";
    // Part creates the button's BonusOverlay from that field's own type and fills four of its
    // fields. The arguments are evaluated first, so the nested Loot and Completion objects are
    // fully built before BonusOverlay exists. Each is made from PveRaidButton's nested type of
    // that name.
    Part(view.CampaignButton, "BonusOverlay", "BonusBackground", background, "ImmortalIcon", immortal.AddComponent<UIImage>(),
      "RaidLoot", New(Nested(typeof(PveRaidButton), "Loot"), "Parent", loot, "GoldCount", Label(loot, "GoldCount"), "StoneCount", Label(loot, "StoneCount")),
      "TotalProgress", New(Nested(typeof(PveRaidButton), "Completion"), "Parent", progress, "Progress", Label(progress, "Progress")));
    // The small campaign button sends the same OnPveRaidClicked message as the large one.
    view.CampaignSmallButton = Message(view.PveRaidGridButton, "CampaignSmallButton", go, "OnPveRaidClicked");
    Label(view.CampaignSmallButton, "Label").text = StringTables.Ui["CAMPAIGN_ATTACK"];

    // PvP: daily bonus gems and the win streak
    view.PvpRaidGridButton = Child(grid, "PvpRaidGridButton");
    PvpRaidButton pvp = Message(view.PvpRaidGridButton, "PvpButton", go, "OnPvpRaidClicked").AddComponent<PvpRaidButton>();
    primary = RaidButtonViews(pvp);
    Put(pvp, "BonusBackground", Child(primary, "BonusBackground"));
    Put(pvp, "BonusDivider", Child(primary, "BonusDivider"));
    // The streak loot and daily loot are parented under the base slot, while the secondary slot is
    // stored empty.
    Transform baseSlot = Child(primary, "BaseSlot").transform, secondSlot = Child(primary, "SecondarySlot").transform;
    Put(pvp, "BaseSlotParent", baseSlot);
    Put(pvp, "SecondarySlotParent", secondSlot);
    GameObject streak = Child(primary, "WinStreak"), streakLoot = Child(baseSlot.gameObject, "WinStreakLoot"), daily = Child(baseSlot.gameObject, "DailyLoot");
    Part(pvp, "WinStreakOverlay", "Parent", streak, "Count", Label(streak, "Count"));
    Part(pvp, "WinStreakLoot", "Parent", streakLoot, "Count", Label(streakLoot, "Count"));
    Part(pvp, "DailyLoot", "Parent", daily, "Count", Label(daily, "Count"));

    // the daily (exclusive) raid with its countdown
    GameObject eventCell = Child(grid, "EventRaidGridButton");
    // The daily raid button reports clicks as OnExclusiveRaidClicked, the name the view's handler
    // uses.
    view.ScheduledRaidButton = Message(eventCell, "ScheduledRaidButton", go, "OnExclusiveRaidClicked").AddComponent<DailyRaidButton>();
    primary = RaidButtonViews(view.ScheduledRaidButton);
    view.EventRaidTexture = Child(primary, "EventRaidTexture").AddComponent<UITexture>();
    GameObject dailyIcon = Child(primary, "RaidIcon");
    dailyIcon.AddComponent<UITexture>();
    Put(view.ScheduledRaidButton, "RaidIcon", dailyIcon.AddComponent<UIImage>());
    Put(view.ScheduledRaidButton, "Caption", Label(primary, "Caption"));
    GameObject timer = Child(primary, "Timer");
    GameObject timerBackground = Child(timer, "Background");
    timerBackground.AddComponent<UISprite>().spriteName = "timer_background";
    // TimeRemaining is built from the button field's own type, holding the countdown label and the
    // timer background object.
    Part(view.ScheduledRaidButton, "TimeRemaining", "Countdown", Label(timer, "Countdown"), "Background", timerBackground);
    loot = Child(primary, "Loot");
    UISprite dreadstone = Child(loot, "DreadStoneIcon").AddComponent<UISprite>();
    dreadstone.spriteName = "icon_dreadstones";
    // This Loot is DailyRaidButton's own nested type, which is separate from PveRaidButton's Loot.
    // It becomes the LootCount field of a BonusOverlay that has no other fields.
    Part(view.ScheduledRaidButton, "BonusOverlay", "LootCount",
      New(Nested(typeof(DailyRaidButton), "Loot"), "GemCount", Label(loot, "GemCount"), "GrindCount", Label(loot, "GrindCount"), "DreadStoneIcon", dreadstone));
    // Both event raid textures are 512 by 256 and named, and they sit under a holder made by
    // Hidden.
    GameObject textures = Hidden(go, "EventRaidTextures");
    view.NormalEventRaidTexture = Child(textures, "Normal").AddComponent<UITexture>();
    view.NormalEventRaidTexture.mainTexture = new Texture2D(512, 256) { name = "event_raid_normal" };
    view.TutorialEventRaidTexture = Child(textures, "Tutorial").AddComponent<UITexture>();
    view.TutorialEventRaidTexture.mainTexture = new Texture2D(512, 256) { name = "event_raid_tutorial" };

    ChallengeRaidButton challenge = Message(go, "ChallengeButton", go, "OnChallengeClicked").AddComponent<ChallengeRaidButton>();
    // The label lives on the challenge button's primary face and is stored in its field named
    // m_label.
    Put(challenge, "m_label", Label(RaidButtonViews(challenge), "Label"));
    view.TestYourDungeonButton = Message(go, "TestYourDungeonButton", go, "OnSelfRaidClicked");

    // the army: population of the cap, and the summon and immortal shortcuts
    GameObject army = Child(go, "Army");
    view.ArmyValues = Label(army, "ArmyValues");
    view.ArmyBar = Child(army, "ArmyBar").AddComponent<UISlider>();
    Message(army, "SummonButton", go, "OnSummonClicked");
    view.ImmortalButton = Message(go, "ImmortalButton", go, "OnButtonImmortal");
    view.ImmortalIcon = Child(view.ImmortalButton, "Icon").AddComponent<UISprite>();
    view.ImmortalButtonOverlay = Child(view.ImmortalButton, "Overlay");
    return view;
  }

  /// A raid select button's two faces (PrimaryView, InfoView) and the info button that flips them; returns the primary face.
  static GameObject RaidButtonViews(RaidSelectButton button)
  {
    // The info face gets a sprite background. Both faces are stored by field name, and the info
    // button sends OnInfoClick to the raid button itself.
    GameObject primary = Child(button.gameObject, "PrimaryView");
    GameObject info = Hidden(button.gameObject, "InfoView");
    info.AddComponent<UISprite>().spriteName = "raid_info_panel";
    Put(button, "PrimaryView", primary);
    Put(button, "InfoView", info);
    Message(button.gameObject, "InfoButton", button.gameObject, "OnInfoClick");
    return primary;
  }

  static CampaignView Campaign(GameObject window, GameObject cave, GameObject raidPrefabs)
  {
    // The darkest luminance is set to 0.3, and two extra rows are requested.
    CampaignView view = Hidden(window, "CampaignView").AddComponent<CampaignView>();
    GameObject go = view.gameObject;
    view.StalactitesAndStalagmites = cave;
    view.DarkestLuminance = 0.3f;
    view.NumExtraRows = 2;
    view.Background = Child(go, "Background").AddComponent<UISprite>();
    view.Background.spriteName = "cave_background";
    GameObject scroll = Child(go, "ScrollPanel");
    scroll.AddComponent<UIPanel>();
    view.RaidListPanel = scroll.AddComponent<UIDraggablePanel>();
    view.RaidListGrid = Child(scroll, "Grid").AddComponent<UIGrid>();
    view.RaidListGrid.arrangement = UIGrid.Arrangement.Vertical;
    // Spacing is read right after the component was added, so the row height is whatever value the
    // new CampaignView holds at this point.
    view.RaidListGrid.cellHeight = view.Spacing;
    view.Scrollbar = Child(go, "Scrollbar").AddComponent<UIScrollBar>();
    Message(go, "CloseButton", go, "OnCloseButtonClicked");

    // The campaign row prefabs live under CampaignRows, which also becomes PrefabsRoot.
    GameObject rows = Child(raidPrefabs, "CampaignRows");
    view.PrefabsRoot = rows.transform;
    view.RaidListItemPrefab = RaidRow(rows);
    view.FirstListItemPrefab = CaveRow(rows, "FirstListItem", "cave_top");
    view.EmptyListItemPrefab = CaveRow(rows, "EmptyListItem", "cave_empty");
    // The last row is a BaseCaveListItem with only a bottom sprite. It has no background field and
    // no connector, unlike the first and empty rows.
    view.LastListItemPrefab = Child(rows, "LastListItem").AddComponent<BaseCaveListItem>();
    Child(view.LastListItemPrefab.gameObject, "Bottom").AddComponent<UISprite>().spriteName = "cave_bottom";
    return view;
  }

  static GenericCaveListItem CaveRow(GameObject parent, string name, string sprite)
  {
    // The first and empty rows differ only in their background sprite. Both get the same cave
    // connector below them.
    GenericCaveListItem row = Child(parent, name).AddComponent<GenericCaveListItem>();
    row.Background = Child(row.gameObject, "Background").AddComponent<UISprite>();
    row.Background.spriteName = sprite;
    row.BottomConnector = Child(row.gameObject, "BottomConnector");
    row.BottomConnector.AddComponent<UISprite>().spriteName = "cave_connector";
    return row;
  }

  static PVERaidsListItem RaidRow(GameObject parent)
  {
    GameObject go = Child(parent, "RaidListItem");
    // The complete label starts inactive. Attack and defense each get an info panel whose start
    // buttons send to this row object.
    PVERaidsListItem row = go.AddComponent<PVERaidsListItem>();
    row.Background = Child(go, "Background").AddComponent<UISprite>();
    row.Background.spriteName = "cave_row";
    row.BottomConnector = Child(go, "BottomConnector");
    row.BottomConnector.AddComponent<UISprite>().spriteName = "cave_connector";
    row.InfoBackgroundRoot = Child(go, "InfoBackground");
    row.InfoBackground = row.InfoBackgroundRoot.AddComponent<UISprite>();
    row.InfoBackground.spriteName = "raid_info_background";
    row.CompleteLabel = Label(go, "CompleteLabel");
    row.CompleteLabel.gameObject.SetActive(false);
    row.AttackRaidRoot = Child(go, "Attack");
    row.AttackRaidInfo = RaidInfo(row.AttackRaidRoot, go, "icon_raid_attack");
    row.DefenseRaidRoot = Child(go, "Defense");
    row.DefenseRaidInfo = RaidInfo(row.DefenseRaidRoot, go, "icon_raid_defense");
    return row;
  }

  static RaidInfoPanelObjects RaidInfo(GameObject root, GameObject row, string icon)
  {
    // RaidInfoPanelObjects is created with new rather than AddComponent, so it is a plain object
    // holding references into the row.
    RaidInfoPanelObjects info = new RaidInfoPanelObjects();
    info.RaidNameLabel = Label(root, "RaidNameLabel");
    info.Icon = Child(root, "Icon").AddComponent<UISprite>();
    info.Icon.spriteName = icon;
    info.ImmortalIcon = Child(root, "ImmortalIcon").AddComponent<UISprite>();
    info.ResourcesRoot = Child(root, "Resources");
    info.AvailablePlunderLabel = Label(info.ResourcesRoot, "AvailablePlunderLabel");
    info.AvailablePlunder = Child(info.ResourcesRoot, "AvailablePlunder").AddComponent<UIResourceDisplay>();
    // The click goes to the row, not to root, so the row component receives OnStartRaidClicked for
    // both the attack and the defense panel. The collider is kept on the info object alongside the
    // button.
    info.StartRaidButton = Message(root, "StartRaidButton", row, "OnStartRaidClicked");
    info.StartRaidButtonCollider = info.StartRaidButton.AddComponent<BoxCollider>();
    info.StartRaidButtonLabel = Label(info.StartRaidButton, "Label");
    info.StartRaidLockedIcon = Child(root, "LockedIcon");
    info.StartRaidLockedIcon.AddComponent<UISprite>().spriteName = "icon_lock";
    info.StartRaidLockedIcon.SetActive(false);
    return info;
  }

  static void ChallengeWindow(GameObject go, GameObject raidPrefabs)
  {
    ChallengeWindow window = go.AddComponent<ChallengeWindow>();
    // Only the available tab's unselected sprite is stored. The completed tab stores both its
    // object and its sprite.
    GameObject available = Message(go, "AvailableTab", go, "OnIncompleteTabClicked");
    window.AvailableUnselected = Child(available, "Unselected").AddComponent<UISprite>();
    window.AvailableUnselected.spriteName = "tab_unselected";
    window.CompletedTab = Message(go, "CompletedTab", go, "OnCompleteTabClicked");
    window.CompleteUnselected = Child(window.CompletedTab, "Unselected").AddComponent<UISprite>();
    window.CompleteUnselected.spriteName = "tab_unselected";
    GameObject scroll = Child(go, "ScrollPanel");
    scroll.AddComponent<UIPanel>();
    window.DragPanel = scroll.AddComponent<UIDraggablePanel>();
    window.ItemGrid = Child(scroll, "Grid").AddComponent<UIGrid>();
    window.ItemGrid.arrangement = UIGrid.Arrangement.Vertical;
    // Challenge rows are stacked vertically, 90 units apart.
    window.ItemGrid.cellHeight = 90f;

    window.InfoPanel = Child(go, "InfoPanel").AddComponent<ChallengeInfoPanel>();
    window.InfoPanel.Content = Child(window.InfoPanel.gameObject, "Content");
    window.InfoPanel.TitleLabel = Label(window.InfoPanel.Content, "TitleLabel");
    window.InfoPanel.DescriptionLabel = Label(window.InfoPanel.Content, "DescriptionLabel");
    window.InfoPanel.RewardLabel = Label(window.InfoPanel.Content, "RewardLabel");
    window.SelectButton = Message(go, "SelectButton", go, "OnSelectClicked");
    Message(go, "BackButton", go, "OnBackButtonClicked");
    window.QAUnlockButton = Child(go, "QAUnlockButton");

    GameObject item = Child(Child(raidPrefabs, "ChallengeRows"), "ChallengeListItem");
    item.AddComponent<UIButton>();
    // Chained assignment stores the new ChallengeListItem as the window's prefab and keeps it in
    // row for the fields below.
    ChallengeListItem row = window.ChallengePrefab = item.AddComponent<ChallengeListItem>();
    row.NameLabel = Label(item, "NameLabel");
    row.RewardLabel = Label(item, "RewardLabel");
    row.SelectedBorder = Child(item, "SelectedBorder");
    row.SelectedBorder.AddComponent<UISprite>().spriteName = "selected_border";
    row.LockedIcon = Child(item, "LockedIcon");
    row.LockedIcon.AddComponent<UISprite>().spriteName = "icon_lock";
    row.CompletedIcon = Child(item, "CompletedIcon");
    row.CompletedIcon.AddComponent<UISprite>().spriteName = "icon_check";
  }

  /// Sets a serialized field declared on the target's class or one of its bases, as the scene file would.
  static void Put(object target, string field, object value)
  {
    // DeclaredOnly combined with walking BaseType is what reaches private fields of base classes,
    // which GetField on the subclass alone does not return. The most-derived declaration found
    // wins. If no class declares the field, a MissingFieldException names the runtime type.
    for (Type t = target.GetType(); t != null; t = t.BaseType)
    {
      FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (f == null) continue;
      f.SetValue(target, value);
      return;
    }
    throw new MissingFieldException(target.GetType().Name, field);
  }

  /// A [Serializable] part of a component (often a private nested class), made with its fields and set on the owner's field.
  static object Part(object owner, string field, params object[] fieldsAndValues)
  {
    for (Type t = owner.GetType(); t != null; t = t.BaseType)
    {
      // The lookup walk is the same as Put's. The value is then a new instance of the field's
      // declared type, built by New from the name and value pairs and returned to the caller.
      FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (f == null) continue;
      object part = New(f.FieldType, fieldsAndValues);
      f.SetValue(owner, part);
      return part;
    }
    throw new MissingFieldException(owner.GetType().Name, field);
  }

  /// A [Serializable] class (by type, or a nested class by its owner and name) made with its fields.
  static object New(Type type, params object[] fieldsAndValues)
  {
    // Passing true lets a non-public parameterless constructor be used. Pairs are read two at a
    // time while i+1 is inside the array, so a trailing name without a value is ignored. A
    // non-string name throws InvalidCastException, and an unknown field name throws from Put.
    object part = Activator.CreateInstance(type, true);
    for (int i = 0; i + 1 < fieldsAndValues.Length; i += 2) Put(part, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
    return part;
  }

  static Type Nested(Type owner, string name)
  {
    // Public and non-public nested types are both searched. An unknown name returns null, which
    // makes the following New call throw when it tries to create the instance.
    return owner.GetNestedType(name, BindingFlags.NonPublic | BindingFlags.Public);
  }
}
