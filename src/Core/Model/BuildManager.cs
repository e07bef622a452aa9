using System;
using System.Collections.Generic;
using UnityEngine;
using dkprotocol;

// Building placement state (the build cursor), rearming traps and cancelling builds.
public class BuildManager : MonoBehaviour
{
    public class Cursor
    {
        public bool Active;
        public string BuildingType;
    }

    public Cursor BuildCursor = new Cursor();

    public bool IsBuildCursorActive { get { return BuildCursor.Active; } }

    private void Awake()
    {
        GameManager.BuildManager = this;
    }

    // The arrows show the building's footprint at the middle of the screen until a floor tile is chosen.
    public void StartPlacement(string buildingType)
    {
        BuildCursor.Active = true;
        BuildCursor.BuildingType = buildingType;
        if (GameManager.BuildController != null)
            GameManager.BuildController.ShowArrows(InputController.GetCenterScreenTile(), Footprint(buildingType));
    }

    public void CursorCancelClicked()
    {
        BuildCursor.Active = false;
        BuildCursor.BuildingType = null;
        BuildUIController.EndBuildingPlacement();
    }

    private static IntVector2 Footprint(string buildingType)
    {
        TieredBuildingData data = GameManager.CoreData.GetTieredBuildingData(buildingType);
        return data != null ? new IntVector2(Math.Max(1, data.size_x), Math.Max(1, data.size_y)) : IntVector2.One;
    }

    public static Coordinates ToCoordinates(IntVector2 tile)
    {
        return new Coordinates { x = tile.x, y = tile.y };
    }

    // A touch during placement: on free floor the cursor's building is paid for (the rest is offered for gems when the
    // player lacks it) and set down there; false when the building's footprint does not fit on free floor.
    public bool PlaceCursorBuilding(IntVector2 tile)
    {
        string type = BuildCursor.BuildingType;
        IntVector2 footprint = Footprint(type);
        BuildingData first = GameManager.CoreData.GetBuildingData(type, 0);
        int free = 0;
        foreach (DungeonCube cube in GameManager.Layout.Area(tile, footprint))
            if (cube.IsBuildable) free++;
        if (first == null || free < footprint.x * footprint.y)
            return false;
        if (!DkUtil.NotifyPurchaseMoreResources(first.GetCost(), () => PlaceBuilding(type, tile)))
            PlaceBuilding(type, tile);
        return true;
    }

    // The building is paid for and added under construction; the server keeps it, and its build job starts.
    private void PlaceBuilding(string type, IntVector2 tile)
    {
        Currency cost = GameManager.CoreData.GetBuildingData(type, 0).GetCost();
        if (DkUtil.GetResourceQuantity(cost.currencyType) < cost.amount || GameManager.Layout.GetBuildingAt(tile) != null)
            return;
        CursorCancelClicked();
        GameManager.CurrentPlayer.DeductResource(cost.currencyType, cost.amount, "build_" + type);
        DungeonData.Building record = new DungeonData.Building { type = type, tier = -1, x = tile.x, y = tile.y };
        GameManager.DungeonData.buildings.Add(record);
        Building building = new Building(record);
        GameManager.Layout.AddBuilding(building);
        ClientNet.SendMessageToUEP(MessageType.MsgType_PlaceBuilding, new PlaceBuilding { building_type = type, position = ToCoordinates(tile) });
        StartBuildJob(building);
    }

    // The upgrade window's confirm: the next tier is paid for, the server keeps the upgrade and the build job starts.
    public void UpgradeBuilding(Building building)
    {
        BuildingData next = GameManager.CoreData.GetBuildingData(building.Type, building.Tier + 1);
        if (next == null || building.BuildStartTime > 0)
            return;
        Currency cost = next.GetCost();
        if (DkUtil.GetResourceQuantity(cost.currencyType) < cost.amount)
            return;
        GameManager.CurrentPlayer.DeductResource(cost.currencyType, cost.amount, "upgrade_" + building.Type);
        ClientNet.SendMessageToUEP(MessageType.MsgType_UpgradeBuilding, new UpgradeBuilding { position = ToCoordinates(building.Tile) });
        StartBuildJob(building);
    }

    private static void StartBuildJob(Building building)
    {
        building.StartUpgrade(SyncClock.Current);
        GameManager.JobManager.AddBuildJob(building);
        if (GameManager.BuildController != null)
            GameManager.BuildController.SelectBuilding(building);
    }

    // Pays the tier's rearm cost in gold and arms the trap again.
    public void RearmTrap(Building building)
    {
        BuildingData data = GameManager.CoreData.GetBuildingData(building.Type, building.Tier);
        if (data == null || !building.IsConsumedTrap || GameManager.CurrentPlayer.gold < data.gold_rearm_cost)
            return;
        GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, (uint)data.gold_rearm_cost, "rearm_" + building.Type);
        building.Consumed = false;
        RearmTraps message = new RearmTraps();
        message.positions.Add(ToCoordinates(building.Tile));
        ClientNet.SendMessageToUEP(MessageType.MsgType_RearmTraps, message);
        TelemetryManager.LogRearmTrap(building.Type, (uint)data.gold_rearm_cost, 0);
    }

    // The rearm-all window's confirm: every spent trap is armed again for the sum of their rearm costs.
    public void RearmAllTraps()
    {
        int cost = GameManager.Layout.RearmAllTrapsCost();
        if (cost <= 0 || GameManager.CurrentPlayer.gold < cost)
            return;
        List<Building> spent = GameManager.Layout.Buildings.FindAll(b => b.IsConsumedTrap);
        GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, (uint)cost, "rearm_all");
        RearmTraps message = new RearmTraps();
        foreach (Building trap in spent)
        {
            trap.Consumed = false;
            message.positions.Add(ToCoordinates(trap.Tile));
        }
        ClientNet.SendMessageToUEP(MessageType.MsgType_RearmTraps, message);
        TelemetryManager.LogRearmAllTraps((uint)spent.Count, (uint)cost, 0);
    }

    // Stops the build or upgrade, refunds CoreData's share of its cost, and takes away an unbuilt building.
    public void CancelBuilding(Building building)
    {
        if (building.BuildStartTime == 0)
            return;
        Currency cost = building.Cost;
        uint refund = (uint)((ulong)cost.amount * GameManager.CoreData.cancel_building_refund_percent / 100);
        GameManager.CurrentPlayer.AddResource(cost.currencyType, refund, "cancel_" + building.Type);
        Job job = GameManager.JobManager.GetJobAt(building.Tile);
        if (job is BuildJob)
            job.Cancel();
        bool remove = building.Tier < 0;
        if (remove)
        {
            GameManager.Layout.RemoveBuilding(building);
            GameManager.DungeonData.buildings.Remove(building.BuildingData);
        }
        building.Cancel(remove);
        ClientNet.SendMessageToUEP(MessageType.MsgType_CancelBuilding, new CancelBuilding { position = ToCoordinates(building.Tile) });
    }
}

// Selecting a building with a tap shows its popup and the selection arrows round it; tapping elsewhere clears it.
public class BuildController : InputListener
{
    public SelectionArrows Arrows;

    public Building SelectedBuilding { get; private set; }

    private void Awake()
    {
        GameManager.BuildController = this;
    }

    public void SelectBuilding(Building building)
    {
        SelectedBuilding = building;
        if (Arrows != null)
        {
            Arrows.gameObject.SetActive(building != null);
            if (building != null)
                ShowArrows(building.Tile, building.TileFootprint);
        }
        if (building == null)
        {
            BuildUIController.HideUnitInfo();
            return;
        }
        BuildUIController.ShowUnitInfo(building);
    }

    // The arrows round a footprint with its corner at tile: the selected building's, or the building being placed.
    public void ShowArrows(IntVector2 tile, IntVector2 footprint)
    {
        if (Arrows == null)
            return;
        Arrows.gameObject.SetActive(true);
        Arrows.transform.position = new Vector3(tile.x + footprint.x * 0.5f, 0f, tile.y + footprint.y * 0.5f);
        Arrows.SetBuildingFootprint(footprint);
    }

    public override bool OnTap(int touchId, Vector2 screenPos)
    {
        DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);
        if (cube != null && GameManager.BuildManager != null && GameManager.BuildManager.IsBuildCursorActive && GameManager.BuildManager.PlaceCursorBuilding(cube.Position))
            return true;
        Building building = cube != null ? GameManager.Layout.GetBuildingAt(cube.Position) : null;
        if (building == null)
        {
            if (SelectedBuilding != null)
                SelectBuilding(null);
            return false;
        }
        SelectBuilding(building);
        return true;
    }
}
