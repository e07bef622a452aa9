/*
 * Fills the panel from a building type and zero-based tier, taking hit points from CoreData's
 * building data and the name, description and icon from the type's stripped name, and passes the
 * close button's click on to whoever set CloseClicked.
 */
using System;
using UnityEngine;

// The building detail panel of the unit info window: name, level, hit points, description; its close button calls CloseClicked.
public class BuildingInfoDisplay : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel LevelLabel;
    public UILabel HitPointsLabel;
    public UILabel DescriptionLabel;
    public UISprite Icon;

    public Action CloseClicked;

    public void SetBuilding(string type, uint tier)
    {
        BuildingData data = GameManager.CoreData.GetBuildingData(type, (int)tier);
        NameLabel.text = DkUtil.GetBuildingName(type, (int)tier, "UNCLAIMED_BUILDING_NAME");
        // The tier is zero-based, so tier 0 shows as level 1.
        LevelLabel.text = StringTables.Ui["GENERIC_LEVEL_FORMAT", tier + 1];
        // A type and tier with no building data shows 0 hit points instead of failing.
        HitPointsLabel.text = DkUtil.FormatAmountText(data != null ? data.hit_points : 0u);
        DescriptionLabel.text = StringTables.Building[DkUtil.StripPrefabName(type).ToUpper() + "_DESC"];
        Icon.spriteName = "icon_" + DkUtil.StripPrefabName(type);
    }

    private void OnCloseClicked()
    {
        if (CloseClicked != null)
        {
            CloseClicked();
        }
    }
}
