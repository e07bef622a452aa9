/*
 * Wraps a tiered building as a shop item priced at its first tier, and checks it against the
 * current layout and player.
 */
using System.Collections.Generic;

// A shop item for a room or trap: the first tier's price, and whether the dungeon holds as many as it may.
public class ShopBuildingItemData : ShopItemData
{
  public TieredBuildingData BuildingData { get; private set; }

  public ShopBuildingItemData(TieredBuildingData data) : base(data.building_name, data.store_layout != null ? data.store_layout.icon : string.Empty)
  {
    BuildingData = data;
    // With no first tier, the costs are left as the base class sets them.
    BuildingData first = data.GetTier(0);
    if (first != null) {
      GoldCost = first.gold_cost;
      StoneCost = first.stone_cost;
      DreadstoneCost = first.dreadstone_cost;
      CombatPointsDeductibleCost = first.combat_points_cost;
    }
  }

  public bool IsMaxBuilt {
    get {
      if (BuildingData.UnlimitedCapacity || GameManager.Layout == null) {
        return false;
      }
      // Capacity for this building name is granted by the tiers of placed buildings. Two placed
      // buildings each granting 3 give 6, and 6 built of this kind counts as max built. If no
      // building grants any, capacity is 0 and the item counts as max built.
      uint capacity = 0;
      foreach (Building building in GameManager.Layout.Buildings) {
        BuildingData tier = building.TierData;
        uint amount;
        if (tier != null && tier.capacity != null && tier.capacity.TryGetValue(Name, out amount)) {
          capacity += amount;
        }
      }
      return GameManager.Layout.GetAllBuildingsOfType(Name).Count >= capacity;
    }
  }

  public bool MeetsRequirements {
    get {
      BuildingData first = BuildingData.GetTier(0);
      return first == null || GameManager.CurrentPlayer == null || first.requirements.MeetsRequirements(GameManager.CurrentPlayer);
    }
  }
}
