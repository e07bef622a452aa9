using UnityEngine;

// The window a building's upgrade button opens: the next tier (name, level, hit points) and what it costs; confirm
// pays for it (or offers the rest for gems) and starts the upgrade; close goes back.
public class UpgradeBuildingWindow : MonoBehaviour
{
    public BuildingInfoDisplay NextTier;
    public UIResourceDisplay Cost;

    private Building m_unit;

    private Currency NextTierCost
    {
        get { return GameManager.CoreData.GetBuildingData(m_unit.Type, m_unit.Tier + 1).GetCost(); }
    }

    public void SetUnit(Building building)
    {
        m_unit = building;
        NextTier.SetBuilding(building.Type, (uint)(building.Tier + 1));
        Cost.ResetValues();
        Cost.SetResource(NextTierCost);
    }

    private void OnConfirmClicked()
    {
        if (!DkUtil.NotifyPurchaseMoreResources(NextTierCost, Upgrade))
        {
            Upgrade();
        }
    }

    private void Upgrade()
    {
        BackKeyController.GoBack();
        GameManager.BuildManager.UpgradeBuilding(m_unit);
    }

    private void OnCloseClicked()
    {
        BackKeyController.GoBack();
    }
}
