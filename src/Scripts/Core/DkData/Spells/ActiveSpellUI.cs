using UnityEngine;

// The HUD of the spell being cast: a cancel label and its mana cost while it waits for a tile (the Spellbook
// switches the label to "spell end" once the mana is paid), hidden when the spell finishes.
public class ActiveSpellUI : MonoSingleton<ActiveSpellUI>
{
	public UILabel CancelLabel;
	public UILabel ManaCostLabel;
	public UISprite ManaIcon;

	public void EnableUIForActiveSpell()
	{
		Spell spell = GameManager.Spellbook != null ? GameManager.Spellbook.ActiveSpell : null;
		if (CancelLabel != null)
		{
			CancelLabel.text = StringTables.Ui["CANCEL_BUTTON"];
			CancelLabel.gameObject.SetActive(true);
		}
		bool showCost = spell != null && spell.ManaToConsume > 0;
		if (ManaCostLabel != null)
		{
			ManaCostLabel.text = showCost ? spell.ManaToConsume.ToString() : string.Empty;
			ManaCostLabel.gameObject.SetActive(showCost);
		}
		if (ManaIcon != null)
		{
			ManaIcon.gameObject.SetActive(showCost);
		}
	}

	public void DisableUI()
	{
		if (CancelLabel != null) CancelLabel.gameObject.SetActive(false);
		if (ManaCostLabel != null) ManaCostLabel.gameObject.SetActive(false);
		if (ManaIcon != null) ManaIcon.gameObject.SetActive(false);
	}
}
