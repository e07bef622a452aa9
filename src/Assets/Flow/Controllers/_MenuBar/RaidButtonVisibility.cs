/*
 * Shows the raid button only while the player could start a raid. That needs enough gold for
 * matchmaking at the dungeon heart's tier, available troops and at least one trap. It subscribes
 * to gold, creature-spawn and building-added events in Start and unsubscribes in OnDestroy, and it
 * recomputes visibility on each event.
 */
using UnityEngine;

public class RaidButtonVisibility : MonoBehaviour
{
    public GameObject RaidButton;

    //-------------------------------------------------------------------------
    void Start()
    {
        // Registers before the first update so that later changes are caught.
        RegisterForEvents(true);
        UpdateVisibility();
    }

    //-------------------------------------------------------------------------
    void OnDestroy()
    {
        RegisterForEvents(false);
    }

    //-------------------------------------------------------------------------
    void CurrentPlayer_GoldChanged(uint gold)
    {
        UpdateVisibility();
    }

    //-------------------------------------------------------------------------
    void CreatureManager_OnCreatureSpawned(Creature creature, SpawnType spawnType, bool audio, bool vfx, Building spawnAtBuilding)
    {
        UpdateVisibility();
    }

    //-------------------------------------------------------------------------
    void DungeonLayout_OnBuildingAdded(Building building)
    {
        UpdateVisibility();
    }

    //-------------------------------------------------------------------------
    void RegisterForEvents(bool register)
    {
        // A manager that is null at this point is skipped and is not subscribed later, because
        // registration runs only from Start.
        if (register)
        {
            if (GameManager.CreatureManager != null)
                GameManager.CreatureManager.CreatureSpawned += CreatureManager_OnCreatureSpawned;
            if (GameManager.Layout != null)
                GameManager.Layout.BuildingAdded += DungeonLayout_OnBuildingAdded;
            if (GameManager.CurrentPlayer != null)
                GameManager.CurrentPlayer.GoldChanged += CurrentPlayer_GoldChanged;
        }
        else
        {
            if (GameManager.CreatureManager != null)
                GameManager.CreatureManager.CreatureSpawned -= CreatureManager_OnCreatureSpawned;
            if (GameManager.Layout != null)
                GameManager.Layout.BuildingAdded -= DungeonLayout_OnBuildingAdded;
            if (GameManager.CurrentPlayer != null)
                GameManager.CurrentPlayer.GoldChanged -= CurrentPlayer_GoldChanged;
        }
    }

    //-------------------------------------------------------------------------
    void UpdateVisibility()
    {
        // The heart's tier indexes the matchmaking cost table, and the length check keeps the
        // index in range. For example, tier 2 with a two-entry table hides the button instead of
        // throwing.
        int tier = GameManager.DungeonData.GetDungeonHeart().tier;
        // The checks short-circuit left to right, so the army and trap checks run only when the
        // gold check passes.
        bool visibility =
            // getting trophies require some gold
            GameManager.CurrentPlayer != null && GameManager.CoreData.matchmaking_gold_cost.Length > tier && GameManager.CurrentPlayer.gold >= GameManager.CoreData.matchmaking_gold_cost[tier] &&
            // they need an army
            GameManager.CurrentPlayer.army.HasAvailableTroops(ArmyType.ARMY_BOTH) &&
            // they also need traps
            System.Linq.Enumerable.Any(GameManager.DungeonData.buildings, b => Building.IsTrapByName(b.type));

        RaidButton.SetActive(visibility);
    }
}
