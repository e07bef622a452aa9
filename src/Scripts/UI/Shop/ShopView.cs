/*
 * Fills a grid of shop item buttons from a data list, lays them out in rows and columns, sorts
 * them by item kind and animates one focused button into a zoomed info view. SetData runs the data
 * through virtual filter hooks, picks the row count, builds one button per kept item through
 * InitializeButton, then sorts, calls ViewDataHandler and refreshes, which sorts again and
 * positions every button. Subclasses change behaviour by overriding the filter, sort, refresh and
 * handler hooks. Focusing and unfocusing share m_buttonInFocus, and the panel springs back to the
 * position last stored by SavePreviousGridPosition, so that call should come before focusing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopView : MonoBehaviour {
  #region Enums
  protected enum ItemType {
    UNKNOWN, BUILDINGS, GEMS
  }
  #endregion

  #region Constants
  private const float c_infoZoomDepth = -50f;
  private const float c_oneRowInfoScale = 1.2f;
  private const float c_twoRowInfoScale = 2f;
  private const float c_oneRowCellSize = 420f;
  private const float c_twoRowCellSize = 380f;
  private const float c_centerViewOffset = 100f;
  private const float c_infoScaleDuration = 0.22f;
  private const float c_fadedButtonAlpha = 0.35f;

  private const float c_springStrength = 8f;
  #endregion

  public ShopItemButton ButtonPrefab;
  public UIGrid ButtonGrid;

  public bool UseDynamicRows;
  public int Rows = 1;
  protected int Cols = 1;
  protected readonly List<ShopItemButton> m_buttons = new List<ShopItemButton>();

  public float Spacing = 300f;
  public Vector2 ButtonSpacing = new Vector2(10f, 10f);

  public Action<ShopItemData> ItemPressed;
  public Action<ShopItemData> ItemClicked;
  public Action<ShopItemButton> ItemInfoClicked;

  /// <summary>
  /// Grid extent from the button size; for example 3 columns of 200-wide buttons with 10 spacing
  /// give 3*200 + 2*10 = 620. Max keeps zero columns or rows from adding negative spacing.
  /// </summary>
  public Vector2 Size {
    get {
      return new Vector2(
        Cols * ButtonPrefab.Size.x + Mathf.Max(Cols - 1, 0) * ButtonSpacing.x,
        m_rows * ButtonPrefab.Size.y + Mathf.Max(m_rows - 1, 0) * ButtonSpacing.y);
    }
  }

  public ShopWindow Parent { get; set; }
  public List<ShopItemButton> Buttons { get { return m_buttons; } }

  protected List<ShopItemData> m_data;
  protected int m_rows = 1;
  private ShopView.ItemType m_itemType = ShopView.ItemType.UNKNOWN;

  /// <summary>
  /// Populator for the grid view's content.
  /// </summary>
  /// <param name="data">The <see cref="List{T}"/> data collection to populate the view with.</param>
  public void SetData(List<ShopItemData> data) {
    // Filtering comes first so the row and column counts reflect only the kept items.
    data = GetFilteredShopData(data);

    // This needs to happen before Cols and Rows are set, etc.
    SetRows();
    m_data = data;
    m_buttons.Clear();
    m_itemType = ItemType.UNKNOWN;

    // Only the first item is inspected, so the whole list is treated as one kind.
    if (m_data.Count > 0) {
      ShopItemData singleData = m_data[0];

      if (UseDynamicRows && !(singleData is ShopCategoryData)
                         && !singleData.IsSubMenu
                         && ButtonPrefab.Collider != null) {
        // Sets the prefab collider height for one or two rows; any other row count is forced back
        // to 1.
        float cellSize = c_oneRowCellSize;
        if (m_rows == 2) {
          cellSize = c_twoRowCellSize;
        } else if (m_rows != 1) {
          m_rows = 1; // Bound
        }
        ButtonPrefab.Collider.size = new Vector3(ButtonPrefab.Collider.size.x, cellSize, ButtonPrefab.Collider.size.z);
      }

      if (singleData is ShopBuildingItemData) {
        m_itemType = ItemType.BUILDINGS;
      } else if (singleData is GemsItemData) {
        m_itemType = ItemType.GEMS;
      }
    }
    // For example 7 items in 2 rows give ceil(3.5) = 4 columns; an empty list gives 0 columns and
    // no buttons to arrange.
    Cols = Mathf.CeilToInt(m_data.Count / (float)m_rows);

    // InitializeButton runs once per item and appends to m_buttons, which was cleared above.
    DkUtil.PopulateGrid(ButtonGrid.transform, ButtonPrefab, m_data, InitializeButton);
    SortButtons();
    ViewDataHandler();
    Refresh();
  }

  private void SetRows() {
    // Large screens with dynamic rows use 2 rows; otherwise the inspector Rows value is used.
    if (UseDynamicRows && DkUtil.IsLargeScreen()) {
      m_rows = 2;
    } else {
      m_rows = Rows;
    }
  }

  /// <summary>
  /// Builds a new list and leaves the input untouched: PrepareFilter runs once, then
  /// HandleAllowedData runs only for items the filter keeps.
  /// </summary>
  private List<ShopItemData> GetFilteredShopData(List<ShopItemData> shopItemDataList) {
    List<ShopItemData> retList = new List<ShopItemData>();
    PrepareFilter();
    foreach (ShopItemData data in shopItemDataList) {
      if (IsAllowedByFilter(data)) {
        HandleAllowedData(data);
        retList.Add(data);
      }
    }

    return retList;
  }

  protected virtual void ViewDataHandler() {}

  /// <summary>
  /// Routes the button's events to this view's handlers and hooks it to the parent draggable panel
  /// so drags on the button scroll the list.
  /// </summary>
  protected virtual void InitializeButton(ShopItemButton button, ShopItemData data, int index) {
    button.ItemData = data;
    button.Pressed = OnItemPressed;
    button.Clicked = OnItemClicked;
    button.InfoClicked = OnItemInfoClicked;
    button.WidgetsChanged = OnButtonWidgetsChanged;
    button.DragPanelContents.draggablePanel = transform.parent.GetComponent<UIDraggablePanel>();

    if (DkUtil.InAnyTutorial) {
      UIExceptionObject buttonException = button.Button.gameObject.GetComponent<UIExceptionObject>();
      // The old exception component is replaced so its sequences and anchor come from this item;
      // during a tutorial, items without purchase sequences lose any exception they had.
      if (data.PurchaseTutorialSequences != null) {
        if (buttonException != null) {
          Destroy(button.Button.gameObject.GetComponent<UIExceptionObject>());
        }
        // Re-add and set exception
        buttonException = button.Button.gameObject.AddComponent<UIExceptionObject>();
        buttonException.tutorialSequences = data.PurchaseTutorialSequences.ToArray();
        buttonException.anchorWidget = button.Border;
        MonoSingleton<TutorialController>.Instance.ShowExceptionTutorial();
      } else if (buttonException != null) {
        Destroy(buttonException);
      }
    }

    m_buttons.Add(button);
  }

  // Refreshers

  /// <summary>
  /// Will refresh all of the content of the active grid panel.
  /// </summary>
  public void Refresh() {
    // Parent must be assigned before SetData, since this dereferences it.
    RefreshButtons();
    Parent.ViewDraggablePanel.panel.Refresh();
  }

  protected void RefreshButtons() {
    foreach (ShopItemButton button in m_buttons) {
      RefreshButton(button);
    }

    SortButtons();
    ArrangeButtons();
  }

  protected virtual void RefreshButton(ShopItemButton button) {
    button.Refresh();
  }

  // Overlay manipulation

  public void HideButtons(ShopItemData excludedData) {
    ShowButtonOverlays(excludedData);
  }

  public void RevealButtons() {
    HideButtonOverlays(null);
  }

  /// <summary>
  /// The info button is hidden on every button, the excluded one included; only overlays skip the
  /// excluded item, matched by reference.
  /// </summary>
  protected void ShowButtonOverlays(ShopItemData excludedData) {
    foreach (ShopItemButton button in m_buttons) {
      button.HideInfoButton();

      if (button.ItemData == excludedData) {
        continue;
      }

      button.ShowOverlay();
      button.HideRequirementsIfVisible();
    }
  }

  /// <summary>
  /// RevealButtons passes null, so every button with item data has its overlay hidden.
  /// </summary>
  protected void HideButtonOverlays(ShopItemData excludedData) {
    foreach (ShopItemButton button in m_buttons) {
      button.ShowInfoButton();

      if (button.ItemData == excludedData) {
        continue;
      }

      button.HideOverlay();
      button.ResetRequirementsVisibility();
    }
  }

  // Sorting the data

  protected virtual void SortButtons() {
    // Lists of unknown kind keep their creation order.
    if (m_itemType == ItemType.BUILDINGS) {
      m_buttons.Sort(SortEnabledFirst);
    } else if (m_itemType == ItemType.GEMS) {
      m_buttons.Sort(SortGems);
    }
  }

  protected void ArrangeButtons() {
    int i = 0;
    foreach (ShopItemButton button in m_buttons) {
      // Row-major layout: with 4 columns, index 5 lands at column 1, row 1, so x = 1.5 * width +
      // spacing.x. The 0.5 centres each cell and the negated y stacks rows downward.
      int col = i % Cols;
      int row = i / Cols;
      Vector2 index = new Vector2(col, row);

      Vector3 position = button.transform.localPosition;
      position.x = (index.x + 0.5f) * button.Size.x + index.x * ButtonSpacing.x;
      position.y = -((index.y + 0.5f) * button.Size.y + index.y * ButtonSpacing.y);
      button.transform.localPosition = position;

      i++;
    }
  }

  // Map filtering handlers

  /// <summary>
  /// Sets the filter value.
  /// </summary>
  /// <param name="filterValue">Filter value.</param>
  public virtual void SetFilterValue(int filterValue) {}

  /// <summary>
  /// Clears the filter value and restores original item list.
  /// </summary>
  public virtual void ClearFilterValue() {}

  protected virtual void PrepareFilter() {}
  protected virtual void HandleAllowedData(ShopItemData data) {}
  protected virtual bool IsAllowedByFilter(ShopItemData data) {
    return true;
  }

  protected virtual void OnItemPressed(ShopItemData data) {
    if (ItemPressed != null) {
      ItemPressed(data);
    }
  }

  protected virtual void OnItemClicked(ShopItemData data) {
    if (ItemClicked != null) {
      ItemClicked(data);
    }
  }

  protected void OnItemInfoClicked(ShopItemButton button) {
    if (ItemInfoClicked != null) {
      ItemInfoClicked(button);
    }
  }

  private void OnButtonWidgetsChanged() {
    Parent.ViewDraggablePanel.panel.Refresh();
  }

  // Handles folding in and out of building view

  public void FocusOnButton(ShopItemButton button) {
    m_buttonInFocus = button;
    m_buttonInFocusPreviousPos = m_buttonInFocus.transform.localPosition;

    // Center on me
    m_buttonInFocus.CenterOnMe();

    // Find and animate the button's InfoSlider
    Vector3 infoQuadPos = m_buttonInFocus.transform.localPosition;
    float adjFactor = c_oneRowInfoScale;

    // In two-row mode the info view is placed below the grid instead of at the button's own
    // height, and is scaled larger.
    if (m_rows == 2) {
      infoQuadPos.y = ButtonGrid.transform.localPosition.y - ButtonGrid.cellHeight - c_centerViewOffset;
      adjFactor = c_twoRowInfoScale;
    }

    BoxCollider bc = m_buttonInFocus.Collider;
    // The collider stays off while focused so the button takes no input; it is re-enabled by
    // InstantResetFocusedButton or OnActiveButtonReset.
    bc.enabled = false;

    m_buttonInFocus.InfoScaleTween.from = Vector3.one;
    m_buttonInFocus.InfoScaleTween.to = new Vector3(adjFactor, adjFactor, 1f);
    m_buttonInFocus.InfoScaleTween.duration = c_infoScaleDuration;
    m_buttonInFocus.InfoScaleTween.Play(true);

    m_buttonInFocus.InfoPosTween.from = m_buttonInFocusPreviousPos;
    // Moves from the pre-focus position to the same x, the chosen y and a depth of -50.
    m_buttonInFocus.InfoPosTween.to = new Vector3(m_buttonInFocusPreviousPos.x, infoQuadPos.y, c_infoZoomDepth);
    m_buttonInFocus.InfoPosTween.duration = c_infoScaleDuration;
    // Clears a callback a previous ResetFocusedButton may have set, so finishing this forward
    // tween does not end the focus.
    m_buttonInFocus.InfoPosTween.onFinished = null;
    m_buttonInFocus.InfoPosTween.Play(true);
  }

  public void InstantResetFocusedButton() {
    if (m_buttonInFocus != null) {
      // Cleared before sampling so a pending reverse tween cannot later call OnActiveButtonReset
      // after focus has already been dropped.
      m_buttonInFocus.InfoPosTween.onFinished = null;
      // Sampling at 0 snaps both tweens to their start state without animating.
      m_buttonInFocus.InfoScaleTween.Sample(0, false);
      m_buttonInFocus.InfoPosTween.Sample(0, false);
      BoxCollider bc = m_buttonInFocus.GetComponentInChildren<BoxCollider>();
      bc.enabled = true;
      m_buttonInFocus = null;
      ReturnToPreviousGridPosition();
    }
  }

  public void ResetFocusedButton() {
    if (m_buttonInFocus != null) {
      // Plays in reverse; focus is kept until the position tween finishes and OnActiveButtonReset
      // runs.
      m_buttonInFocus.InfoScaleTween.Play(false);
      m_buttonInFocus.InfoPosTween.onFinished = OnActiveButtonReset;
      m_buttonInFocus.InfoPosTween.Play(false);

      ReturnToPreviousGridPosition();
    }
  }

  protected void OnActiveButtonReset(UITweener tween) {
    BoxCollider bc = m_buttonInFocus.GetComponentInChildren<BoxCollider>();
    bc.enabled = true;
    m_buttonInFocus = null;
  }

  private void ReturnToPreviousGridPosition() {
    // The draggable panel is looked up once and cached.
    if (m_draggablePanel == null) {
      m_draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    }
    // Springs the panel back to the stored position; without a prior save this is the zero vector.
    SpringPanel.Begin(m_draggablePanel.gameObject, m_previousGridPosition, c_springStrength);
  }

  // Saving previous grid position

  public void SavePreviousGridPosition() {
    if (m_draggablePanel == null) {
      m_draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    }
    m_previousGridPosition = m_draggablePanel.transform.localPosition;
  }

  private Vector3 m_buttonInFocusPreviousPos;
  private ShopItemButton m_buttonInFocus = null;
  private Vector3 m_previousGridPosition;
  private UIDraggablePanel m_draggablePanel;

  /// <summary>
  /// Orders buildings not yet at max before maxed ones, then enabled first, then lower dreadstone
  /// cost, then higher gem cost, then lower combined cost, then name.
  /// </summary>
  private static int SortEnabledFirst(ShopItemButton a, ShopItemButton b) {
    if (a.IsMaxBuilt != b.IsMaxBuilt) {
      return a.IsMaxBuilt.CompareTo(b.IsMaxBuilt);
    } else if (a.IsEnabled != b.IsEnabled) {
      return b.IsEnabled.CompareTo(a.IsEnabled);
    } else if (a.ItemData.DreadstoneCost != b.ItemData.DreadstoneCost) {
      return a.ItemData.DreadstoneCost.CompareTo(b.ItemData.DreadstoneCost);
    } else if (a.ItemData.GemCost != b.ItemData.GemCost) {
      return b.ItemData.GemCost.CompareTo(a.ItemData.GemCost);
    } else {
      // Unsigned sum of gold, stone, dreadstone and combat point costs; equal sums fall through to
      // the name comparison.
      uint aSum = a.ItemData.GoldCost + a.ItemData.StoneCost + a.ItemData.DreadstoneCost + a.ItemData.CombatPointsDeductibleCost;
      uint bSum = b.ItemData.GoldCost + b.ItemData.StoneCost + b.ItemData.DreadstoneCost + b.ItemData.CombatPointsDeductibleCost;
      if (aSum != bSum) {
        return aSum.CompareTo(bSum);
      } else {
        return a.transform.name.CompareTo(b.transform.name);
      }
    }
  }

  private static int SortGems(ShopItemButton a, ShopItemButton b) {
    ShopGemsItemData aData = a.ItemData as ShopGemsItemData;
    ShopGemsItemData bData = b.ItemData as ShopGemsItemData;

    // Items with a positive SellId come before those with SellId 0; among the rest, higher owned
    // quantity comes first and equal quantities tie.
    if (aData.SellId > 0 && bData.SellId == 0) {
      return -1;
    } else if (aData.SellId == 0 && bData.SellId > 0) {
      return 1;
    } else {
      int aOwned = GameManager.CoreData.Store.GetQuantity(aData.SellId, aData.RawReceipt);
      int bOwned = GameManager.CoreData.Store.GetQuantity(bData.SellId, bData.RawReceipt);
      
      if (aOwned == bOwned) {
        return 0;
      } else {
        return aOwned > bOwned ? -1 : 1;
      }
    }
  }
}
