/*
 * Fills the captured-immortal pop-up from the current combat summary each time it is enabled, and
 * tells listeners through OnHideDelegate when continue is clicked.
 */
using System;
using UnityEngine;

// "Immortal captured" pop-up after a raid: shows the captured immortal; continuing raises OnHideDelegate.
public class ImmortalCapturedWindow : MonoBehaviour
{
	public UISprite ImmortalIcon;
	public UILabel NameLabel;

	public event Action OnHideDelegate;

	private void OnEnable()
	{
		// Without a combat manager or a captured immortal, the icon and label keep what they
		// showed before.
		CombatSummary summary = (GameManager.CombatManager != null) ? GameManager.CombatManager.GetCombatSummary() : null;
		if (summary != null && summary.CapturedTargetImmortal())
		{
			ImmortalIcon.spriteName = DkUtil.GetCreatureSpriteName(summary.captured_target_immortal);
			NameLabel.text = StringTables.Ui["IMMORTAL_CAPTURED", StringTables.Player[summary.captured_target_immortal.ToUpper()]];
		}
	}

	private void OnContinueClicked()
	{
		if (OnHideDelegate != null)
		{
			OnHideDelegate();
		}
	}
}
