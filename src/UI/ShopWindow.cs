/*
 * Shows a ShopData category in the view and keeps a history stack of parent categories. Each step
 * down is also pushed as a back-key callback, so back returns one level. OnItemClicked routes
 * clicks: categories open a level, gem packs go to NimbleController.PurchaseItem, resources and
 * boosts are bought for gems with a server message and a local deduction, and buildings start
 * placement after checks. Show clears the history first.
 */
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

// The shop: shows one ShopData category in its ShopView; categories open their items, items are bought when clicked.
public class ShopWindow : MonoBehaviour {
  public ShopView View;
  public UIDraggablePanel ViewDraggablePanel;
  public UILabel TitleLabel;
  public InsufficientCombatPointsView InsufficientCombatPoints;

  private ShopData.Category m_category = ShopData.Category.Main;
  private readonly Stack<ShopData.Category> m_history = new Stack<ShopData.Category>();

  public ShopData.Category Category { get { return m_category; } }

  private void Awake() {
    // The view reports clicks back through these, so they must be set before any item can be
    // clicked.
    View.Parent = this;
    View.ItemClicked = OnItemClicked;
    View.ItemInfoClicked = OnItemInfoClicked;
  }

  public void Show(ShopData.Category category) {
    m_history.Clear();
    gameObject.SetActive(true);
    // a fresh show starts without an item info left zoomed in from before
    View.InstantResetFocusedButton();
    View.RevealButtons();
    ShowCategory(category);
  }

  private void ShowCategory(ShopData.Category category) {
    ShopData.EnsureDataExists();
    if (category == ShopData.Category.Resources) {
      // Resource prices are recomputed each time this category is shown.
      GameManager.ShopData.UpdateResourceCategory(GameManager.CoreData);
    }
    m_category = category;
    // Category Resources gives the title key "STORE_TITLE_RESOURCES".
    TitleLabel.text = StringTables.Store["STORE_TITLE_" + category.ToString().ToUpper()];
    View.SetData(GameManager.ShopData[category]);
    ViewDraggablePanel.ResetPosition();
  }

  private void OpenSubCategory(ShopData.Category category) {
    // The history push and the back callback go together, so each back press pops exactly one
    // level.
    m_history.Push(m_category);
    BackKeyController.PushNavigationCallback(ShowPreviousCategory);
    ShowCategory(category);
  }

  private void ShowPreviousCategory() {
    // An empty history leaves the current category shown.
    if (m_history.Count > 0) {
      ShowCategory(m_history.Pop());
    }
  }

  private void OnItemClicked(ShopItemData data) {
    ShopCategoryData category = data as ShopCategoryData;
    if (category != null) {
      OpenSubCategory(category.Category);
    } else if (data is ShopBoostData && data.IsSubMenu) {
      OpenSubCategory(ShopData.Category.BoostsData);
    } else if (data is ShopGemsItemData) {
      NimbleController.Instance.PurchaseItem(((ShopGemsItemData)data).SellId);
    } else if (data is ShopResourceItemData) {
      BuyResource((ShopResourceItemData)data);
    } else if (data is ShopBoostData) {
      BuyBoost((ShopBoostData)data);
    } else if (data is ShopBuildingItemData) {
      PlaceBuilding((ShopBuildingItemData)data);
    }
  }

  // A building's info button zooms its item in front of the others; back zooms it out again.
  private void OnItemInfoClicked(ShopItemButton button) {
    View.SavePreviousGridPosition();
    View.HideButtons(button.ItemData);
    View.FocusOnButton(button);
    BackKeyController.PushNavigationCallback(CloseItemInfo);
  }

  private void CloseItemInfo() {
    View.ResetFocusedButton();
    View.RevealButtons();
  }

  private void BuyResource(ShopResourceItemData item) {
    // Nothing happens for an amount of 0, or when NotifyPurchaseMoreGems returns true.
    if (item.Amount == 0 || DkUtil.NotifyPurchaseMoreGems(item.GemCost)) {
      return;
    }
    PurchaseResources msg = new PurchaseResources();
    msg.resource_type = item.ResourceType;
    msg.amount = item.Amount;
    ClientNet.SendMessageToUEP(MessageType.MsgType_PurchaseResources, msg, ClientNet.Compression.None);

    ResourceMeter.Resource resource = item.ResourceType == DungeonCubeResourceType.DCRT_GOLD ? ResourceMeter.Resource.Gold : ResourceMeter.Resource.Stone;
    // The balance is changed locally right after sending, without waiting for a reply.
    GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, item.GemCost, "store_resources");
    GameManager.CurrentPlayer.AddResource(resource, item.Amount, "store_resources");
    AudioController.PostEvent(AudioController.Ui.SpendGems, 0f);
    // Showing the category again redraws its items against the new balances.
    ShowCategory(m_category);
  }

  private void BuyBoost(ShopBoostData item) {
    if (DkUtil.NotifyPurchaseMoreGems(item.GemCost)) {
      return;
    }
    PurchaseBoost msg = new PurchaseBoost();
    msg.boost_id = item.Boost.id;
    ClientNet.SendMessageToUEP(MessageType.MsgType_PurchaseBoost, msg, ClientNet.Compression.None);
    GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, item.GemCost, "store_boost");
    AudioController.PostEvent(AudioController.Ui.SpendGems, 0f);
    // Called after the deduction so the view sees the lowered gem balance.
    View.Refresh();
  }

  private void PlaceBuilding(ShopBuildingItemData item) {
    // Checks run in this order: build limit, level requirements, combat points, then other
    // resources. The first failure shows its message and stops.
    if (item.IsMaxBuilt) {
      CenterScreenMessage.QueueCenterMessage(StringTables.CenterScreenMessage["STORE_MAX_BUILT"]);
      return;
    }
    if (!item.MeetsRequirements) {
      CenterScreenMessage.QueueCenterMessage(StringTables.CenterScreenMessage["STORE_REQUIREMENTS_NOT_MET"]);
      return;
    }
    // combat points are earned in raids, never bought: the shortfall shows with the premium's bonus instead
    uint points = DkUtil.GetResourceQuantity(ResourceMeter.Resource.Battle);
    if (item.CombatPointsDeductibleCost > points) {
      InsufficientCombatPoints.gameObject.SetActive(true);
      // The window gets the shortfall: a cost of 300 with 120 points held passes 180.
      InsufficientCombatPoints.SetData(item.CombatPointsDeductibleCost - points);
      InsufficientCombatPoints.CorrectUI();
      return;
    }
    // too little gold, stone or dreadstone: the rest is offered for gems first
    if (!DkUtil.NotifyPurchaseMoreResources(item.BuildingData.GetTier(0).GetCost(), () => BuildUIController.StartBuildingPlacement(item.Name))) {
      BuildUIController.StartBuildingPlacement(item.Name);
    }
  }
}
