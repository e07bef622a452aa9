using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// S1-S8: the shop and purchases, run through the program's own scene and typed commands.
public class ShopTests
{
  const string c_grid = "UI Root/ShopWindow/ScrollPanel/View/ButtonGrid/";

  static BuildUIController Ui { get { return (BuildUIController)UnityEngine.Object.FindObjectOfType(typeof(BuildUIController)); } }
  static ShopView View { get { return Ui.ShopWindow.View; } }

  static ShopItemButton Item(string name)
  {
    return View.Buttons.First(b => b.ItemData.Name == name);
  }

  static PlayerData Resync()
  {
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    Engine.Run(0.2f);
    return GameManager.CurrentPlayer;
  }

  static string Path(ShopItemButton button)
  {
    return c_grid + button.name;
  }

  // S1/S2: the shop's categories open their items; a resource pack spends gems and fills storage; one the gems
  // don't cover asks for gems and changes nothing; a room goes to the build cursor.
  [Fact]
  public void CategoriesOpenAndResourcePacksAreBought()
  {
    Scene.Start();
    Host.Execute("tap UI Root/HUD/ShopButton");
    Assert.Equal(6, View.Buttons.Count);
    Assert.Equal("Rooms", Scene.Label(c_grid + "ShopItemButton0/NameLabel"));

    Host.Execute("tap " + c_grid + "ShopItemButton4");
    Assert.Equal(StringTables.Store["STORE_TITLE_RESOURCES"], Scene.Label("UI Root/ShopWindow/TitleLabel"));
    PlayerData player = GameManager.CurrentPlayer;
    uint gold = player.gold, gems = player.gems;
    ShopResourceItemData quarter = (ShopResourceItemData)Item(StringTables.Store["STORE_GOLD_TITLE", 25]).ItemData;
    Host.Execute("tap " + Path(Item(quarter.Name)));
    Assert.Equal(gold + quarter.Amount, player.gold);
    Assert.Equal(gems - quarter.GemCost, player.gems);

    ShopItemButton full = Item(StringTables.Store["STORE_STONE_TITLE", 100]);
    Assert.False(full.Button.isEnabled);
    uint stone = player.stone;
    Host.Execute("tap " + Path(full));
    Engine.Run(0.1f);
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(stone, player.stone);
    Assert.Equal(gems - quarter.GemCost, player.gems);
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");

    Host.Execute("tap UI Root/HUD/ShopButton");
    Host.Execute("tap " + c_grid + "ShopItemButton0");
    Host.Execute("tap " + Path(Item("gold_mine")));
    Assert.Equal(BuildUIController.State.BuildingPlacement, BuildUIController.CurrentState);
    Assert.False(Ui.ShopWindow.gameObject.activeSelf);
  }

  // S3: a gem pack goes to the billing stand-in, which answers unpaid: the error dialog shows, no gems are granted
  // and the transaction is closed.
  [Fact]
  public void UnpaidGemPurchaseGrantsNothing()
  {
    Scene.Start();
    Host.Execute("tap UI Root/HUD/GemsMeter/AddResourceButton");
    Assert.Equal(ShopData.Category.Gems, Ui.ShopWindow.Category);
    uint gems = GameManager.CurrentPlayer.gems;
    int before = NimbleBridge_MTX.Transactions.Count;

    Host.Execute("tap " + Path(Item("Pile of gems")));
    Engine.Run(0.5f);
    Assert.Equal(StringTables.Ui["DIALOG_PURCHASE_UNKNOWN_ERROR_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(gems, GameManager.CurrentPlayer.gems);
    Assert.Equal(before + 1, NimbleBridge_MTX.Transactions.Count);
    Assert.Empty(NimbleBridge_MTX.OpenTransactions);
    Assert.True(MTXResolutionCache.AllowNewPurchase());
  }

  // S3: only a test's own call makes the billing stand-in pay; a paid transaction grants its gems once and is finalized.
  [Fact]
  public void PaidGemPurchaseGrantsOnceAndIsFinalized()
  {
    Scene.Start();
    Host.Execute("tap UI Root/HUD/GemsMeter/AddResourceButton");
    uint gems = GameManager.CurrentPlayer.gems;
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
    Scene.Start();
    // the login news are paid on the server at login, on the client by their pop-up: a sync brings both in step
    PlayerData player = Resync();
    uint dreadstones = player.Dreadstones, gems = player.gems;
    Host.Execute("tap UI Root/HUD/MenuBar/Grid/ConversionButton");
    Host.Execute("hold UI Root/DreadstoneConversionWindow/DecreaseButton 0.5");
    Assert.Equal("+0", Scene.Label("UI Root/DreadstoneConversionWindow/GemLabel"));
    Assert.False(GameObject.Find("UI Root/DreadstoneConversionWindow/ConvertButton").GetComponent<UIButton>().isEnabled);

    Host.Execute("tap UI Root/DreadstoneConversionWindow/IncreaseButton");
    Host.Execute("tap UI Root/DreadstoneConversionWindow/IncreaseButton");
    Engine.Run(0.1f);
    Assert.Equal("+2", Scene.Label("UI Root/DreadstoneConversionWindow/GemLabel"));
    Host.Execute("hold UI Root/DreadstoneConversionWindow/IncreaseButton 0.8");
    int held = int.Parse(Scene.Label("UI Root/DreadstoneConversionWindow/GemLabel").TrimStart('+'));
    Assert.True(held > 4, "held + repeats: " + held);

    Host.Execute("tap UI Root/DreadstoneConversionWindow/ConvertButton");
    Assert.Null(GameObject.Find("UI Root/DreadstoneConversionWindow"));
    Assert.Equal(dreadstones - (uint)held, player.Dreadstones);
    Assert.Equal(gems + (uint)held, player.gems);
    Assert.Equal(gems + (uint)held, Resync().gems);
  }

  // The rules under the shop: resource packs are 100/50/25 % of free storage at CoreData's price; StoreData
  // finds offers by sell id or product id and hides the invisible ones; buildings sort maxed last, affordable
  // first; gem packs by owned quantity.
  [Fact]
  public void PacksStoreOffersAndSorting()
  {
    Scene.Start();
    PlayerData player = GameManager.CurrentPlayer;
    GameManager.ShopData.UpdateResourceCategory(GameManager.CoreData);
    uint free = player.MaxGold - player.gold;
    ShopResourceItemData[] packs = GameManager.ShopData[ShopData.Category.Resources].Cast<ShopResourceItemData>().ToArray();
    Assert.Equal(new uint[] { free, free / 2, free / 4 }, packs.Take(3).Select(p => p.Amount));
    Assert.Equal(GameManager.CoreData.GetResourceCost(free / 2), packs[1].GemCost);
    Assert.Equal(player.MaxStone - player.stone, packs[3].Amount);

    StoreData store = GameManager.CoreData.Store;
    Assert.Equal(1200, store.GetQuantity(2));
    Assert.Equal("gems_pack_1", store.GetOffer("com.ea.dungeonkeeper.gems.1").name);
    Assert.Null(store.GetOffer(0));
    Assert.False(store.GetIsVisible(3));
    Assert.True(store.GetIsVisible(0, "com.ea.dungeonkeeper.gems.2"));
    Assert.Equal(new[] { "Pile of gems", "Sack of gems" }, GameManager.ShopData[ShopData.Category.Gems].Select(i => i.DisplayName).OrderBy(n => n));

    Host.Execute("tap UI Root/HUD/ShopButton");
    Host.Execute("tap " + c_grid + "ShopItemButton0");
    Assert.Equal(new[] { "gold_mine", "training_room", "library" }, View.Buttons.Select(b => b.ItemData.Name));
    Assert.True(Item("gold_mine").transform.localPosition.x < Item("training_room").transform.localPosition.x);
    player.DeductResource(ResourceMeter.Resource.Gold, player.gold, "test");
    View.Refresh();
    Assert.Equal("gold_mine", View.Buttons[0].ItemData.Name);
    Assert.False(Item("gold_mine").IsEnabled);
    Assert.True(Item("training_room").IsMaxBuilt);

    BuildUIController.OpenGemShopClicked();
    Assert.Equal(new[] { "Sack of gems", "Pile of gems" }, View.Buttons.Select(b => b.ItemData.DisplayName));
    Assert.True(Item("Sack of gems").transform.localPosition.x < Item("Pile of gems").transform.localPosition.x);
  }
}
