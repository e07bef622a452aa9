/*
 * Fills a campaign raid button. On enable it picks the latest unlocked raid in the first PvE
 * campaign and shows one of two things: that raid's remaining loot with an attack or defense icon,
 * or an overall campaign progress percentage once the final raid is won or no raid exists. Bonuses
 * owns the overlay and switches between its Loot and Completion panels, each setter turning the
 * other panel off. Data comes from GameManager.CoreData and the current player's completed raid
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using dkplayer;

/// <summary> Display a PvE Raid Button </summary>
public class PveRaidButton : RaidSelectButton {
	#region Constants
	private const string c_ICON_COMPLETE		= "icon_raid_single";
	private const string c_ICON_ATTACK			= "icon_raid_single_attack";
	private const string c_ICON_DEFENSE			= "icon_raid_single_defense";
	#endregion // Constants

	#region SubClasses
	/// <summary> Raid Icon </summary>
	private enum IconType {
		COMPLETE,
		ATTACK,
		DEFENSE
	}

	/// <summary> Raid Loot and Progress </summary>
	[System.Serializable]
	private class Bonuses {
		#region Serialized Data
		[SerializeField]
		private UISprite			BonusBackground;

		[SerializeField]
		private UIImage				ImmortalIcon;
		#endregion // Serialized Data

		[SerializeField]
		private Loot				RaidLoot;
		#region Private Data
		[SerializeField]
		private Completion			TotalProgress;
		#endregion // Private Data

		#region Public Methods
		/// <summary>
		/// An empty name hides the icon and leaves its previous image in place.
		/// </summary>
		public void SetImmortal(string immortalName) {
			if (!string.IsNullOrEmpty(immortalName)) {
				ImmortalIcon.ImageName = DkUtil.GetCreatureSpriteName(immortalName, false);
			}
			ImmortalIcon.gameObject.SetActive(!string.IsNullOrEmpty(immortalName));
		}

		/// <summary>
		/// Refresh can switch the progress panel back off, so the background's visibility is read
		/// from it only after Refresh has run.
		/// </summary>
		public void SetCompletion() {
			TotalProgress.Active = true;
			TotalProgress.Refresh();
			RaidLoot.Active = false;
			BonusBackground.transform.localScale = RaidSelectButton.c_SINGLE_BONUS_BACKGROUND;
			BonusBackground.gameObject.SetActive(TotalProgress.Active);
		}

        public void SetLoot(PVEAttackRaidSummary raidSummary, PlayerData.CompletedPVERaidRecord pveRecord) {
            SetLoot(raidSummary.gold_reward, raidSummary.stone_reward, pveRecord);
		}

        public void SetLoot(DefenseRaidSummary raidSummary, PlayerData.CompletedPVERaidRecord pveRecord) {
            SetLoot(raidSummary.total_gold_reward, raidSummary.total_stone_reward, pveRecord);
		}
		#endregion // Public Methods

		#region Private Methods
        /// <summary>
        /// Shows only the loot still left to take: plundered amounts are subtracted through Min so
        /// the result stops at zero. Example: a 500 gold reward with 200 plundered shows 300; with
        /// 700 plundered, Min(700, 500) = 500 is taken and 0 shows. A null record shows the full
        /// reward.
        /// </summary>
        private void SetLoot(uint raidGoldLoot, uint raidStoneLoot, PlayerData.CompletedPVERaidRecord pveRecord) {
            if (pveRecord != null) {
                raidGoldLoot   -= (uint)Mathf.Min(pveRecord.gold_plundered, raidGoldLoot);
                raidStoneLoot  -= (uint)Mathf.Min(pveRecord.stone_plundered, raidStoneLoot);
            }

			RaidLoot.Active = true;
			RaidLoot.Refresh(raidGoldLoot, raidStoneLoot);

			TotalProgress.Active = false;
			// Loot shows two counts, so the background uses the double size, while SetCompletion
			// uses the single size.
			BonusBackground.transform.localScale = RaidSelectButton.c_DOUBLE_BONUS_BACKGROUND;
		}
		#endregion // Private Methods
	}

	/// <summary> Loot Earned from Raid </summary>
	[System.Serializable]
	private class Loot {
		#region Serialized Data
		[SerializeField]
		private GameObject			Parent;

		[SerializeField]
		private UILabel				GoldCount;

		[SerializeField]
		private UILabel				StoneCount;
		#endregion // Serialized Data

		#region Properties
		public bool Active {
			get { return Parent.activeSelf; }
			set { Parent.SetActive(value); }
		}
		#endregion // Properties

		#region Public Methods
		public void Refresh(uint goldCount, uint stoneCount) {
			GoldCount.text = DkUtil.FormatShortAmountText(goldCount, 3);
			StoneCount.text = DkUtil.FormatShortAmountText(stoneCount, 3);
		}
        #endregion // Public Methods
    }

    /// <summary> Over-All Raid Completion </summary>
    [System.Serializable]
    private class Completion {
        #region Serialized Data
        [SerializeField]
        private GameObject Parent;

        [SerializeField]
        private UILabel Progress;
        #endregion // Serialized Data

        #region Properties
        public bool Active {
            get { return Parent.activeSelf; }
            set { Parent.SetActive(value); }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// The panel is hidden only when the percentage is 0. PercentComplete returns 0 only when
        /// the campaign list or its first campaign is missing, because any computed value is
        /// clamped to at least 1.
        /// </summary>
        public void Refresh() {
            uint percent = PercentComplete();
            if (percent > 0) {
                Progress.text = StringTables.Ui["RAID_PVE_TOTAL_PROGRESS", percent];
                Active = true;
            }
            else {
                Active = false;
            }
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Compares loot taken with loot offered across the first campaign. An immortal's capture
        /// cost is added to the goal for attack raids that have one, and to the taken side when it
        /// was captured. Example: one attack raid rewarding 600 gold and 400 stone with an
        /// immortal, at a capture cost of 500, gives a goal of 1500. A record with 200 gold and 100
        /// stone plundered and no capture gives 300, so 20 is returned.
        /// </summary>
        private uint PercentComplete() {
            ulong totalLootGoal = 0;
            ulong completedLootGoal = 0;
            uint immortalCaptureCost = GameManager.CoreData.capture_immortal_gold_cost;

            List<List<PVERaid>> raidProgression = GameManager.CoreData.pve_campaigns;
            if (raidProgression == null || raidProgression[0] == null)
                return 0;

            foreach (PVERaid raid in raidProgression[0]) {

                if (raid.type == RaidType.RAID_ATTACK) {
                    PVEAttackRaidSummary trueSummary = GameManager.CoreData.GetAttackRaidSummary(raid.raid_name);
                    totalLootGoal += trueSummary.gold_reward + trueSummary.stone_reward;
                    if (!string.IsNullOrEmpty(trueSummary.immortal_type)) {
                        totalLootGoal += immortalCaptureCost;
                    }
                }
                else {
                    DefenseRaidSummary defenseSummary = GameManager.CoreData.GetDefenseRaidSummary(raid.raid_name);
                    totalLootGoal += defenseSummary.total_gold_reward + defenseSummary.total_stone_reward;
                }

                PlayerData.CompletedPVERaidRecord record = GameManager.CurrentPlayer.GetCompletedPveRecord(raid.type, raid.raid_name);
                // Raids the player has no record for still add to the goal but contribute nothing
                // taken.
                if (record == null)
                    continue;

                completedLootGoal += record.gold_plundered + record.stone_plundered;
                if (record.immortal_captured) {
                    completedLootGoal += immortalCaptureCost;
                }
            }

            double result = (double)completedLootGoal / totalLootGoal * 100.0;
            // Example: 1 taken of 300 is 0.33 percent, which floors to 0 and is clamped up to 1;
            // ratios above 100 are clamped down to 100.
            return (uint)Mathf.Clamp(Mathf.FloorToInt((float)result), 1, 100); // Nothing rounds to zero, nothing is greater than 100. 
        }
        #endregion // Private Methods
    }
	#endregion // SubClasses

	#region Serialized Data
	[SerializeField] 
	private UIImage				RaidIcon;

	[SerializeField]
	private Bonuses				BonusOverlay;
	#endregion // Serialized Data

	#region Unity Lifecycle
	private void OnEnable() {
        // Clears any immortal icon from a previous showing before the new raid is chosen.
        BonusOverlay.SetImmortal(string.Empty);

        // Check for the latest raid the player has unlocked
        List<List<PVERaid>> raidProgression = GameManager.CoreData.pve_campaigns;
        if (raidProgression != null && raidProgression[0] != null) {
            // FindLast yields the last raid in campaign order that passes HasUnlockedRaid; when
            // none passes, the campaign's first raid is shown instead.
            PVERaid processRaid = raidProgression[0].FindLast(HasUnlockedRaid);
            SetRaid((processRaid == null) ? raidProgression[0][0] : processRaid);
        }
        else {
            SetRaid(null);
        }
    }
	#endregion // Unity Lifecycle

	#region Private Methods
    // A Raid is locked for a player if they completed the preceding raids, but not the selected raid
    private static bool HasUnlockedRaid(PVERaid raid) {
        // raidIndex is the raid's position in the tutorial raid progression, or -1 when the raid
        // is not part of it.
        int raidIndex = TutorialController.GetTutorialRaidProgression().raid_progression.IndexOf(raid);

        // If CurrentPlayer is null then we are in aspen mode
        if (GameManager.CurrentPlayer == null) {
            // Without a current player, only the raid at tutorial position 0 passes.
            return (raidIndex == 0);
        }

        // New players only have access to the the first raid of the progression and the mini-tutorial raids
        if (raidIndex > 0) {
            // CHECK FOR MINI-TUTORIAL COMPLETE
            if (raid.type == RaidType.RAID_ATTACK) {
                return GameManager.CurrentPlayer.completed_tutorial_attack_raid;
            }
            else if (raid.type == RaidType.RAID_DEFEND) {
                return GameManager.CurrentPlayer.completed_tutorial_defense_raid;
            }
            // Raids past position 0 that are neither attack nor defend never pass. Reaching the
            // code after this block means an index of 0 or -1, which passes only if the player has
            // completed that raid.
            return false;
        }

        // Delegate out the pve completion check to the manager - we're doing a lot of checking here
        return GameManager.CurrentPlayer.HasCompletedPVERaid(raid.type, raid.raid_name);
    }

    // Sets up the player's progress for the raid
    private void SetRaid(PVERaid raid) {

        IconType iconType = IconType.COMPLETE;
        string immortalName = string.Empty;

        // If there is no raid for the player to complete, show the completion info. Otherwise they should have something to attack for
        if (raid == null) {
            SetIcon(iconType);
            BonusOverlay.SetImmortal(immortalName);
            BonusOverlay.SetCompletion();
            return;
        }
        
        // A raid counts as complete only when it is the campaign's final raid and its record is a
        // victory; earlier won raids still show their remaining loot.
        bool isLastRaid = GameManager.CoreData.pve_campaigns[0].IndexOf(raid) == GameManager.CoreData.pve_campaigns[0].Count - 1;

        // Without a current player there is no record, so the full loot is shown and no immortal.
        PlayerData.CompletedPVERaidRecord progressRecord = (GameManager.CurrentPlayer == null) ? null : GameManager.CurrentPlayer.GetCompletedPveRecord(raid.type, raid.raid_name);
        bool raidComplete = progressRecord != null && progressRecord.victory && isLastRaid;
        if (raid.type == RaidType.RAID_ATTACK) {
            PVEAttackRaidSummary summary = GameManager.CoreData.GetAttackRaidSummary(raid.raid_name);

            if (!raidComplete) {
                BonusOverlay.SetLoot(summary, progressRecord);
                iconType = IconType.ATTACK;
            }

            // If there is a immortal and we haven't captured it, show it's type
            if (progressRecord != null && !progressRecord.immortal_captured) {
                // The immortal shows only for an attack raid the player already has a record for
                // and has not captured. With no record it stays hidden, and an empty immortal_type
                // also hides it through SetImmortal.
                immortalName = summary.immortal_type;
            }
        }
        else if (!raidComplete) {
            DefenseRaidSummary summary = GameManager.CoreData.GetDefenseRaidSummary(raid.raid_name);
            BonusOverlay.SetLoot(summary, progressRecord);
            iconType = IconType.DEFENSE;
        }

        // If the last raid has been completed, show overall progress information
        if (raidComplete) {
            // Completion replaces the loot panel and is set after the type branches, so a
            // completed final raid of either type keeps the COMPLETE icon.
            BonusOverlay.SetCompletion();
        }

        BonusOverlay.SetImmortal(immortalName);

        SetIcon(iconType);
    }

    // Delegate setting the icon for the raid button. We can refactor if we get more icons
    private void SetIcon(IconType type) {
        string iconName = string.Empty;
        switch (type) {
            case IconType.COMPLETE: { iconName = c_ICON_COMPLETE; break; }
            case IconType.ATTACK:   { iconName = c_ICON_ATTACK;   break; }
            case IconType.DEFENSE:  { iconName = c_ICON_DEFENSE;  break; }
            // Don't show anything
            default:                { iconName = c_ICON_COMPLETE; break; }
        }

        // The icon name is appended to the path prefix inherited from RaidSelectButton.
        RaidIcon.ImageName = c_RAID_ICON_PATH + iconName;
    }
    #endregion // Private Methods
}
