/*
 * Shows a formatted combat point amount and a localized premium text carrying a boost value from
 * core data; CorrectUI then lets that text shrink for Japanese.
 */
using dkprotocol;
using UnityEngine;

public class InsufficientCombatPointsView : MonoBehaviour 
{
	public UILabel CombatPointsLabel;
	public UILabel PremiumDescriptionLabel;

	public void SetData( uint combatPoints )
	{
		CombatPointsLabel.text = DkUtil.FormatAmountText( combatPoints );
		PremiumDescriptionLabel.text = StringTables.Ui.GetValue( "DIALOG_INSUFFICIENT_COMBAT_POINTS_PREMIUM", 
			DkUtil.GetBoostDisplayValue( BoostBonusIcon.CombatPoints, GameManager.CoreData.post_combat_premium_boost_id ) );
	}

	public void CorrectUI() 
	{
		if ( StringTables.LanguageCode == "ja" )
		{
			// Other languages keep the label's existing setting.
			PremiumDescriptionLabel.shrinkToFit = true;
		}	
	}
}
