/*
 * Draws one shop entry from its ItemData on each Refresh (availability, price, requirement text
 * and info button), then raises WidgetsChanged. Input goes out through the Pressed, Clicked and
 * InfoClicked delegates, which the owner sets. The owner also drives the overlay, the
 * requirement-label hiding and the centring during the info zoom.
 */
using System;
using UnityEngine;

// One item of the shop grid: icon, name, price, greyed when it can't be bought, an info button and the info zoom tweens.
public class ShopItemButton : MonoBehaviour {
  public UIButton Button;
  public BoxCollider Collider;
  public UIDragPanelContents DragPanelContents;
  public UISprite Border;
  public UISprite Icon;
  public UILabel NameLabel;
  public UILabel CostLabel;
  public UISprite CostIcon;
  public UILabel RequirementsLabel;
  public GameObject InfoButton;
  public GameObject Overlay;
  public TweenScale InfoScaleTween;
  public TweenPosition InfoPosTween;

  public Action<ShopItemData> Pressed;
  public Action<ShopItemData> Clicked;
  public Action<ShopItemButton> InfoClicked;
  public Action WidgetsChanged;

  public ShopItemData ItemData { get; set; }
  public bool IsEnabled { get; private set; }
  public bool IsMaxBuilt { get; private set; }

  private bool m_requirementsVisible;
  private const float c_springStrength = 8f;

  public Vector2 Size {
    get { return Collider != null ? new Vector2(Collider.size.x, Collider.size.y) : Vector2.zero; }
  }

  public void Refresh() {
    ShopBuildingItemData building = ItemData as ShopBuildingItemData;
    IsMaxBuilt = building != null && building.IsMaxBuilt;
    bool meetsRequirements = building == null || building.MeetsRequirements;
    // Categories, submenus and GemsItemData skip the affordability check; any other item also
    // needs every listed cost covered.
    IsEnabled = !IsMaxBuilt && meetsRequirements && (ItemData.IsSubMenu || ItemData is ShopCategoryData || ItemData is GemsItemData || CanAfford());

    NameLabel.text = ItemData.DisplayName;
    Icon.spriteName = ItemData.Icon;
    Icon.grayscale = !IsEnabled;
    // Building items stay clickable while disabled, so a click still reaches the handler that
    // explains why they can't be placed.
    Button.isEnabled = IsEnabled || ItemData is ShopBuildingItemData;

    ResourceMeter.Resource resource;
    uint cost = GetMainCost(out resource);
    bool showCost = !(ItemData is ShopCategoryData) && !ItemData.IsSubMenu;
    CostLabel.gameObject.SetActive(showCost);
    CostIcon.gameObject.SetActive(showCost && cost > 0);
    if (showCost) {
      ShopGemsItemData gems = ItemData as ShopGemsItemData;
      // Gem packs show their localized store price; other items show the main cost, or the free
      // text when that cost is 0.
      CostLabel.text = gems != null ? gems.m_localizedPrice : cost == 0 ? StringTables.Store["STORE_RESOURCE_COST_FREE"] : DkUtil.FormatAmountText(cost);
      CostIcon.spriteName = DkUtil.GetResourceSpriteName(resource);
    }

    // Remembered so that HideRequirementsIfVisible and ResetRequirementsVisibility can restore the
    // label later.
    m_requirementsVisible = IsMaxBuilt || !meetsRequirements;
    RequirementsLabel.gameObject.SetActive(m_requirementsVisible);
    if (IsMaxBuilt) {
      RequirementsLabel.text = StringTables.Store["STORE_MAX_BUILT"];
    } else if (!meetsRequirements) {
      // building is not null here, because meetsRequirements is false only for building items.
      RequirementsLabel.text = StringTables.Store["STORE_REQUIRES_LEVEL", building.BuildingData.GetTier(0).requirements.level];
    }
    InfoButton.SetActive(building != null);

    // Raised after every Refresh so the owner can lay out its widgets again.
    if (WidgetsChanged != null) {
      WidgetsChanged();
    }
  }

  private uint GetMainCost(out ResourceMeter.Resource resource) {
    resource = ResourceMeter.Resource.Gems;
    // Only one cost is shown, picked in this order: an item costing 500 gold and 200 stone shows
    // 500 with the gold icon.
    if (ItemData.DreadstoneCost > 0) { resource = ResourceMeter.Resource.Dreadstones; return ItemData.DreadstoneCost; }
    if (ItemData.GemCost > 0) { resource = ResourceMeter.Resource.Gems; return ItemData.GemCost; }
    if (ItemData.GoldCost > 0) { resource = ResourceMeter.Resource.Gold; return ItemData.GoldCost; }
    if (ItemData.StoneCost > 0) { resource = ResourceMeter.Resource.Stone; return ItemData.StoneCost; }
    if (ItemData.CombatPointsDeductibleCost > 0) { resource = ResourceMeter.Resource.Battle; return ItemData.CombatPointsDeductibleCost; }
    return 0;
  }

  /// <summary>
  /// Every cost must be covered, not only the one shown.
  /// </summary>
  private bool CanAfford() {
    return DkUtil.GetResourceQuantity(ResourceMeter.Resource.Gems) >= ItemData.GemCost
      && DkUtil.GetResourceQuantity(ResourceMeter.Resource.Gold) >= ItemData.GoldCost
      && DkUtil.GetResourceQuantity(ResourceMeter.Resource.Stone) >= ItemData.StoneCost
      && DkUtil.GetResourceQuantity(ResourceMeter.Resource.Dreadstones) >= ItemData.DreadstoneCost
      && DkUtil.GetResourceQuantity(ResourceMeter.Resource.Battle) >= ItemData.CombatPointsDeductibleCost;
  }

  public void ShowInfoButton() {
    // Restores the info button only for building items, matching Refresh.
    InfoButton.SetActive(ItemData is ShopBuildingItemData);
  }

  public void HideInfoButton() {
    InfoButton.SetActive(false);
  }

  public void ShowOverlay() {
    Overlay.SetActive(true);
  }

  public void HideOverlay() {
    Overlay.SetActive(false);
  }

  public void HideRequirementsIfVisible() {
    if (m_requirementsVisible) {
      RequirementsLabel.gameObject.SetActive(false);
    }
  }

  public void ResetRequirementsVisibility() {
    RequirementsLabel.gameObject.SetActive(m_requirementsVisible);
  }

  public void CenterOnMe() {
    UIDraggablePanel panel = DragPanelContents.draggablePanel;
    if (panel == null) {
      return;
    }
    // Only x changes: the panel moves to the negative of the button's x, which brings the button
    // to the panel's origin, and it springs there at strength 8.
    Vector3 target = panel.transform.localPosition;
    target.x = -transform.localPosition.x;
    SpringPanel.Begin(panel.gameObject, target, c_springStrength);
  }

  private void OnPress(bool pressed) {
    // Fires on press down only, not on release.
    if (pressed && Pressed != null) {
      Pressed(ItemData);
    }
  }

  private void OnClick() {
    if (Clicked != null) {
      Clicked(ItemData);
    }
  }

  private void OnInfoClick() {
    if (InfoClicked != null) {
      InfoClicked(this);
    }
  }
}
