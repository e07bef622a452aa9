/*
 * Fills the player's dungeon in build mode when DungeonData exists. It spawns the imps and any
 * active or captured immortal. Each army creature goes to a random home building and each guild
 * creature to the guild lair. Portals and revive jobs are set up last. Teardown clears the manager
 * and destroys the creature objects; Reinit does both and then fills the dungeon again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CreatureSpawnControllerBuild : CreatureSpawnController
{
	protected override void OnStart()
	{
		if (GameManager.DungeonData != null)
		{
			for (int i = 0; i < GameManager.CurrentPlayer.num_imps; ++i)
			{
				GameManager.CreatureManager.SpawnCreature("imp", SpawnType.ST_INIT, Creature.TeamType.Defensive, -1, MinionType.MT_MINION);
			}

			if (GameManager.CurrentPlayer.army.HasActiveImmortal())
			{
				GameManager.CreatureManager.SpawnCreature(GameManager.CurrentPlayer.army.active_immortal, SpawnType.ST_INIT, "guard_post", Creature.TeamType.Defensive, -1, MinionType.MT_ACTIVE_IMMORTAL);
			}

			if (GameManager.CurrentPlayer.army.captured_immortal != null)
			{
				GameManager.CreatureManager.SpawnCreature(GameManager.CurrentPlayer.army.captured_immortal.immortal_type, SpawnType.ST_INIT, "guard_post", Creature.TeamType.Defensive, -1, MinionType.MT_CAPTURED_IMMORTAL);
			}

			foreach (ArmyData.ArmyCreature creature in GameManager.CurrentPlayer.army.army_list )
			{
				List<Building> buildings = FindHomeBuildings(creature.creature);

				for (int i = 0; i < creature.count; ++i)
				{
					// The int Random.Range excludes its upper bound, so any index 0..Count-1 can
					// be drawn. The list always has at least one entry.
					Building building = buildings[ UnityEngine.Random.Range( 0, buildings.Count ) ];
					GameManager.CreatureManager.SpawnCreature(creature.creature, SpawnType.ST_INIT, building, Creature.TeamType.Defensive, -1, MinionType.MT_MINION);
				}
			}

			foreach (ArmyData.ArmyCreature creature in GameManager.CurrentPlayer.army.guild_army_list )
			{
				for (int i = 0; i < creature.count; ++i)
				{
					GameManager.CreatureManager.SpawnCreature(creature.creature, SpawnType.ST_GUILD_DEFENDER, "guild_lair", Creature.TeamType.Defensive, -1, MinionType.MT_MINION);
				}
			}

			GameManager.CreatureManager.InitPortals();
			GameManager.CreatureManager.InitReviveJobs();
		}
	}

	/// <summary>
	/// Resolves where a creature lives. A type with no tiered data skips the lookup. The trained
	/// creature goes to the training room in build mode when one exists. An empty result falls back
	/// to the dungeon heart; for example, a creature whose home has none placed spawns at the
	/// heart.
	/// </summary>
	private List<Building> FindHomeBuildings(string creatureType)
	{
		TieredCreatureData tieredCreatureData = GameManager.CoreData.GetTieredCreatureData(creatureType);
		string home_building = (tieredCreatureData != null) ? tieredCreatureData.home_building : "dungeon_heart";

		if (GameManager.CurrentPlayer != null
			&& GameManager.CurrentPlayer.train_creature == creatureType
			&& DkUtil.IsCurrentGameState<BuildModeState>()
            && GameManager.DungeonData.GetBuildingCount("training_room") > 0)
		{
            home_building = "training_room";
		}

		List<Building> buildings = null;
		if (tieredCreatureData != null)
		{
			buildings = GameManager.Layout.GetAllBuildingsOfType(home_building);
		}

		if (buildings == null)
		{
			buildings = new List<Building>();
		}

		if (buildings.Count == 0)
		{
			buildings.Add(GameManager.Layout.GetDungeonHeart());
		}

		return buildings;
	}

    public void Teardown()
    {
        GameManager.CreatureManager.ClearAll();
        DestroyAllControllers();
    }
    /// <summary>
    /// Teardown must come first, or OnStart would spawn a second set of creatures.
    /// </summary>
    public void Reinit()
    {
        Teardown();
        OnStart();
    }
}
