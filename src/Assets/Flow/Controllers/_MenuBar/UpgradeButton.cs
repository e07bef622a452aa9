/*
 * Fills an upgrade button for a building with three things: the cost of the next tier, a
 * background colour matching that cost's currency, and a label reading either claim or upgrade.
 * BackgroundStyle holds the colours set in the editor and picks one for each currency.
 */
using System;
using UnityEngine;

public class UpgradeButton : MonoBehaviour
{
    // public properties
    public UIResourceDisplay Cost;
    public UILabel Description;

    // named by editor
    [SerializeField] private BackgroundStyle Background;

    //-------------------------------------------------------------------------
    public void SetUnit(Building unit)
    {
        // Looks up Tier + 1, so the cost shown is for the tier being upgraded to.
        BuildingData data = GameManager.CoreData.GetBuildingData(unit.Type, unit.Tier + 1);

        // Clears earlier amounts before setting new ones, and any zero amounts stay hidden.
        Cost.ResetValues();
        Cost.HideZeroAmounts = true;

        var cost = data.GetCost();
        Cost.SetResource(cost);
        // The same cost record picks the colour, so a stone cost gets the Stone colour.
        Background.SetResource(cost.currencyType);

        if (Description != null)
        {
            // unclaimed resource nodes/generators show a claim label instead of upgrade
            bool defaultCase = unit.IsTypeClaimable && unit.Tier == 0;
            string id = defaultCase ? "HUD_BUTTON_CLAIM" : "HUD_BUTTON_UPGRADE";
            Description.text = StringTables.Ui[id];
        }
    }
    
    //-------------------------------------------------------------------------
    [Serializable]
    private class BackgroundStyle
    {
        [SerializeField] private UISprite Background;
        [SerializeField] private Color Gold;
        [SerializeField] private Color Stone;
        [SerializeField] private Color Combat;
        [SerializeField] private Color Dreadstone;

        public void SetResource(ResourceMeter.Resource resource)
        {
            // With no sprite assigned, no colour is applied.
            if (Background == null)
                return;

            // Currencies without a case below keep white.
            Color color = Color.white;
            switch (resource)
            {
                case ResourceMeter.Resource.Gold:
                    color = Gold;
                    break;
                case ResourceMeter.Resource.Stone:
                    color = Stone;
                    break;
                case ResourceMeter.Resource.Battle:
                    color = Combat;
                    break;
                case ResourceMeter.Resource.Dreadstones:
                    color = Dreadstone;
                    break;
            }
            Background.color = color;
        }
    }
}
