using System.Collections.Generic;
using UnityEngine;

// The row of the player's running boosts: one icon (the boost's CoreData icon) per active boost, laid out in the grid.
public class BoostBar : MonoBehaviour
{
	public UISprite BoostIconTemplate;

	[SerializeField]
	protected UIGrid m_grid;

	protected void Start()
	{
		List<Boost> active = new List<Boost>();
		PlayerData player = GameManager.CurrentPlayer;
		if (player != null && GameManager.CoreData != null && GameManager.CoreData.Boosts != null)
		{
			foreach (PlayerData.ActiveBoost boost in player.active_boosts)
			{
				Boost data = GameManager.CoreData.GetBoost(boost.boost_id);
				// Boosts with unknown ids, and boosts whose end time is not after the sync clock,
				// are left out.
				if (data != null && boost.end_time_ms > SyncClock.Current)
				{
					active.Add(data);
				}
			}
		}

		BoostIconTemplate.gameObject.SetActive(false);
		DkUtil.PopulateGrid(m_grid.transform, BoostIconTemplate, active, (icon, boost, i) => icon.spriteName = boost.icon);
		m_grid.Reposition();
	}

	// The width of the shown icons: one grid cell each.
	public float GetWidth()
	{
		int shown = 0;
		foreach (Transform child in m_grid.transform)
		{
			// Inactive leftover icons and the template are not counted, so three icons with
			// cellWidth 40 give 120.
			if (child.gameObject.activeSelf && child != BoostIconTemplate.transform)
			{
				shown++;
			}
		}
		return shown * m_grid.cellWidth;
	}
}
