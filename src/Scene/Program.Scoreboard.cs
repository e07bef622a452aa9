/*
 * Builds the post-raid screens by creating child objects, adding UI components to them and filling
 * the components' fields, so each screen's script finds its parts already wired.
 * BuildScoreboardScene is the entry for the "you were attacked" dialog, the replays window's
 * scoreboard template and the reward chest. BuildVictoryDefeatWindow is public and is called on
 * its own for the raid scene. Fade and Grow make every tween disabled except the background fade,
 * so each reveal waits until its owning script enables it. ScoreboardItem builds the one
 * icon-with-count template that the end-of-raid window, the resupply list and the replay
 * scoreboard all share.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// After the raid: the victory/defeat scoreboard with its resupply offer (built for the raid scene),
// the "you were attacked" dialog, the replay scoreboard of the replays window, and the reward chest.
public static partial class Program
{
  static partial void BuildScoreboardScene(GameObject uiRoot, BuildUIController ui, GameObject prefabs)
  {
    // ReplayDialog fills the dialog's private view fields through reflection rather than through
    // public fields.
    ReplayDialog(uiRoot, prefabs);
    // uiRoot must already hold a child named "ReplayWindow"; Find returns null otherwise, and
    // reading gameObject on that null throws.
    ReplayScoreboard(uiRoot.transform.Find("ReplayWindow").gameObject, prefabs);
    ui.RewardWindow = Reward(uiRoot, prefabs);
    // the unit, spell and mana icons the scoreboards load by name, once CoreData has named the units and spells
    GameManager.PlayerDataSet -= IconPlaceholders;
    GameManager.PlayerDataSet += IconPlaceholders;
  }

  /// An effect (art the port lacks): a blank object whose particle system plays once, for a second, when it is played.
  internal static GameObject Effect(GameObject parent, string name)
  {
    GameObject go = Child(parent, name);
    ParticleSystem particles = go.AddComponent<ParticleSystem>();
    particles.loop = false;
    particles.duration = 1f;
    return go;
  }

  /// The icon images (art the port lacks): a blank texture under each name the scoreboard items load.
  static void IconPlaceholders()
  {
    // Returns early without data; the handler stays subscribed, so a later PlayerDataSet raise
    // fills the icons.
    if (GameManager.CoreData == null) return;
    // Mana has no entry in the creature or spell lists, so its icon name is added by hand.
    List<string> names = new List<string> { "icon_mana" };
    foreach (string creature in GameManager.CoreData.creatures) names.Add(DkUtil.GetCreatureSpriteName(creature, true));
    // Each spell yields two names, its default sprite and its small victory sprite; with 5
    // creatures and 3 spells the list holds 1 + 5 + 6 = 12 names.
    foreach (string spell in GameManager.CoreData.spells)
    {
      names.Add(DkUtil.GetSpellSpriteName(spell, DkUtil.SpellSpriteType.Default));
      names.Add(DkUtil.GetSpellSpriteName(spell, DkUtil.SpellSpriteType.VictorySmall));
    }
    // Only names that Resources.Load cannot find get a texture, so any existing resource under a
    // name is left as it is; the texture is named after its key.
    foreach (string name in names)
      if (Resources.Load(name) == null) Resources.Add(name, new Texture2D(64, 64) { name = name });
  }

  /// The reward chest: a 3D chest over the HUD, tapped open; the payout is added as it opens, then fades in.
  static RewardWindow Reward(GameObject uiRoot, GameObject prefabs)
  {
    GameObject go = Hidden(uiRoot, "RewardWindow");
    RewardWindow window = go.AddComponent<RewardWindow>();
    window.Parent = go;
    // The chest camera is switched off here, so it renders nothing until the reward window turns
    // it on.
    window.Camera3D = Child(go, "Camera3D").AddComponent<Camera>();
    window.Camera3D.gameObject.SetActive(false);
    // A press on the chest area sends OnPressed to the window object itself.
    window.ChestParent = Message(go, "ChestParent", go, "OnPressed");
    // The chest is built once under the prefabs root as a template, and ChestPrefab holds that
    // template object; the Lid transform is looked up only by this name.
    RewardChestController chest = Child(prefabs, "RewardChest").AddComponent<RewardChestController>();
    chest.Lid = Child(chest.gameObject, "Lid").transform;
    window.ChestPrefab = chest.gameObject;
    window.Payout = Child(go, "Payout").AddComponent<UIResourceDisplay>();
    // The payout reveal is a group holding a single 0.5 s grow from zero scale; it stays disabled
    // until the window starts it.
    window.RevealPayout = window.Payout.gameObject.AddComponent<UITweenGroup>();
    window.RevealPayout.Tweens = new UITweener[] { Grow(window.Payout.gameObject, 0.5f) };
    window.FooterParent = Child(go, "Footer");
    window.FooterLabel = Label(window.FooterParent, "Label");
    window.HoldTime = 1f;
    return window;
  }

  /// The scoreboard the raid shows at its end (RaidUIController.VictoryDefeatWindow), hidden until then.
  public static VictoryDefeatWindow BuildVictoryDefeatWindow(GameObject parent)
  {
    GameObject go = Hidden(parent, "VictoryDefeatWindow");
    VictoryDefeatWindow window = go.AddComponent<VictoryDefeatWindow>();
    // The hidden Templates object keeps the item templates and both effects out of sight; the
    // window copies or plays them from there.
    GameObject templates = Hidden(go, "Templates");
    window.MinionListItem = ScoreboardItem<ScoreboardCreatureListItem>(templates, "MinionListItem");
    window.SpellListItem = ScoreboardItem<ScoreboardListItem>(templates, "SpellListItem");

    // the background fades in first; its end starts the reveal
    window.Background = Child(go, "Background");
    window.Background.AddComponent<UISprite>().spriteName = "scoreboard_background";
    // This is the only tween in the window that is enabled at build time, so the background fade
    // starts as soon as the window is shown. When it finishes, NGUI sends BackgroundInFinished to
    // the window object.
    TweenAlpha fade = Fade(window.Background, 0f, 1f, 0.3f);
    fade.eventReceiver = go;
    fade.callWhenFinished = "BackgroundInFinished";
    fade.enabled = true;
    // A tap anywhere on the SkipScreen child, which lies over the background, asks the window to
    // skip the reveal.
    Message(window.Background, "SkipScreen", go, "OnSkipScreenClicked");
    window.VictoryVFX = Effect(templates, "VictoryVFX");
    window.DefeatVFX = Effect(templates, "DefeatVFX");

    // Each widget is a separate component; the window decides in which order their reveals run.
    window.HeaderWidget = Header(go);
    window.IconWidget = Icons(go, templates);
    window.ResourceWidget = ResourcesWidget(go);
    window.ItemWidget = Items(go);

    window.Horny = Child(go, "Horny");
    window.Horny.AddComponent<UISprite>().spriteName = "horny_scoreboard";
    window.HornyReveal = Fade(window.Horny, 0f, 1f, 0.3f);
    window.TempDreadstoneLabel = Label(go, "DreadstoneLabel");
    window.TempDreadstoneTween = Fade(window.TempDreadstoneLabel.gameObject, 0f, 1f, 0.3f);

    // the buttons: retry (a lost challenge) or resupply, and return, centred when alone
    window.RetryButtonAnchor = Child(go, "RetryButtonAnchor");
    Label(Message(window.RetryButtonAnchor, "RetryButton", go, "OnRetryButtonClicked"), "Label").text = "Retry";
    window.SummonButtonAnchor = Child(go, "SummonButtonAnchor");
    Label(Message(window.SummonButtonAnchor, "ResupplyButton", go, "OnResupplyButtonClicked"), "Label").text = "Resupply";
    GameObject back = Message(go, "ReturnButton", go, "OnReturnButtonClicked");
    // Both anchors sit on the same return button. The left one is offset by a quarter of the
    // screen width (-0.25 relative), and the centre one has no offset. Which one applies is left
    // to the window.
    window.CenterAnchorBackButton = back.AddComponent<UIAnchor>();
    window.LeftAnchorBackButton = back.AddComponent<UIAnchor>();
    window.LeftAnchorBackButton.relativeOffset = new Vector2(-0.25f, 0f);
    window.ReturnButtonLabel = Label(back, "Label");
    window.DkPremiumButton = Message(go, "DkPremiumButton", go, "OnDkPremiumButtonClicked");
    window.DkPremiumButtonReveal = Fade(window.DkPremiumButton, 0f, 1f, 0.3f);

    // The premium window's buttons message the premium window's own object, not the scoreboard.
    window.DkPremiumWindow = Hidden(go, "DkPremiumWindow").AddComponent<GetDKPremiumWindow>();
    GameObject premium = window.DkPremiumWindow.gameObject;
    window.DkPremiumWindow.CostLabel = Label(premium, "CostLabel");
    window.DkPremiumWindow.PayoutDisplay = Child(premium, "Payout").AddComponent<UIResourceDisplay>();
    Message(premium, "PurchaseButton", premium, "OnPurchaseClicked");
    Message(premium, "CloseButton", premium, "OnCloseClicked");

    // Resupply is built last and starts hidden; its icon template is kept under the same Templates
    // object as the scoreboard items.
    window.ResupplyWindow = Resupply(go, templates);
    return window;
  }

  static ResupplyWindow Resupply(GameObject parent, GameObject templates)
  {
    GameObject go = Hidden(parent, "ResupplyWindow");
    ResupplyWindow window = go.AddComponent<ResupplyWindow>();
    window.Title = Label(go, "Title");
    window.InfoLabel = Label(go, "InfoLabel");
    window.InfoLabel.text = "Replace what the raid used up?";
    window.Content = Child(go, "Content");
    // The UIPanel is added before the UIDraggablePanel on Content, because the draggable panel
    // scrolls the panel it shares an object with.
    window.Content.AddComponent<UIPanel>();
    window.DragPanel = window.Content.AddComponent<UIDraggablePanel>();
    window.Grid = Child(window.Content, "Grid").AddComponent<UIGrid>();
    window.IconPrefab = ScoreboardItem<ScoreboardListItem>(templates, "ResupplyIcon");
    GameObject confirm = Message(go, "ConfirmButton", go, "OnConfirmClicked");
    window.Cost = Child(confirm, "Cost").AddComponent<UIResourceDisplay>();
    // The close button sends OnClosedClicked to the resupply window.
    Message(go, "CloseButton", go, "OnClosedClicked");
    return window;
  }

  static VictoryDefeatHeader Header(GameObject window)
  {
    VictoryDefeatHeader header = Child(window, "Header").AddComponent<VictoryDefeatHeader>();
    header.Container = Child(header.gameObject, "Container");
    header.HeaderReveal = header.Container.AddComponent<UITweenGroup>();
    // The header's container grows from zero to full scale over 0.3 s when the group is played.
    header.HeaderReveal.Tweens = new UITweener[] { Grow(header.Container, 0.3f) };
    header.VictoryDefeatLabel = Label(header.Container, "VictoryDefeatLabel");
    // The damage and win-streak counters format their numbers through the given format keys. One
    // is a percent and the other a plain number.
    header.DamageLabel = Counter(header.Container, "DamageLabel", "GENERIC_PERCENT_FORMAT");
    header.WinStreakLabel = Counter(header.Container, "WinStreakLabel", "GENERIC_NUMBER_FORMAT");
    header.WavesObject = Child(header.Container, "Waves");
    header.WavesLabel = Label(header.WavesObject, "Label");
    header.StarContainer = Child(header.Container, "Stars");
    header.StarReveals = new List<TweenScale>();
    // Exactly three stars are built. Each star's grow tween takes header.NextStarDelay as its
    // duration, read from the freshly added header, so it is the field's initial value. For
    // example, a value of 0.25 gives each star a 0.25 s grow.
    for (int i = 0; i < 3; i++)
    {
      GameObject star = Child(header.StarContainer, "Star" + i);
      star.AddComponent<UISprite>().spriteName = "icon_raid_star";
      header.StarReveals.Add(Grow(star, header.NextStarDelay));
    }
    return header;
  }

  static VictoryDefeatIcons Icons(GameObject window, GameObject templates)
  {
    VictoryDefeatIcons icons = Child(window, "Icons").AddComponent<VictoryDefeatIcons>();
    icons.Root = Child(icons.gameObject, "Root");
    icons.Grid = Child(icons.Root, "Grid").AddComponent<UIGrid>();
    // Icons in the grid are spaced 80 units apart horizontally.
    icons.Grid.cellWidth = 80f;
    icons.IconPrefab = ScoreboardItem<ScoreboardListItem>(templates, "Icon");
    return icons;
  }

  static VictoryDefeatResources ResourcesWidget(GameObject window)
  {
    VictoryDefeatResources resources = Child(window, "Resources").AddComponent<VictoryDefeatResources>();
    GameObject go = resources.gameObject;
    resources.LootLabel = Label(go, "LootLabel");
    resources.LootLabel.text = "Your loot";
    resources.BonusLabel = Label(go, "BonusLabel");
    // the bonus label fades in with each bonus and out after the last, which ends the widget's reveal
    resources.BonusLabelReveal = Fade(resources.BonusLabel.gameObject, 0f, 1f, 0.3f);
    // The bonus label's tween sends its finish messages to the resources widget's object; no
    // callback name is set here.
    resources.BonusLabelReveal.eventReceiver = go;
    resources.TotalResources = ResourceGrid(go, "TotalResources");
    resources.BonusResources = ResourceGrid(go, "BonusResources");
    // StarBounces starts empty, and nothing in this builder adds to it.
    resources.StarBounces = new List<TweenScale>();
    return resources;
  }

  static VictoryDefeatResourceGrid ResourceGrid(GameObject parent, string name)
  {
    VictoryDefeatResourceGrid grid = Child(parent, name).AddComponent<VictoryDefeatResourceGrid>();
    GameObject go = grid.gameObject;
    grid.Divider = Child(go, "Divider");
    grid.ResourcesIcon = Child(go, "ResourcesIcon");
    // The whole grid fades in as one; no meter fades on its own.
    grid.ResourceReveal = Fade(go, 0f, 1f, 0.3f);
    // Grey (0.6, 0.6, 0.6) is the colour given for resources that were not earned.
    grid.UnearnedResourceColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    grid.GoldMeter = GridMeter(grid, "Gold", ResourceMeter.Resource.Gold);
    grid.StoneMeter = GridMeter(grid, "Stone", ResourceMeter.Resource.Stone);
    // The Battle resource's meter is named "Points".
    grid.PointsMeter = GridMeter(grid, "Points", ResourceMeter.Resource.Battle);
    grid.GemsMeter = GridMeter(grid, "Gems", ResourceMeter.Resource.Gems);
    // Each full label is placed in its meter's cell, the parent of the meter. Only gold and stone
    // get one, and both start hidden.
    grid.GoldFullLabel = Label(grid.GoldMeter.transform.parent.gameObject, "FullLabel");
    grid.StoneFullLabel = Label(grid.StoneMeter.transform.parent.gameObject, "FullLabel");
    grid.GoldFullLabel.text = grid.StoneFullLabel.text = "Full";
    grid.GoldFullLabel.gameObject.SetActive(false);
    grid.StoneFullLabel.gameObject.SetActive(false);
    return grid;
  }

  // A meter in its own grid cell, showing the amounts the scoreboard gives it (no player source).
  static ResourceMeter GridMeter(VictoryDefeatResourceGrid grid, string name, ResourceMeter.Resource resource)
  {
    GameObject cell = Child(grid.gameObject, name + "Cell");
    ResourceMeter meter = Child(cell, name + "Meter").AddComponent<ResourceMeter>();
    meter.ResourceType = resource;
    // With Source None the meter follows no player total and shows only the amounts the scoreboard
    // hands it.
    meter.ResourceSource = ResourceMeter.Source.None;
    meter.Icon = Child(meter.gameObject, "Icon").AddComponent<UISprite>();
    meter.Icon.spriteName = DkUtil.GetResourceSpriteName(resource);
    meter.ValueLabel = Label(meter.gameObject, "Value");
    meter.TextColorOnStatic = Color.white;
    // While its value animates the text turns yellow (1, 0.9, 0.2); it turns white again when the
    // value is static. Each animation lasts at most 0.9 s.
    meter.TextColorOnAnimate = new Color(1f, 0.9f, 0.2f, 1f);
    meter.maxInterpolateDuration = 0.9f;
    // grid.Meters must already be a list on the new component; this line only appends to it, one
    // entry per meter in call order.
    grid.Meters.Add(meter);
    return meter;
  }

  static VictoryDefeatItems Items(GameObject window)
  {
    VictoryDefeatItems items = Child(window, "Items").AddComponent<VictoryDefeatItems>();
    items.Root = Child(items.gameObject, "Root");
    items.TrophyLabel = Label(items.Root, "TrophyLabel");
    items.ImmortalObject = Child(items.Root, "Immortal");
    items.ImmortalIcon = Child(items.ImmortalObject, "Icon").AddComponent<UISprite>();
    items.RevealTween = items.Root.AddComponent<UITweenGroup>();
    items.RevealTween.Tweens = new UITweener[] { Fade(items.Root, 0f, 1f, 0.3f) };
    return items;
  }

  /// An icon of a unit, spell or mana with its count, tweened in by scale.
  static T ScoreboardItem<T>(GameObject parent, string name) where T : ScoreboardListItem
  {
    T item = Child(parent, name).AddComponent<T>();
    GameObject go = item.gameObject;
    item.Background = Child(go, "Background");
    item.IconView = Child(go, "IconView");
    // The small icon object carries a UISprite, a UIImage and a UITexture; the full icon view gets
    // only the image and the texture.
    item.Icon = Child(item.IconView, "Icon").AddComponent<UISprite>();
    item.IconImage = item.Icon.gameObject.AddComponent<UIImage>();
    item.Icon.gameObject.AddComponent<UITexture>();
    item.FullIconView = Child(go, "FullIconView");
    item.FullIconImage = item.FullIconView.AddComponent<UIImage>();
    item.FullIconView.AddComponent<UITexture>();
    item.CountObject = Child(go, "Count");
    item.CountLabel = Label(item.CountObject, "Label");
    item.LevelObject = Child(go, "Level");
    item.LevelLabel = Label(item.LevelObject, "Label");
    item.IconFill = Child(go, "Fill").AddComponent<UISprite>();
    // The mana background colour is blue (0.3, 0.4, 1).
    item.ManaBackgroundColor = new Color(0.3f, 0.4f, 1f, 1f);
    // The item grows in over 0.2 s.
    item.TweenIn = Grow(go, 0.2f);
    return item;
  }

  static UILabelCounter Counter(GameObject parent, string name, string formatKey)
  {
    UILabelCounter counter = Child(parent, name).AddComponent<UILabelCounter>();
    // The counter's label is added to the counter's own object, so the counter and its text share
    // one transform.
    counter.Label = counter.gameObject.AddComponent<UILabel>();
    counter.FormatKey = formatKey;
    return counter;
  }

  static TweenAlpha Fade(GameObject go, float from, float to, float duration)
  {
    TweenAlpha tween = go.AddComponent<TweenAlpha>();
    tween.from = from;
    tween.to = to;
    tween.duration = duration;
    // NGUI tweeners play while enabled, so each fade stays still until its owner enables it or
    // plays it.
    tween.enabled = false;
    return tween;
  }

  static TweenScale Grow(GameObject go, float duration)
  {
    TweenScale tween = go.AddComponent<TweenScale>();
    // The scale runs from zero to one, so a grown object pops in from nothing to its normal size.
    tween.from = Vector3.zero;
    tween.to = Vector3.one;
    tween.duration = duration;
    tween.enabled = false;
    return tween;
  }

  /// "You were attacked": the defences since the last look, then the way to their replays.
  static void ReplayDialog(GameObject uiRoot, GameObject prefabs)
  {
    GameObject go = Child(uiRoot, "ReplayDialogWindow");
    ReplayDialogWindow dialog = go.AddComponent<ReplayDialogWindow>();
    // The dialog's object stays active while its inner Window starts hidden. Field values are
    // assigned by name through Set because the dialog's fields are not public.
    GameObject window = Hidden(go, "Window");
    Set(dialog, "Window", window);
    Set(dialog, "WindowTitle", Label(window, "TitleLabel"));
    Set(dialog, "HappyHorny", Child(window, "HappyHorny"));
    Set(dialog, "ScaredHorny", Child(window, "ScaredHorny"));
    Message(window, "CloseButton", go, "OnCloseClick");

    // View must create and store each view object before Set can fill that view's fields.
    object rank = View(dialog, "Rank");
    GameObject rankView = Child(window, "RankView");
    Set(rank, "ViewParent", rankView);
    Message(rankView, "ContinueButton", go, "OnContinueClick");

    object replays = View(dialog, "Replays");
    GameObject replaysView = Child(window, "ReplaysView");
    Set(replays, "ViewParent", replaysView);
    UIGrid grid = Child(replaysView, "Grid").AddComponent<UIGrid>();
    grid.arrangement = UIGrid.Arrangement.Vertical;
    Set(replays, "Grid", grid);
    Set(replays, "Trophies", Child(replaysView, "Trophies").AddComponent<UIResourceDisplay>());
    GameObject left = Child(replaysView, "LeftButtonPosition");
    GameObject middle = Child(replaysView, "MiddleButtonPosition");
    Set(replays, "LeftButtonPosition", left.transform);
    Set(replays, "MiddleButtonPosition", middle.transform);
    // The replays button sits under the middle position; the left position is handed to the view
    // empty.
    GameObject replaysButton = Message(middle, "ReplaysButton", go, "OnBattleReplaysClick");
    Label(replaysButton, "Label").text = "Battle replays";
    Set(replays, "ReplaysButton", replaysButton);
    GameObject rearm = Message(replaysView, "RearmButton", go, "OnRearmClick");
    Label(rearm, "Label").text = "Rearm traps";
    Set(replays, "RearmButton", rearm);

    // The list item is built once as a template under the prefabs root and given to the replays
    // view as ListItemPrefab.
    ReplayDialogWindowListItem item = Child(prefabs, "ReplayDialogWindowListItem").AddComponent<ReplayDialogWindowListItem>();
    item.NameLabel = Label(item.gameObject, "NameLabel");
    item.ResultLabel = Label(item.gameObject, "ResultLabel");
    item.TrophyLabel = Label(item.gameObject, "TrophyLabel");
    item.Stolen = Child(item.gameObject, "Stolen").AddComponent<UIResourceDisplay>();
    Set(replays, "ListItemPrefab", item);
  }

  // The dialog's views are private serializable classes, as the scene file holds them.
  static object View(ReplayDialogWindow dialog, string field)
  {
    // Only private and other non-public instance fields are searched. A name that does not exist
    // gives null, and the next line then throws.
    FieldInfo f = typeof(ReplayDialogWindow).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
    // Passing true lets Activator use a non-public parameterless constructor.
    object view = Activator.CreateInstance(f.FieldType, true);
    f.SetValue(dialog, view);
    return view;
  }

  /// The battle replays window (MenuUIController.ReplayWindow): a scrolling list of the defences' scoreboards, each
  /// with revenge and replay.
  static void ReplayScoreboard(GameObject replayWindow, GameObject prefabs)
  {
    ReplayWindow replays = replayWindow.AddComponent<ReplayWindow>();
    Message(replayWindow, "CloseButton", replayWindow, "OnCloseClicked");
    GameObject scroll = Child(replayWindow, "ScrollPanel");
    // Clipping shows a 600 by 400 area centred on the panel.
    scroll.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 600f, 400f);
    replays.DraggablePanel = scroll.AddComponent<UIDraggablePanel>();
    // A drag scale of (0, 1, 0) lets the list scroll only vertically.
    replays.DraggablePanel.scale = new Vector3(0f, 1f, 0f);
    replays.Grid = Child(scroll, "Grid").AddComponent<UIGrid>();
    replays.Grid.arrangement = UIGrid.Arrangement.Vertical;
    // Rows are 400 high, the same as the clip height. One scoreboard therefore fills the view; for
    // example, the third row starts 800 below the first.
    replays.Grid.cellHeight = 400f;
    // The scoreboard is a template under the prefabs root; the replays window makes its rows from
    // ScoreboardPrefab.
    ReplayScoreboardWindow board = Child(prefabs, "Scoreboard").AddComponent<ReplayScoreboardWindow>();
    replays.ScoreboardPrefab = board;
    GameObject go = board.gameObject;
    board.Background = go.AddComponent<UISprite>();
    board.Background.spriteName = "scoreboard_background";
    board.VictoryColor = new Color(0.2f, 0.8f, 0.2f, 1f);
    board.DefeatColor = new Color(0.8f, 0.2f, 0.2f, 1f);
    board.VictoryDefeatLabel = Label(go, "VictoryDefeatLabel");
    board.TimeElapsed = Label(go, "TimeElapsed");
    board.DamagePercent = Label(go, "DamagePercent");
    GameObject stars = Child(go, "Stars");
    board.Stars = new UISprite[3];
    for (int i = 0; i < 3; i++) board.Stars[i] = Child(stars, "Star" + i).AddComponent<UISprite>();
    board.PlayerName = Label(go, "PlayerName");
    board.GuildIcon = Child(go, "GuildIcon").AddComponent<GuildIcon>();
    board.GuildIcon.Icon = Child(board.GuildIcon.gameObject, "Icon").AddComponent<UISprite>();
    board.GuildIcon.Banner = Child(board.GuildIcon.gameObject, "Banner").AddComponent<UISprite>();
    board.GuildName = Label(go, "GuildName");
    board.PlayerEvilResourceDisplay = Child(go, "PlayerTrophies").AddComponent<UIResourceDisplay>();
    board.LeagueIcon = Child(go, "LeagueIcon").AddComponent<LeagueOfEvilIcon>();
    board.LeagueIcon.Icon = Child(board.LeagueIcon.gameObject, "Icon").AddComponent<UISprite>();
    board.LeagueIcon.Name = Label(board.LeagueIcon.gameObject, "Name");
    board.MainResourceDisplay = Child(go, "Resources").AddComponent<UIResourceDisplay>();
    board.ELODeltaResourceDisplay = Label(go, "TrophyDelta");
    board.MinionsParent = Child(go, "Minions").AddComponent<UIGrid>();
    board.MinionsParent.cellWidth = 80f;
    // The minion template also sits under the prefabs root, apart from the scoreboard template.
    board.MinionListItem = ScoreboardItem<ScoreboardCreatureListItem>(prefabs, "ScoreboardCreatureListItem");
    // revenge and replay leave the replays window for the raid
    board.RevengeButton = Message(go, "RevengeButton", go, "OnRevengeClicked");
    Label(board.RevengeButton, "Label").text = "Revenge";
    // Each of the two buttons gets a second message that closes the replays window. This is the
    // same OnCloseClicked call that its close button sends.
    CloseToo(board.RevengeButton, replayWindow);
    board.ReplayButton = Message(go, "ReplayButton", go, "OnReplayClicked");
    Label(board.ReplayButton, "Label").text = "Replay";
    CloseToo(board.ReplayButton, replayWindow);
    // The revenge bonus is a child of the revenge button, so it is shown and hidden with that
    // button.
    board.RevengeBonus = Child(board.RevengeButton, "RevengeBonus");
    board.RevengeBonusRevengeLabel = Label(board.RevengeBonus, "RevengeLabel");
    board.RevengeBonusGemsLabel = Label(board.RevengeBonus, "GemsLabel");
    // a drag on the scoreboard scrolls the list
    board.DragPanelContents = new UIDragPanelContents[] { go.AddComponent<UIDragPanelContents>() };
  }

  // A second message on a button: after its own handler, the window holding it closes.
  static void CloseToo(GameObject button, GameObject window)
  {
    // A button can carry several UIButtonMessage components, and each one sends its own function
    // call to its own target.
    UIButtonMessage message = button.AddComponent<UIButtonMessage>();
    message.target = window;
    message.functionName = "OnCloseClicked";
  }
}
