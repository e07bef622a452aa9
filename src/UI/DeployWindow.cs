using System.Collections.Generic;
using UnityEngine;

// The raid's deploy bar: one DeployButton per creature of the player's army; one selected at a time.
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

	private void OnEnable()
	{
		ArmyData army = (GameManager.CurrentPlayer != null) ? GameManager.CurrentPlayer.army : null;
		if (army == null)
			return;

		m_buttons.Clear();
		DkUtil.PopulateGrid<ArmyData.ArmyCreature, DeployButton>(Grid.transform, ButtonPrefab, army.army_list, (button, creature, index) =>
		{
			button.SetArmyCreature(creature, MinionType.MT_MINION, army);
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
