using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// S1-S8: the shop and purchases, run through the program's own scene and typed commands.
public class ShopTests
{
  /// <summary>
  /// All shop buttons live under this grid. A button's path is this prefix plus its GameObject
  /// name.
  /// </summary>
  const string c_grid = "UI Root/ShopWindow/ScrollPanel/View/ButtonGrid/";

  /// <summary>
  /// Looked up on every access: each test starts a new scene, and a cached controller would outlive
  /// it.
  /// </summary>
  static BuildUIController Ui { get { return (BuildUIController)UnityEngine.Object.FindObjectOfType(typeof(BuildUIController)); } }
  static ShopView View { get { return Ui.ShopWindow.View; } }

  static ShopItemButton Item(string name)
  {
    // First throws when no button has the name, so a missing item fails the test here.
    return View.Buttons.First(b => b.ItemData.Name == name);
  }

  // The program as freshly installed, outside any raid (a test that ended inside one leaves its combat type behind),
  // once the login's achievement pop-ups have run (the tournament splash stays up; it holds back the tournament reward).
  static void Start()
  {
    GameManager.CombatType = default(dkprotocol.CombatType);
    PlayerPrefs.DeleteAll();
    Scene.Start();
    Engine.Run(7f);
  }

  static PlayerData Resync()
  {
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    Engine.Run(0.2f);
    return GameManager.CurrentPlayer;
  }

  static string Path(ShopItemButton button)
  {
    // Buttons are tapped by path, so their GameObject names must be unique within the grid.
    return c_grid + button.name;
  }

  // S1/S2: the shop's categories open their items; a resource pack spends gems and fills storage; one the gems
  // don't cover asks for gems and changes nothing; a room goes to the build cursor, and a touch on free floor places
  // it under construction for its gold (the server keeps both purchases).
  [Fact]
  public void CategoriesOpenAndResourcePacksAreBought()
  {
    Start();
    Host.Execute("tap UI Root/HUD/ShopButton");
    // Six category buttons. Button 0 opens Rooms, button 4 the resources (checked by the title
    // below).
    Assert.Equal(6, View.Buttons.Count);
    Assert.Equal("Rooms", Scene.Label(c_grid + "ShopItemButton0/NameLabel"));

    Host.Execute("tap " + c_grid + "ShopItemButton4");
    Assert.Equal(StringTables.Store["STORE_TITLE_RESOURCES"], Scene.Label("UI Root/ShopWindow/TitleLabel"));
    PlayerData player = GameManager.CurrentPlayer;
    uint gold = player.gold, gems = player.gems;
    // The 25 % gold pack: with 1000 free gold it brings 250, at the gem price CoreData gives for
    // that amount.
    ShopResourceItemData quarter = (ShopResourceItemData)Item(StringTables.Store["STORE_GOLD_TITLE", 25]).ItemData;
    Host.Execute("tap " + Path(Item(quarter.Name)));
    Assert.Equal(gold + quarter.Amount, player.gold);
    Assert.Equal(gems - quarter.GemCost, player.gems);

    ShopItemButton full = Item(StringTables.Store["STORE_STONE_TITLE", 100]);
    // The 100 % stone pack shows disabled because the gems don't cover it, yet a tap still reaches
    // the not-enough-gems dialog.
    Assert.False(full.Button.isEnabled);
    uint stone = player.stone;
    Host.Execute("tap " + Path(full));
    // The dialog needs a short run before its title can be read.
    Engine.Run(0.1f);
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(stone, player.stone);
    Assert.Equal(gems - quarter.GemCost, player.gems);
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");

    // a building's info zooms it in front of the others, back zooms it out
    Host.Execute("tap UI Root/HUD/ShopButton");
    Host.Execute("tap " + c_grid + "ShopItemButton0");
    Host.Execute("tap " + Path(Item("gold_mine")) + "/InfoButton");
    Engine.Run(0.5f);
    // The zoomed button is at 1.2 scale, compared to three decimal places.
    Assert.Equal(1.2f, Item("gold_mine").transform.localScale.x, 3);
    Assert.True(Item("library").Overlay.activeSelf);
    Assert.False(Item("gold_mine").Overlay.activeSelf);
    BackKeyController.GoBack();
    Engine.Run(0.5f);
    Assert.Equal(1f, Item("gold_mine").transform.localScale.x, 3);
    Assert.False(Item("library").Overlay.activeSelf);

    Host.Execute("tap " + Path(Item("gold_mine")));
    Assert.Equal(BuildUIController.State.BuildingPlacement, BuildUIController.CurrentState);
    Assert.False(Ui.ShopWindow.gameObject.activeSelf);
    Assert.NotNull(GameObject.Find("Dungeon/SelectionArrows"));   // the footprint while placing

    gold = player.gold;
    // (3, 2) is free floor. Placing there charges 150 gold and leaves tier -1, meaning under
    // construction with a BuildJob on its tile.
    Host.Execute("touch 3 2");
    Building mine = GameManager.Layout.GetBuildingAt(new IntVector2(3, 2));
    Assert.Equal(-1, mine.Tier);
    Assert.IsType<BuildJob>(GameManager.JobManager.GetJobAt(mine.Tile));
    Assert.Equal(gold - 150, player.gold);
    Assert.Equal(BuildUIController.State.Initial, BuildUIController.CurrentState);
    PlayerData synced = Resync();
    Assert.Equal(gold - 150, synced.gold);
    Assert.Equal(gems - quarter.GemCost, synced.gems);
    Assert.Equal(-1, synced.Dungeon.buildings.Find(b => b.x == 3 && b.y == 2).tier);
  }

  // S3: a gem pack goes to the billing stand-in, which answers unpaid: the error dialog shows, no gems are granted
  // and the transaction is closed.
  [Fact]
  public void UnpaidGemPurchaseGrantsNothing()
  {
    Start();
    Host.Execute("tap UI Root/HUD/GemsMeter/AddResourceButton");
    Assert.Equal(ShopData.Category.Gems, Ui.ShopWindow.Category);
    uint gems = GameManager.CurrentPlayer.gems;
    // Exactly one transaction must be added by the tap below.
    int before = NimbleBridge_MTX.Transactions.Count;

    Host.Execute("tap " + Path(Item("Pile of gems")));
    Engine.Run(0.5f);
    Assert.Equal(StringTables.Ui["DIALOG_PURCHASE_UNKNOWN_ERROR_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(gems, GameManager.CurrentPlayer.gems);
    Assert.Equal(before + 1, NimbleBridge_MTX.Transactions.Count);
    Assert.Empty(NimbleBridge_MTX.OpenTransactions);
    // No transaction is left pending to block the next purchase.
    Assert.True(MTXResolutionCache.AllowNewPurchase());
  }

  // S3: only a test's own call makes the billing stand-in pay; a paid transaction grants its gems once and is finalized.
  [Fact]
  public void PaidGemPurchaseGrantsOnceAndIsFinalized()
  {
    Start();
    Host.Execute("tap UI Root/HUD/GemsMeter/AddResourceButton");
    uint gems = GameManager.CurrentPlayer.gems;
    // PayPurchases is static. The finally turns it off even when the tap throws, so later tests
    // keep the unpaid answer.
    NimbleBridge_MTX.PayPurchases = true;
    try
    {
      Host.Execute("tap " + Path(Item("Pile of gems")));
      Engine.Run(1f);
    }
    finally
    {
      NimbleBridge_MTX.PayPurchases = false;
    }
    NimbleBridge_MTXTransaction transaction = NimbleBridge_MTX.Transactions.Last();
    Assert.Equal(NimbleBridge_MTXTransaction.State.COMPLETE, transaction.GetTransactionState());
    Assert.Empty(NimbleBridge_MTX.OpenTransactions);
    // The pile is 500 gems. No dialog is left open on success.
    Assert.Equal(gems + 500, GameManager.CurrentPlayer.gems);
    Assert.Null(GameObject.Find("UI Root/DialogWindow/Window"));

    // the same transaction again is refused by the server
    MTXManager.ValidatePurchase(transaction);
    Engine.Run(0.5f);
    Assert.Equal(gems + 500, GameManager.CurrentPlayer.gems);
  }

  // S5: the menu bar's dreadstone item opens the conversion window; + held speeds up, - below 0 stays at 0;
  // convert turns the dreadstones into gems on the client and the server.
  [Fact]
  public void DreadstonesConvertToGems()
  {
    Start();
    // the login news are paid on the server at login, on the client by their pop-up: a sync brings both in step
    PlayerData player = Resync();
    uint dreadstones = player.Dreadstones, gems = player.gems;
    Host.Execute("tap UI Root/HUD/MenuBar/Grid/ConversionButton");
    // Holding minus at zero keeps the amount at zero, and convert stays disabled.
    Host.Execute("hold UI Root/DreadstoneConversionWindow/DecreaseButton 0.5");
    Assert.Equal("+0", Scene.Label("UI Root/DreadstoneConversionWindow/GemLabel"));
    Assert.False(GameObject.Find("UI Root/DreadstoneConversionWindow/ConvertButton").GetComponent<UIButton>().isEnabled);

    Host.Execute("tap UI Root/DreadstoneConversionWindow/IncreaseButton");
    Host.Execute("tap UI Root/DreadstoneConversionWindow/IncreaseButton");
    Engine.Run(0.1f);
    Assert.Equal("+2", Scene.Label("UI Root/DreadstoneConversionWindow/GemLabel"));
    Host.Execute("hold UI Root/DreadstoneConversionWindow/IncreaseButton 0.8");
    // The held amount is read back from the label and used for every total below. More than 4
    // means the hold repeated beyond the two taps.
    int held = int.Parse(Scene.Label("UI Root/DreadstoneConversionWindow/GemLabel").TrimStart('+'));
    Assert.True(held > 4, "held + repeats: " + held);

    Host.Execute("tap UI Root/DreadstoneConversionWindow/ConvertButton");
    Assert.Null(GameObject.Find("UI Root/DreadstoneConversionWindow"));
    // The same amount leaves the dreadstones and reaches the gems, one for one.
    Assert.Equal(dreadstones - (uint)held, player.Dreadstones);
    Assert.Equal(gems + (uint)held, player.gems);
    Assert.Equal(gems + (uint)held, Resync().gems);
  }

  // S7: the player's data carries a spender offer running since the start: the window shows once the UI is idle, the HUD banner and timer
  // follow it; continue tells the server and opens the gem shop; a first purchase then wins the imp.
  [Fact]
  public void SpenderOfferShowsAndItsRewardGrantsAnImp()
  {
    Start();
    // the offer waits for the login's what's new and tournament news to be seen
    Assert.Null(GameObject.Find("UI Root/SpenderConversionOfferWindow"));
    Host.Execute("tap WhatsNewWindow/WindowRoot/BackButton");
    Host.Execute("tap UI Root/TournamentQualifiedSplash/Splash/BackButton");
    Host.Execute("tap UI Root/TournamentWinnerPanel/TournamentWinnerSplash/ReturnToDungeonButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Engine.Run(0.5f);
    Assert.Equal(StringTables.Ui["NEW_USER_CONVERSION_BUNDLE_TITLE"], Scene.Label("UI Root/SpenderConversionOfferWindow/Title"));
    Assert.NotNull(GameObject.Find("UI Root/SpenderConversionOfferWindow/PromoImp/OfferPose"));
    Assert.Equal(StringTables.Store["STORE_IMP_BUNDLE_02"], Scene.Label("UI Root/HUD/SpenderOfferBanner/BannerLabel"));

    Host.Execute("tap UI Root/SpenderConversionOfferWindow/ContinueButton");
    Assert.Null(GameObject.Find("UI Root/SpenderConversionOfferWindow"));
    Assert.Equal(ShopData.Category.Gems, Ui.ShopWindow.Category);
    Assert.True(Ui.ShopWindow.gameObject.activeSelf);

    uint imps = (uint)GameManager.CurrentPlayer.num_imps;
    NimbleBridge_MTX.PayPurchases = true;
    try
    {
      Host.Execute("tap " + Path(Item("Pile of gems")));
      Engine.Run(1f);
    }
    finally
    {
      NimbleBridge_MTX.PayPurchases = false;
    }
    Assert.Equal(StringTables.Ui["NEW_USER_BUNDLE_AWARD_TITLE"], Scene.Label("UI Root/SpenderConversionOfferWindow/Title"));
    Assert.NotNull(GameObject.Find("UI Root/SpenderConversionOfferWindow/PromoImp/CelebrationPose"));
    Host.Execute("tap UI Root/SpenderConversionOfferWindow/ContinueButton");
    // The imp comes with the award window's continue, not with the purchase.
    Assert.Equal(imps + 1, (uint)GameManager.CurrentPlayer.num_imps);
    Assert.Equal(ShopData.Category.Imps, Ui.ShopWindow.Category);
    Assert.Null(GameObject.Find("UI Root/HUD/SpenderOfferBanner"));
  }

  // S4: the stand-in's boulder trap under construction offers its speed-up: too few gems ask for gems; a first tap
  // starts the countdown, a second calls it off, and when the countdown ends the build is finished for its gems.
  [Fact]
  public void SpeedUpCountsDownCancelsAndRushesTheBuilding()
  {
    Start();
    PlayerData player = Resync();     // the login news paid in step on both sides
    IntVector2 tile = new IntVector2(5, 4);
    // The rush price is taken from the job itself, so this test doesn't depend on the trap's
    // price.
    uint cost = GameManager.JobManager.GetJobAt(tile).RushGems();

    uint gems = player.gems;
    // This leaves exactly cost - 1 gems: 100 gems at a cost of 30 deducts 71 and leaves 29. The
    // player must hold at least cost - 1 gems, or the uint subtraction wraps.
    player.DeductResource(ResourceMeter.Resource.Gems, gems - (cost - 1), "test");
    Host.Execute("touch 5 4");
    Host.Execute("tap UI Root/SpeedUpButton");
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");
    // Gives back exactly what was deducted, so gems is the starting amount again.
    player.AddResource(ResourceMeter.Resource.Gems, gems - (cost - 1), "test");

    Host.Execute("tap UI Root/SpeedUpButton");
    Assert.NotNull(GameObject.Find("UI Root/SpeedUpButton/CancelLabel"));
    Host.Execute("tap UI Root/SpeedUpButton");
    Assert.Null(GameObject.Find("UI Root/SpeedUpButton/CancelLabel"));
    // Cancelled, the countdown's three seconds pass with no build finished and no gems taken.
    Host.Execute("wait 3");
    Assert.Equal(-1, GameManager.Layout.GetBuildingAt(tile).Tier);
    Assert.Equal(gems, player.gems);

    Host.Execute("tap UI Root/SpeedUpButton");
    Host.Execute("wait 3");
    // Tier 0 means the build is done; the button goes with it.
    Assert.Equal(0, GameManager.Layout.GetBuildingAt(tile).Tier);
    Assert.Equal(gems - cost, player.gems);
    Assert.Null(GameObject.Find("UI Root/SpeedUpButton"));
    Assert.Equal(gems - cost, Resync().gems);
  }

  // S6: a cost shows its resource's icon and amount (or "free"), coloured by the scheme for what the player can
  // afford (whatever colour the scheme gives it), and follows the player's resource as it changes.
  [Fact]
  public void CostDisplayColoursWhatThePlayerCanAfford()
  {
    Start();
    GameObject go = new GameObject("CostDisplay");
    go.transform.SetParent(GameObject.Find("UI Root").transform, false);
    CostDisplay display = go.AddComponent<CostDisplay>();
    display.ParentObject = go;
    display.Icon = new GameObject("Icon").AddComponent<UISprite>();
    display.Label = new GameObject("Label").AddComponent<UILabel>();
    PlayerData player = GameManager.CurrentPlayer;

    // One gold more than the player has, so it can't be afforded.
    display.SetCost(new Currency(player.gold + 1, ResourceMeter.Resource.Gold));
    Assert.Equal(DkUtil.GetResourceSpriteName(ResourceMeter.Resource.Gold), display.Icon.spriteName);
    Assert.Equal(StringTables.Ui["GENERIC_NUMBER_FORMAT", player.gold + 1], display.Label.text);
    Assert.Equal(ImmortalWindowColorScheme.GetColor(ImmortalWindowColorScheme.PurchaseCost.Options.NotAffordable), display.Label.color);
    Assert.False(display.CanAfford);
    // Gold now equals the cost, and an equal amount counts as affordable. The colour follows
    // without another SetCost.
    player.AddResource(ResourceMeter.Resource.Gold, 1, "test");
    Assert.Equal(ImmortalWindowColorScheme.GetColor(ImmortalWindowColorScheme.PurchaseCost.Options.Affordable), display.Label.color);
    Assert.True(display.CanAfford);
    Color green = new Color(0.4f, 1f, 0.4f, 1f);
    ImmortalWindowColorScheme.Instance.Cost.Affordable = green;   // a scheme whose affordable colour is not white
    display.SetCost(new Currency(player.gold, ResourceMeter.Resource.Gold));
    Assert.Equal(green, display.Label.color);
    Assert.True(display.CanAfford);

    // The private field is found by its name: after a rename GetField returns null and this line
    // throws.
    typeof(CostDisplay).GetField("m_displayZeroCostAsFree", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(display, true);
    // A zero cost with the flag set shows "free", yet still sets the resource's icon.
    display.SetCost(new Currency(0, ResourceMeter.Resource.Gems));
    Assert.Equal(StringTables.Store["STORE_RESOURCE_COST_FREE"], display.Label.text);
    Assert.Equal(DkUtil.GetResourceSpriteName(ResourceMeter.Resource.Gems), display.Icon.spriteName);
  }

  // S8: a building priced in more combat points than the player has stays out of the build cursor: the shop shows
  // the shortfall and the premium's bonus until closed; with the points, it goes to the cursor.
  [Fact]
  public void TooFewCombatPointsShowTheShortfall()
  {
    Start();
    PlayerData player = GameManager.CurrentPlayer;
    Host.Execute("tap UI Root/HUD/ShopButton");
    Host.Execute("tap " + c_grid + "ShopItemButton1");
    ShopItemButton trap = Item("boulder_trap");
    uint cost = trap.ItemData.CombatPointsDeductibleCost;
    // The fresh player has fewer combat points than the trap costs.
    Assert.True(cost > player.combat_points_deductable);
    Host.Execute("tap " + Path(trap));
    // The shortfall shown is the cost minus the points held: cost 300 with 120 held shows 180.
    Assert.Equal(DkUtil.FormatAmountText(cost - player.combat_points_deductable), Scene.Label("UI Root/ShopWindow/InsufficientCombatPoints/CombatPointsLabel"));
    Assert.Equal(StringTables.Ui["DIALOG_INSUFFICIENT_COMBAT_POINTS_PREMIUM", "+50%"], Scene.Label("UI Root/ShopWindow/InsufficientCombatPoints/PremiumDescriptionLabel"));
    Assert.NotEqual(BuildUIController.State.BuildingPlacement, BuildUIController.CurrentState);
    Host.Execute("tap UI Root/ShopWindow/InsufficientCombatPoints/CloseButton");
    Assert.Null(GameObject.Find("UI Root/ShopWindow/InsufficientCombatPoints"));

    // Adding the whole cost covers any shortfall.
    player.AddResource(ResourceMeter.Resource.Battle, cost, "test");
    Host.Execute("tap " + Path(trap));
    Assert.Equal(BuildUIController.State.BuildingPlacement, BuildUIController.CurrentState);
  }

  // The rules under the shop: resource packs are 100/50/25 % of free storage at CoreData's price; StoreData
  // finds offers by sell id or product id and hides the invisible ones; buildings sort maxed last, affordable
  // first; gem packs by owned quantity.
  [Fact]
  public void PacksStoreOffersAndSorting()
  {
    Start();
    PlayerData player = GameManager.CurrentPlayer;
    GameManager.ShopData.UpdateResourceCategory(GameManager.CoreData);
    uint free = player.MaxGold - player.gold;
    ShopResourceItemData[] packs = GameManager.ShopData[ShopData.Category.Resources].Cast<ShopResourceItemData>().ToArray();
    // Integer division: 1001 free gold gives packs of 1001, 500 and 250.
    Assert.Equal(new uint[] { free, free / 2, free / 4 }, packs.Take(3).Select(p => p.Amount));
    Assert.Equal(GameManager.CoreData.GetResourceCost(free / 2), packs[1].GemCost);
    // The fourth pack is the first stone pack: all the free stone.
    Assert.Equal(player.MaxStone - player.stone, packs[3].Amount);

    StoreData store = GameManager.CoreData.Store;
    Assert.Equal(1200, store.GetQuantity(2));
    Assert.Equal("gems_pack_1", store.GetOffer("com.ea.dungeonkeeper.gems.1").name);
    // No offer has sell id 0.
    Assert.Null(store.GetOffer(0));
    Assert.False(store.GetIsVisible(3));
    Assert.True(store.GetIsVisible(0, "com.ea.dungeonkeeper.gems.2"));
    Assert.Equal(new[] { "Pile of gems", "Sack of gems" }, GameManager.ShopData[ShopData.Category.Gems].Select(i => i.DisplayName).OrderBy(n => n));

    Host.Execute("tap UI Root/HUD/ShopButton");
    Host.Execute("tap " + c_grid + "ShopItemButton0");
    // In the order shown, gold_mine sits leftmost.
    Assert.Equal(new[] { "gold_mine", "training_room", "library" }, View.Buttons.Select(b => b.ItemData.Name));
    Assert.True(Item("gold_mine").transform.localPosition.x < Item("training_room").transform.localPosition.x);
    player.DeductResource(ResourceMeter.Resource.Gold, player.gold, "test");
    // The view is refreshed by hand before the order is checked again.
    View.Refresh();
    Assert.Equal("gold_mine", View.Buttons[0].ItemData.Name);
    Assert.False(Item("gold_mine").IsEnabled);
    Assert.True(Item("training_room").IsMaxBuilt);
    Host.Execute("tap " + Path(Item("gold_mine")));                // no gold: the rest is offered for gems first
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_RESOURCES_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(BuildUIController.State.Shop, BuildUIController.CurrentState);
    Host.Execute("tap UI Root/DialogWindow/Window/CloseButton");

    BuildUIController.OpenGemShopClicked();
    // The gem shop opened this way lists the sack before the pile, left to right.
    Assert.Equal(new[] { "Sack of gems", "Pile of gems" }, View.Buttons.Select(b => b.ItemData.DisplayName));
    Assert.True(Item("Sack of gems").transform.localPosition.x < Item("Pile of gems").transform.localPosition.x);
  }
}
