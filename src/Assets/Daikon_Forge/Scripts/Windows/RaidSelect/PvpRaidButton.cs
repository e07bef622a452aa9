/*
 * Shows a PvP raid button with up to two bonus badges: daily bonus gems still to claim, and win
 * streak bonus loot. When enabled, and only once a current player exists, Refresh reads core and
 * player data and updates each badge. It then records which bonuses are active in a flag mask.
 * From the mask's count it shows or hides the divider and background and scales the background,
 * and it moves the win streak loot badge into the secondary slot when the daily badge is showing.
 */
using UnityEngine;

/// <summary> Display a PvP Raid Button </summary>
public class PvpRaidButton : RaidSelectButton {
	#region SubClasses
	/// <summary> Types of Loot Bonuses </summary>
	[System.FlagsAttribute]
	private enum ActiveBonusMask {
		None		= ( 0 ),
		WinStreak	= ( 1 << 0 ),
		DailyReward	= ( 1 << 1 )
	}

	/// <summary> Display Win Streak Count </summary>
	[System.Serializable]
	private class WinStreak {
        #region Serialized Data
        [SerializeField]
		private GameObject			Parent;

		[SerializeField]
		private UILabel				Count;
        #endregion // Serialized Data

        #region Public Methods
        public void Refresh(uint wins) {
			// The streak badge is hidden at zero wins, but its label text is still updated.
			Parent.SetActive(wins != 0);
			Count.text = DkUtil.FormatAmountText(wins);
		}
		#endregion // Public Methods
	}

	/// <summary> Display Non-Gem Bonus Loot </summary>
	[System.Serializable]
	private class BonusLoot {
        #region Serialized Data
        [SerializeField]
		private GameObject			Parent;

		[SerializeField]
		private UILabel				Count;
		#endregion // Serialized Data

		#region Public Methods
		public void Refresh(uint percent) {
			Parent.SetActive(percent != 0);
			Count.text = StringTables.Ui["RAID_PVP_BONUS_LOOT", percent];
		}

		public void SetPosition(Transform parent) {
			Parent.transform.parent = parent.transform;
			Parent.transform.localPosition = Vector3.zero;
		}
		#endregion // Public Methods
	}

	/// <summary> Display Daily Reward Information </summary>
	[System.Serializable]
	private class DailyReward {
        #region Serialized Data
        [SerializeField]
		private GameObject			Parent;

		[SerializeField]
		private UILabel				Count;
        #endregion // Serialized Data

        #region Public Methods
        public void Refresh(uint claimedLoot, uint maxLoot) {
			// Shown only while some daily gems are unclaimed; a cap of 0 keeps it hidden.
			Parent.SetActive((claimedLoot < maxLoot) && (maxLoot != 0));
			Count.text = StringTables.Ui["GENERIC_METER_FORMAT", DkUtil.FormatAmountText(claimedLoot), DkUtil.FormatAmountText(maxLoot)];
		}

		public void SetPosition(Transform parent) {
			Parent.transform.parent = parent.transform;
			Parent.transform.localPosition = Vector3.zero;
		}
        #endregion // Public Methods
    }
	#endregion // SubClasses

	#region Serialized Data
	[SerializeField]
	private GameObject			BonusBackground;

	[SerializeField]
	private GameObject			BonusDivider;

	[SerializeField]
	private WinStreak			WinStreakOverlay;

	[SerializeField]
	private BonusLoot			WinStreakLoot;

	[SerializeField]
	private DailyReward			DailyLoot;

	[SerializeField]
	private Transform			BaseSlotParent;

	[SerializeField]
	private Transform			SecondarySlotParent;
	#endregion // Serialized Data

	#region Private Data
	private ActiveBonusMask		m_activeBonuses;
	#endregion // Private Data

	#region Unity Lifecycle
	/// <summary>
	/// Refresh reads CurrentPlayer's fields, so it is skipped until a player exists.
	/// </summary>
	private void OnEnable() {
        if (GameManager.CurrentPlayer != null) {
		    Refresh();
        }
	}
	#endregion // Unity Lifecycle

	#region Private Methods
	private void Refresh() {
		uint maxLoot = GameManager.CoreData.daily_raid_bonus_gems_per_day;
		// Claimed is the cap minus the remaining gems, for example 5 and 2 give 3. Min keeps the
		// result from going above the cap.
		uint claimedLoot = (uint)Mathf.Min(maxLoot, maxLoot - GameManager.CurrentPlayer.daily_raid_bonus_gems_remaining);
		DailyLoot.Refresh(claimedLoot, maxLoot);

		uint winCount = GameManager.CurrentPlayer.win_streak;
		uint winBonusLoot = DkUtil.GetWinStreakBonus(winCount);
		WinStreakOverlay.Refresh(winCount);
		WinStreakLoot.Refresh(winBonusLoot);

		// With a cap of 0, claimed is also 0, so this bonus is inactive.
		SetActiveBonus(ActiveBonusMask.DailyReward, (claimedLoot < maxLoot));
		SetActiveBonus(ActiveBonusMask.WinStreak, (winBonusLoot != 0));

		uint bonusCount = BonusCount();
		BonusDivider.SetActive(bonusCount > 1);
		BonusBackground.SetActive(bonusCount != 0);
		BonusBackground.transform.localScale = (bonusCount > 1) ? c_DOUBLE_BONUS_BACKGROUND : c_SINGLE_BONUS_BACKGROUND;

		// The daily badge takes the base slot when active, so win streak loot moves to the
		// secondary slot. Otherwise it takes the base slot itself.
		WinStreakLoot.SetPosition(((m_activeBonuses & ActiveBonusMask.DailyReward) == ActiveBonusMask.DailyReward) ? SecondarySlotParent : BaseSlotParent);
	}

	private uint BonusCount() {
		if (m_activeBonuses == ActiveBonusMask.None)
			return 0;
		// A combined mask is passed, so 2 needs both bits set.
		return  (IsBonusActive(ActiveBonusMask.WinStreak | ActiveBonusMask.DailyReward)) ? 2U : 1U;
	}

	private void SetActiveBonus(ActiveBonusMask bonus, bool active) {
		if (active) {
			m_activeBonuses |= bonus;
		} else {
			// Clears only the given bits and leaves the other bonus unchanged.
			m_activeBonuses &= ~bonus;
		}
	}

	private bool IsBonusActive(ActiveBonusMask bonus) {
		// Returns true only when every bit in the argument is set.
		return (bonus == (m_activeBonuses & bonus));
	}
	#endregion // Private Methods
}
