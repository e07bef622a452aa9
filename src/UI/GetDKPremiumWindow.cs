/*
 * SetData reads the premium boost's gem cost and adds up the premium bonus gold and stone from the
 * combat summary. A purchase click checks that cost against the player's gems, deducts it, tells
 * RaidUIController and hides the window. The purchased event fires only once for its current
 * subscribers, because it is cleared after being raised.
 */
using System;
using UnityEngine;

// The Dark Knight premium offer on the scoreboard: pay the premium boost's gem price to get the premium payout
// of this raid; the purchase goes with the next raid request.
public class GetDKPremiumWindow : MonoBehaviour {
	private const string c_PREMIUM_BONUS_TYPE = "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN";

	public UILabel CostLabel;
	public UIResourceDisplay PayoutDisplay;

	public event Action OnDkPremiumPurchased;

	private uint m_cost;
	private bool m_hasOffer;

	public bool CanAffordCost {
		get { return m_hasOffer && GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.gems >= m_cost; }
	}

	public void SetData( CombatSummary summary ) {
		Boost premium = GameManager.CoreData.GetBoost( GameManager.CoreData.post_combat_premium_boost_id );
		// Without a premium boost the cost is 0 and CanAffordCost stays false, so every purchase
		// is refused with the gems error.
		m_hasOffer = premium != null;
		m_cost = m_hasOffer ? premium.gem_cost : 0;
		CostLabel.text = DkUtil.FormatAmountText( m_cost );

		int gold = 0;
		int stone = 0;
		if( summary != null ) {
			// Only bonuses of the premium type count: two of them with 100 and 50 gold show 150
			// gold.
			foreach( CombatSummary.ResourceBonus bonus in summary.resource_bonuses ) {
				if( bonus.type == c_PREMIUM_BONUS_TYPE ) {
					gold += (int)bonus.gold;
					stone += (int)bonus.stone;
				}
			}
		}
		PayoutDisplay.SetResource( ResourceMeter.Resource.Gold, gold );
		PayoutDisplay.SetResource( ResourceMeter.Resource.Stone, stone );
	}

	private void OnPurchaseClicked() {
		if( !CanAffordCost ) {
			DialogWindow.ShowGemsError();
			return;
		}
		GameManager.CurrentPlayer.DeductResource( ResourceMeter.Resource.Gems, m_cost, "dk_premium" );
		RaidUIController.UserPurchasedDkPremium();
		gameObject.SetActive( false );
		if( OnDkPremiumPurchased != null ) {
			OnDkPremiumPurchased();
			OnDkPremiumPurchased = null;
		}
	}

	private void OnCloseClicked() {
		gameObject.SetActive( false );
	}
}
