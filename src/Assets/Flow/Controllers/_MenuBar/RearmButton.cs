/*
 * Shows the gold cost of rearming a building, taken from its data for its current type and tier.
 * SetGoldCost lets callers show an amount directly.
 */
using System;
using UnityEngine;

public class RearmButton : MonoBehaviour
{
    // named by widget
    public UIResourceDisplay Cost;

    //-------------------------------------------------------------------------
    public void SetUnit(Building unit)
    {
        BuildingData data = GameManager.CoreData.GetBuildingData(unit.Type, unit.Tier);

        SetGoldCost((int)data.gold_rearm_cost);
    }

    //-------------------------------------------------------------------------
    public void SetGoldCost(int goldCost)
    {
        Cost.SetResource(ResourceMeter.Resource.Gold, goldCost);
    }
}
