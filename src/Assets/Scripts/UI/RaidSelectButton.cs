/*
 * Base for raid selection buttons, holding the shared icon path and background offsets, and
 * flipping between primary and info views on info click.
 */
using UnityEngine;

public abstract class RaidSelectButton : MonoBehaviour
{
	protected static readonly Vector3 c_DOUBLE_BONUS_BACKGROUND = new Vector3(0f, 106f, 1f);
	protected static readonly Vector3 c_SINGLE_BONUS_BACKGROUND = new Vector3(0f, 59f, 1f);
	protected const string c_RAID_ICON_PATH = "UI/raid/";

	[SerializeField]
	GameObject PrimaryView;
	[SerializeField]
	GameObject InfoView;

	// Info Button - Clicked
	private void OnInfoClick()
	{
		PrimaryView.SetActive(!PrimaryView.activeSelf);
		// Reads PrimaryView after it has flipped, so InfoView ends opposite to it.
		InfoView.SetActive(!PrimaryView.activeSelf);

		if(!PrimaryView.activeSelf)
			AudioController.PostEvent(AudioController.UiPanels.InfoOpen, 0F);
		else
			AudioController.PostEvent(AudioController.UiPanels.InfoClose, 0F);
	}
}
