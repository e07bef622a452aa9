using System;
using System.Collections.Generic;
using UnityEngine;

// A grid of creature buttons (one per creature type) inside a scrolling panel; the buttons are made on first use.
public class CreatureGrid : MonoBehaviour
{
    public MinionGridPanel MinionGrid;
    public CreatureGridButton ButtonPrefab;
    public Action<CreatureGridButton> CreatureClicked;

    protected List<CreatureGridButton> m_buttons = new List<CreatureGridButton>();
    private bool m_initialized;

    public List<CreatureGridButton> Buttons
    {
        get
        {
            if (!m_initialized)
            {
                m_initialized = true;
                InitializeButtons();
            }
            return m_buttons;
        }
    }

    // The creatures summoned for their cost, one button each (immortals are not summoned: they are captured).
    protected virtual void InitializeButtons()
    {
        m_buttons.Clear();
        List<string> creatures = GameManager.CoreData.creatures.FindAll(c => !GameManager.CoreData.GetTieredCreatureData(c).immortal);
        DkUtil.PopulateGrid<string, CreatureGridButton>(MinionGrid.Grid.transform, ButtonPrefab, creatures,
            (button, value, valueIdx) => InitializeButton(button, value, valueIdx));
        MinionGrid.Grid.Reposition();
    }

    protected void InitializeButton(CreatureGridButton button, string creature, int index)
    {
        button.SetCreature(creature);
        button.SetTier(GameManager.CurrentPlayer.GetCreatureTier(creature));
        button.SetEnabled(true);
        button.Clicked = OnButtonClicked;
        m_buttons.Add(button);
    }

    private void OnButtonClicked(CreatureGridButton button)
    {
        if (CreatureClicked != null)
        {
            CreatureClicked(button);
        }
    }

    // What the player lacks to summon the creature (its home building), or empty when nothing.
    public static string GetRequirementText(string creature, uint tier)
    {
        TieredCreatureData data = GameManager.CoreData.GetTieredCreatureData(creature);
        if (data == null || string.IsNullOrEmpty(data.home_building) || GameManager.Layout == null
            || GameManager.Layout.GetAllBuildingsOfType(data.home_building).Count > 0)
        {
            return string.Empty;
        }
        return StringTables.Ui["CREATURE_REQUIRES_BUILDING", StringTables.Building[DkUtil.StripPrefabName(data.home_building).ToUpper()]];
    }
}
