using UnityEngine;
using Xunit;

// H2-H5: the home HUD's buttons, meters and menu bar, run through the program's own scene and typed commands.
public class HomeHudTests
{
  /// <summary>
  /// Looked up on each use because every test starts a new scene.
  /// </summary>
  static BuildUIController Ui { get { return (BuildUIController)Object.FindObjectOfType(typeof(BuildUIController)); } }

  // H4: each HUD button opens its window, one window at a time.
  [Fact]
  public void HudButtonsOpenTheirWindows()
  {
    Scene.Start();
    Assert.False(Ui.ShopWindow.gameObject.activeSelf);

    Host.Execute("tap UI Root/HUD/ShopButton");
    Assert.True(Ui.ShopWindow.gameObject.activeSelf);
    Assert.Equal(BuildUIController.State.Shop, BuildUIController.CurrentState);
    Assert.Equal(StringTables.Store["STORE_TITLE_MAIN"], Scene.Label("UI Root/ShopWindow/TitleLabel"));

    Host.Execute("tap UI Root/HUD/GuildButton");
    Assert.True(Ui.GuildWindow.activeSelf);
    Assert.False(Ui.ShopWindow.gameObject.activeSelf);
    Assert.Equal(BuildUIController.State.Guild, BuildUIController.CurrentState);

    // the player's notice asks for a badge
    Assert.NotNull(GameObject.Find("UI Root/HUD/NotificationsHudButton/Badge"));
    Host.Execute("tap UI Root/HUD/NotificationsHudButton");
    Assert.True(Ui.NotificationsWindow.activeSelf);
    Assert.False(Ui.GuildWindow.activeSelf);

    // a window closes by its close button or the back key
    Host.Execute("tap UI Root/NotificationsWindow/CloseButton");
    Assert.False(Ui.NotificationsWindow.activeSelf);
    // Closing returns the state to Initial, not to the guild window opened before.
    Assert.Equal(BuildUIController.State.Initial, BuildUIController.CurrentState);
    Host.Execute("tap UI Root/HUD/QuestButton");
    Assert.True(Ui.QuestWindow.activeSelf);
    Host.Execute("back");
    Assert.False(Ui.QuestWindow.activeSelf);
    Assert.Equal(BuildUIController.State.Initial, BuildUIController.CurrentState);
  }

  // H5: the raid button shows with enough gold, troops and a trap; in a PvP raid the trophy meters show the trophies
  // to win and lose against the match (Elo 410 against Murkdeep's 560).
  [Fact]
  public void RaidButtonFollowsGoldAndTrophyMetersShowInThePvpRaid()
  {
    Scene.Start();
    Assert.NotNull(GameObject.Find("UI Root/HUD/RaidButton"));

    int tier = GameManager.DungeonData.GetDungeonHeart().tier;
    uint cost = GameManager.CoreData.matchmaking_gold_cost[tier];
    // Leaves cost − 1 gold and the button hides; one more gold reaches exactly the cost and it
    // shows, so the check includes the cost.
    GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, GameManager.CurrentPlayer.gold - cost + 1, "test");
    Assert.Null(GameObject.Find("UI Root/HUD/RaidButton"));
    GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gold, 1, "test");
    Assert.NotNull(GameObject.Find("UI Root/HUD/RaidButton"));

    Host.Execute("tap UI Root/HUD/RaidButton");
    Host.Execute("wait 0.5");
    Host.Execute("tap UI Root/RaidWindow/SelectView/Grid/PvpRaidGridButton/PvpButton");
    Host.Execute("wait 2");
    const string trophies = "Dungeon/RaidUI/HUD/PossibleTrophies/";
    // Both values come from the gap between the player's Elo and the match's.
    Assert.Equal("+23", Scene.Label(trophies + "WinTrophyMeter/TrophyValue"));
    Assert.Equal("9", Scene.Label(trophies + "LoseTrophyMeter/TrophyValue"));
    Assert.Equal(StringTables.Ui["RAID_LABEL_TROPHY_LOSE"], Scene.Label(trophies + "LoseTrophyMeter/Label"));
  }

  // H2: a tap on the gold bar explains gold (the one gold mine's drip rate, the storage); a mana refill with too few gems asks for gems and charges nothing.
  [Fact]
  public void MeterHelpAndManaRefillRefusedWhenGemsAreShort()
  {
    Scene.Start();
    Host.Execute("tap UI Root/HUD/GoldMeter/Slider");
    Assert.Equal(StringTables.Ui["HUD_HELP_DIALOG_GOLD_TITLE"], Scene.Label("UI Root/HelpDialogPanel/Help Dialog(Clone)/TitleLabel"));
    Assert.Equal(GameManager.CurrentPlayer.MaxGold.ToString(), Scene.Label("UI Root/HelpDialogPanel/Help Dialog(Clone)/MaxStorageValue"));
    ResourceDrip drip = DkUtil.FindBehaviorOfType<ResourceDrip>(GameManager.CoreData.GetTieredBuildingData("gold_mine").GetTier(0).behaviors);
    Assert.Equal(StringTables.Building["FIELD_GOLD_PRODUCTION_FORMAT", DkUtil.GetModifiedDripRate(drip)], Scene.Label("UI Root/HelpDialogPanel/Help Dialog(Clone)/DripRateValue"));

    PlayerData player = GameManager.CurrentPlayer;
    uint cost = player.GetRefillManaCost();
    // Leaves cost − 1 gems, one short of a refill.
    player.DeductResource(ResourceMeter.Resource.Gems, player.gems - (cost - 1), "test");
    // The meter label is updated over time, so the run lets it show the new amount.
    Engine.Run(1f);
    Assert.Equal(DkUtil.FormatAmountText(cost - 1), Scene.Label("UI Root/HUD/GemsMeter/ValueLabel"));
    uint gems = player.gems, mana = player.mana;

    Host.Execute("tap UI Root/HUD/ManaMeter/AddResourceButton");
    Host.Execute("tap UI Root/HUD/ManaMeter/PurchaseButton");
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(gems, player.gems);
    Assert.Equal(mana, player.mana);

    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Assert.Null(GameObject.Find("UI Root/DialogWindow/Window"));
    // Confirming the dialog opens the shop on its gems category.
    Assert.Equal(ShopData.Category.Gems, Ui.ShopWindow.Category);
  }

  // H3: the collapse button (or a drag) slides the menu bar in; it collapses by itself 10 s later; its items open their windows.
  [Fact]
  public void MenuBarOpensAndAutoCollapses()
  {
    Scene.Start();
    Transform bar = GameObject.Find("UI Root/HUD/MenuBar").transform;
    float collapsed = bar.localPosition.x;

    Host.Execute("tap UI Root/HUD/MenuBar/CollapseButton");
    Engine.Run(1f);
    Assert.Equal(0f, bar.localPosition.x, 3);
    // A negative y scale on the icon marks the bar as open.
    Assert.True(bar.Find("CollapseButton/Icon").localScale.y < 0f);

    Host.Execute("tap UI Root/HUD/MenuBar/Grid/AchievementsButton");
    Assert.NotNull(GameObject.Find("UI Root/AchievementsWindow"));

    // 9.5 s after the item tap, and 10.5 s after opening, the bar is still open; 1 s later it has
    // collapsed.
    Engine.Run(9.5f);
    Assert.Equal(0f, bar.localPosition.x, 3);
    Engine.Run(1f);
    Assert.Equal(collapsed, bar.localPosition.x, 3);
    Assert.True(bar.Find("CollapseButton/Icon").localScale.y > 0f);

    // a drag to the right on the bar opens it, to the left collapses it
    Host.Execute("drag UI Root/HUD/MenuBar 40 0");
    Engine.Run(1f);
    Assert.Equal(0f, bar.localPosition.x, 3);
    Host.Execute("drag UI Root/HUD/MenuBar -40 0");
    Engine.Run(1f);
    Assert.Equal(collapsed, bar.localPosition.x, 3);
  }
}
