/*
 * Holds one creature type's shared settings and its list of per-tier data, with helpers that map a
 * tier number onto that list. Tier numbers past the end resolve to the last entry, and MaxTier is
 * that last index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TieredCreatureData
{
	public string unit_name;
	public uint summon_time_s;
	public uint pop_cost;
	public uint summon_limit;
	public bool cant_be_converted;
	public uint convert_on_death_time;
	public bool doesnt_drop_tombstone;
	public bool lifesteal_immune;
	public bool flying;
	public bool immortal;
	public StoreLayout store_layout;
	public string home_building;

	public int unit_scale = 1;
	public bool ignore_buildings;

	public List<string> ignore = new List<string>();
	public List<string> threats = new List<string>();
	public Dictionary<string, int> priority_targets = new Dictionary<string, int>();
	public Dictionary<string, int> secondary_priority_targets = new Dictionary<string, int>();

    // camera shake
    public Dictionary<string, CameraShakeData> camera_shakes;
    public Dictionary<string, string> ui_data;
    public Dictionary<string, string> unlock_ui_data;
    public List<TutorialSequenceID> deploy_tutorial_sequences = new List<TutorialSequenceID>();

	public List<CreatureData> tiers = new List<CreatureData>();
	/// <summary>
	/// A tier past the end falls back to the highest one: with 3 tiers, GetTier(5) returns
	/// tiers[2]. A negative tier is not clamped here, and the list indexer throws for it.
	/// </summary>
	public CreatureData GetTier( int tier )
	{
		if (tier < this.tiers.Count)
		{
			return this.tiers[ tier ];
		}
		return this.tiers[ this.tiers.Count - 1 ];
	}

	/// <summary>
	/// Clamps into 0..Count-1: with 3 tiers, -2 gives 0 and 7 gives 2.
	/// </summary>
	public uint ClampTier( int tier )
	{
		if (tier < 0)
			return 0;
		else if (tier >= this.tiers.Count)
			return (uint) (this.tiers.Count - 1);
		else
			return (uint) tier;

	}

	public long SummonTimeMS
	{
		// In C#, uint times int is computed as long, so large second counts don't wrap; 5 s gives
		// 5000.
		get { return this.summon_time_s * 1000; }
	}

	public int MaxTier
	{
		get { return tiers.Count - 1; }
	}

};
