using System;
using UnityEngine;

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

    public void StartPlacement(string buildingType)
    {
        BuildCursor.Active = true;
        BuildCursor.BuildingType = buildingType;
    }

    public void CursorCancelClicked()
    {
        BuildCursor.Active = false;
        BuildCursor.BuildingType = null;
    }

    // Pays the tier's rearm cost in gold and arms the trap again.
    public void RearmTrap(Building building)
    {
        BuildingData data = GameManager.CoreData.GetBuildingData(building.Type, building.Tier);
        if (data == null || !building.IsConsumedTrap || GameManager.CurrentPlayer.gold < data.gold_rearm_cost)
            return;
        GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, (uint)data.gold_rearm_cost, "rearm_" + building.Type);
        building.Consumed = false;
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
            {
                Arrows.transform.position = new Vector3(building.Tile.x + building.TileFootprint.x * 0.5f, 0f, building.Tile.y + building.TileFootprint.y * 0.5f);
                Arrows.SetBuildingFootprint(building.TileFootprint);
            }
        }
        if (building == null)
        {
            BuildUIController.HideUnitInfo();
            return;
        }
        BuildUIController.ShowUnitInfo(building);
    }

    public override bool OnTap(int touchId, Vector2 screenPos)
    {
        DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);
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
