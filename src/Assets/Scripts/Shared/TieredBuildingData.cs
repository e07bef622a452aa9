/*
 * Holds the settings for one building type, with per-tier data in tiers indexed from 0, and
 * derives a few rules from them: which tier to read, whether placing it leaves build mode,
 * capacity limits and whether it blocks movement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TieredBuildingData {
  public string building_name;
  public bool is_swappable = true;
  public bool requires_imp_to_build = true;
  public bool requires_imp_to_upgrade = true;
  public int pathing_weight = 1;
  public int size_x;
  public int size_y;
  public int defender_retarget_max_distance = 20;
  public bool is_attackable;
  public bool is_bombable;
  public bool is_burrowable;
  public bool is_disableable;
  public bool is_hidden;
  public bool is_spawn_location;
  public bool is_claimable;
  public bool is_immobile;
  public bool is_consumable;
  public bool ignore_health_boosts;
  public bool ignore_for_scoring;
  public bool blocks_los;
  public StoreLayout store_layout;
  public int floor_type;
  public Dictionary<string, string> ui_data;
  public Dictionary<string, string> unlock_ui_data;
  public Dictionary<string, CameraShakeData> camera_shakes;
  public List<DungeonCubeResourceType> resources_to_steal = new List<DungeonCubeResourceType>();
  public List<BuildingData> tiers = new List<BuildingData>();
  public BolsterType primary_imp_bolster_type;
  public BolsterType secondary_imp_bolster_type;
  public List<int> primary_imp_bolster_percents = new List<int>();
  public List<int> secondary_imp_bolster_percents = new List<int>();

  /// <summary>
  /// Negative tiers read tier 0 and tiers past the end give null, e.g. with three tiers GetTier(-2)
  /// is tiers[0] and GetTier(5) is null.
  /// </summary>
  public BuildingData GetTier(int tier) {
    tier = Mathf.Max(0, tier);
    return tier < tiers.Count ? tiers[tier] : null;
  }

  public bool CancelsBuildMode() {
    return !Building.IsTrapOrDoorByName(building_name);
  }

  /// <summary>
  /// Decided by substring, so any name containing trap_fill counts.
  /// </summary>
  public bool UnlimitedCapacity {
    get { return building_name.Contains("trap_fill"); }
  }

  /// <summary>
  /// Highest valid index, -1 when tiers is empty.
  /// </summary>
  public int MaxTier {
    get { return tiers.Count - 1; }
  }

  public bool IsObstruction {
    get {
      return is_attackable && floor_type == (int)BuildingFloorType.BFT_NOT_PASSABLE;
    }
  }

  /// <summary>
  /// Returns the first higher tier whose capacity toward inquiringBuilding strictly exceeds that at
  /// fromTier, or -1; capacities 2, 2, 5 from tier 0 give 2. fromTier must be below tiers.Count,
  /// since GetTier returns null past the end.
  /// </summary>
  public int NextTierToIncreaseCapacityOf(string inquiringBuilding, int fromTier) {
    uint initialCapacity = GetTier(fromTier).ContributingCapacityTo(inquiringBuilding);
    while (++fromTier < tiers.Count) {
      BuildingData tierData = GetTier(fromTier);
      uint fromTierCapacity = tierData.ContributingCapacityTo(inquiringBuilding);
      if (fromTierCapacity > initialCapacity)
        return fromTier;
    }
    return -1;
  }
}

public class CameraShakeData {
  public float x_magnitude;
  public float y_magnitude;
  public float z_magnitude;
  public float duration = 1f;
  public float frequency = 10f;
  public float falloff_distance;
  public bool random_direction = true;
  public float delay;
}
