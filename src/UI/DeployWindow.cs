using System.Collections.Generic;
using UnityEngine;

// The raid's deploy bar: one DeployButton per creature of the player's army and one for the active immortal; one
// selected at a time.
public class DeployWindow : MonoBehaviour
{
	public UIGrid Grid;
	public DeployButton ButtonPrefab;
	public GameObject Bar;
	public Transform FastForwardButton;

	private readonly List<DeployButton> m_buttons = new List<DeployButton>();

	public bool Showing
	{
		get { return Bar.activeSelf; }
		set { Bar.SetActive(value); }
	}

	// Filled once a raid: the buttons keep their counts when the bar hides and shows again (during a spell).
	private void OnEnable()
	{
		ArmyData army = (GameManager.CurrentPlayer != null) ? GameManager.CurrentPlayer.army : null;
		if (army == null || m_buttons.Count > 0)
			return;

		List<ArmyData.ArmyCreature> units = new List<ArmyData.ArmyCreature>(army.army_list);
		ArmyData.OwnedImmortal immortal = army.GetActiveImmortal();
		if (immortal != null)
			units.Add(new ArmyData.ArmyCreature { creature = immortal.immortal_type, count = 1 });
		DkUtil.PopulateGrid<ArmyData.ArmyCreature, DeployButton>(Grid.transform, ButtonPrefab, units, (button, creature, index) =>
		{
			button.SetArmyCreature(creature, index < army.army_list.Count ? MinionType.MT_MINION : MinionType.MT_ACTIVE_IMMORTAL, army);
			// a recovering immortal's button shows its recovery time until it can fight again
			button.TimerEnabled = index >= army.army_list.Count;
			button.OnPressed = OnButtonPressed;
			m_buttons.Add(button);
		});
		Grid.Reposition();
	}

	public void ChangeFFParent(Transform parent)
	{
		FastForwardButton.parent = parent;
		FastForwardButton.localPosition = Vector3.zero;
	}

	public void SelectCreature(Creature creature)
	{
		foreach (DeployButton button in m_buttons)
		{
			button.SetSelected(creature != null && button.CreatureType == creature.StrippedType);
		}
	}

	private void OnButtonPressed(DeployButton pressed)
	{
		foreach (DeployButton button in m_buttons)
		{
			if (button != pressed)
			{
				button.SetSelected(false);
			}
		}
	}
}
