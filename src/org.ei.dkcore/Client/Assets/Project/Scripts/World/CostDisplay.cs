/*
 * Shows a cost as a currency icon and an amount, and colors the amount by whether the player can
 * pay it. SetCost sets the icon and text, moves the resource-change subscription to the cost's
 * currency, and colors the label. After that, every change to that resource recolors the label.
 * Colors are applied only in BuildModeState, and CanAfford reads the result back from the label
 * color.
 */
using UnityEngine;

public class CostDisplay : MonoBehaviour 
{
    public GameObject ParentObject;
    public UISprite Icon;
    public UILabel Label;

    public static Color AffordableItemCost = Color.white;
    public static Color UnaffordableItemCost = Color.red;

    /// <summary>
    /// When set, a cost of zero shows the store's "free" text instead of the number.
    /// </summary>
    [SerializeField]
    private bool m_displayZeroCostAsFree;

    private Currency m_cost = new Currency();

    /// <summary>
    /// Judged by the label color, so the value reflects the last color set by UpdateCostColor or
    /// SetLabelColor; outside build mode this class does not recolor the label.
    /// </summary>
    public bool CanAfford
    {
        get
        {
            Color affordable = ImmortalWindowColorScheme.Instance != null ? ImmortalWindowColorScheme.GetColor(ImmortalWindowColorScheme.PurchaseCost.Options.Affordable) : AffordableItemCost;
            return Label != null && Label.color == affordable;
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SetLabelColor(Color color)
    {
        Label.color = color;
    }


    public void SetCost(Currency cost)
    {
        // Called before m_cost.currencyType is overwritten, because it compares against the old
        // currency to know which event to leave.
        RegisterForNewCurrency(cost.currencyType);
        m_cost.currencyType = cost.currencyType;
        string costIconName = DkUtil.GetResourceSpriteName(cost.currencyType);
        // A currency with no sprite name hides the icon and shows only the amount.
        if (costIconName != null)
        {
            Icon.spriteName = costIconName;
            Icon.gameObject.SetActive(true);
        }
        else
        {
            Icon.gameObject.SetActive(false);
        }

        m_cost.amount = cost.amount;
        if (m_cost.amount == 0 && m_displayZeroCostAsFree)
        {
            // Override to free on display
            Label.text = StringTables.Store["STORE_RESOURCE_COST_FREE"];
        }
        else
        {
            Label.text = StringTables.Ui["GENERIC_NUMBER_FORMAT", cost.amount];
        }

        UpdateCostColor();
    }

    public void Refresh(ref ImmortalGrid.Preset setting)
    {
        ParentObject.SetActive(setting.ShowPurchaseCost);
    }

    /// <summary>
    /// Uses the player's current amount of the cost's currency.
    /// </summary>
    void UpdateCostColor() 
    {
        UpdateCostColor(DkUtil.GetResourceQuantity(m_cost.currencyType));
    }

    void UpdateCostColor(uint playerResource) 
    {
        if(DkUtil.IsCurrentGameState<BuildModeState>())
        {
            Color affordable = AffordableItemCost;
            Color unaffordable = UnaffordableItemCost;

            // The color scheme's colors replace the static defaults whenever a scheme instance
            // exists.
            if(ImmortalWindowColorScheme.Instance != null)
            {
                affordable = ImmortalWindowColorScheme.GetColor(ImmortalWindowColorScheme.PurchaseCost.Options.Affordable);
                unaffordable = ImmortalWindowColorScheme.GetColor(ImmortalWindowColorScheme.PurchaseCost.Options.NotAffordable);
            }

            // Equal amounts count as affordable: for a cost of 100, a resource of 100 is
            // affordable and 99 is not.
            if (playerResource < m_cost.amount)
            {
                Label.color = unaffordable;
            }
            else
            {
                Label.color = affordable;
            }
        }
    }

    private void RegisterForNewCurrency( ResourceMeter.Resource newCurrency )
    {
        // Returning on the same currency keeps the handler from being added twice to one event.
        if ( newCurrency == m_cost.currencyType ) return;

        // Leaves the old currency's event first, so at most one of these events calls
        // UpdateCostColor; a currency with no case below subscribes to none.
        switch( m_cost.currencyType )
        {
            case ResourceMeter.Resource.Gold:
                GameManager.CurrentPlayer.GoldChanged -= UpdateCostColor;
                break;
            case ResourceMeter.Resource.Stone:
                GameManager.CurrentPlayer.StoneChanged -= UpdateCostColor;
                break;
            case ResourceMeter.Resource.Gems:
                GameManager.CurrentPlayer.GemsChanged -= UpdateCostColor;
                break;
            case ResourceMeter.Resource.Battle:
                GameManager.CurrentPlayer.CombatPointsDeductableChanged -= UpdateCostColor;
                break;
            case ResourceMeter.Resource.Dreadstones:
                GameManager.CurrentPlayer.DreadstonesChanged -= UpdateCostColor;
                break;
        }

        switch( newCurrency )
        {
            case ResourceMeter.Resource.Gold:
                GameManager.CurrentPlayer.GoldChanged += UpdateCostColor;
                break;
            case ResourceMeter.Resource.Stone:
                GameManager.CurrentPlayer.StoneChanged += UpdateCostColor;
                break;
            case ResourceMeter.Resource.Gems:
                GameManager.CurrentPlayer.GemsChanged += UpdateCostColor;
                break;
            case ResourceMeter.Resource.Battle:
                GameManager.CurrentPlayer.CombatPointsDeductableChanged += UpdateCostColor;
                break;
            case ResourceMeter.Resource.Dreadstones:
                GameManager.CurrentPlayer.DreadstonesChanged += UpdateCostColor;
                break;
        }
    }
}
