/*
 * Fills the resupply popup from a ResupplyData. SetResupplyData picks the title, builds one icon
 * entry per restorable item, sorts the entries and fills the grid through InitIcon, then recenters
 * the scroll panel at the end of the frame. Confirming checks the player's gems against the cost
 * before handing off to the raid UI. Disabling the window clears the grid, so each fill starts
 * empty.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ResupplyWindow : MonoBehaviour {

	public UIGrid Grid;
	public UIDraggablePanel DragPanel;
	public GameObject Content;
	public ScoreboardListItem IconPrefab;
	public UILabel Title;
	public UILabel InfoLabel;
	public UIResourceDisplay Cost;

	private static string m_manaIcon = "icon_mana";

	private ResupplyData m_resupplyData;

	/// <summary>
	/// Clearing here stops icons from an earlier resupply from staying under the ones PopulateGrid
	/// adds on the next fill.
	/// </summary>
	private void OnDisable() {
		DkUtil.DestroyAllChildren( Grid.transform );
	} 

	private void OnConfirmClicked() {
		BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
		// The popup is closed first in both branches. The gems are then compared with the full
		// gem_cost, while gem_discount only goes to the cost display.
		if (GameManager.CurrentPlayer.gems < m_resupplyData.gem_cost)
		{
			// show error dialog.
			DialogWindow.ShowGemsError();
		}
		else
		{
			RaidUIController.ResupplyAndContinueClicked();
		}
	}

	private void OnClosedClicked() {
		BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
	}

	public void SetResupplyData( CombatSummary combatSummary, ResupplyData resupplyData) {
		m_resupplyData = resupplyData;
		
		// PvP is checked before the daily-raid case. If no branch matches, the title keeps its
		// previous text.
		if ( GameManager.CombatType == dkprotocol.CombatType.CT_PVP ) {
			Title.text = StringTables.Ui["RESUPPLY_PVP"];
		} else if ( GameManager.DailyRaid != null ) {
			Title.text = StringTables.Ui["RESUPPLY_EXCLUSIVE_WIN"];
		} else if ( GameManager.CombatType == dkprotocol.CombatType.CT_PVE_ATTACK || GameManager.CombatType == dkprotocol.CombatType.CT_PVE_DEFENSE ) {
			Title.text = StringTables.Ui["RESUPPLY_PVE"];
		}
		
		// All guild creatures collapse into a single banner icon, e.g. guild counts 3 and 2 give
		// one icon showing 5.
		uint guildArmyCreatures = 0;
		foreach( KeyValuePair<string, uint> kvp in m_resupplyData.guild_creatures ) {
			guildArmyCreatures += kvp.Value;
		}
		
		List<ScoreboardListItem.Data> iconDataList = new List<ScoreboardListItem.Data>();
		
		if(m_resupplyData.mana > 0) {
			iconDataList.Add(new ScoreboardListItem.Data(m_resupplyData.mana, m_manaIcon));
		}
		
		if( !string.IsNullOrEmpty(m_resupplyData.active_immortal) ) {
			iconDataList.Add(new ScoreboardListItem.Data(1, m_resupplyData.active_immortal, MinionType.MT_ACTIVE_IMMORTAL));
		}
		
		if( m_resupplyData.captured_immortal != null && !string.IsNullOrEmpty(m_resupplyData.captured_immortal.immortal_type) ) {
			iconDataList.Add(new ScoreboardListItem.Data(1, m_resupplyData.captured_immortal.immortal_type, MinionType.MT_CAPTURED_IMMORTAL));
		}
		
		if( guildArmyCreatures > 0 ) {
			iconDataList.Add(new ScoreboardListItem.Data(guildArmyCreatures, "skeleton_banner", MinionType.MT_GUILD_BANNER_HOLDER, GameManager.CurrentPlayer.guild_icon));
		}
		
		foreach( KeyValuePair<string, uint> kvp in m_resupplyData.army_creatures ) {
			iconDataList.Add(new ScoreboardListItem.Data(kvp.Value, kvp.Key, MinionType.MT_MINION));
		}
		
		// Sorting applies the ordering defined by ScoreboardListItem.Data, so the order in which
		// entries are added above does not set their place in the grid.
		iconDataList.Sort();
		
		Cost.SetResource(ResourceMeter.Resource.Gems, (int)m_resupplyData.gem_cost, (int)resupplyData.gem_discount);
		DkUtil.PopulateGrid<ScoreboardListItem.Data, ScoreboardListItem>( Grid.transform, IconPrefab, iconDataList, InitIcon );
		
		Grid.Reposition();
		StartCoroutine( Layout() );
	}

	private void InitIcon( ScoreboardListItem icon, ScoreboardListItem.Data iconData, int index ) {
		if( iconData.isCreature ) {
			icon.SetDataAsCreature( iconData );
		} else {
			icon.SetDataAsMana( iconData );
		}
	}

	/// <summary>
	/// Waits until the end of the frame so the grid's new layout is in place, then resets the drag
	/// panel to the middle of its content.
	/// </summary>
	private IEnumerator Layout() {
		yield return new WaitForEndOfFrame();

		DragPanel.relativePositionOnReset = new Vector2(0.5f, 0.5f);
		DragPanel.ResetPosition();
	}
}
