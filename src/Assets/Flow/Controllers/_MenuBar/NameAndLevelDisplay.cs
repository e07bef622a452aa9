/*
 * Shows a building's name and numeric level side by side. UpdateLabel fills both labels and then
 * calls Refresh for the layout, so Refresh can also be called alone to redo the layout after the
 * text changes.
 */
using UnityEngine;

public class NameAndLevelDisplay : MonoBehaviour
{
    // named by widget
    public UILabel UnitName;
    public UILabel UnitLevel;
    public GameObject NameGroup;
    public GameObject LevelGroup;

    //-------------------------------------------------------------------------
    public void UpdateLabel(Building unit)
    {
        int level = DkUtil.NumericTier(unit.Type, unit.Tier);

        UnitName.text = DkUtil.GetBuildingName(unit.Type, unit.Tier, "TITLE_UNCLAIMED");
        UnitLevel.text = level.ToString();
        // A level of 0 or less hides the level group.
        LevelGroup.SetActive(level > 0);

        Refresh();
    }

    //-------------------------------------------------------------------------
    public void Refresh()
    {
        var nameBounds = NGUIMath.CalculateRelativeWidgetBounds(NameGroup.transform);
        var levelPos = LevelGroup.transform.localPosition;
        // The level starts where the name ends, so a name whose right edge is at x = 120 puts the
        // level group at x = 120.
        levelPos.x = nameBounds.max.x;
        LevelGroup.transform.localPosition = levelPos;

        var unitBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
        var unitPos = transform.localPosition;
        // Shifts this object left by half its measured width.
        unitPos.x = -unitBounds.extents.x;
        transform.localPosition = unitPos;
    }
}
