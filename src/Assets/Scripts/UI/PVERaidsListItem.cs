/*
 * Fills one campaign list entry for an attack or defend raid and starts it when clicked.
 * SetRaidData stores the raid, picks the matching panel and loads its summary, from
 * TutorialController for names containing "ftue_" and from GameManager.CoreData otherwise.
 * SetRaidInfoData then subtracts what the player has already plundered, marks the entry complete
 * or locked and shows any immortal reward. SetRaidData must run before OnStartRaidClicked or
 * ToString, since both read the stored raid.
 */
using UnityEngine;

/// <summary>
/// A raid's name and type; a name containing "ftue_" marks a tutorial raid.
/// </summary>
public class PVERaid
{
	public string raid_name;
	public RaidType type;
}

public class PVERaidsListItem : GenericCaveListItem
{
	/// <summary>
	/// Info background tint, chosen by raid type in SetRaidData.
	/// </summary>
	static readonly Color s_attackBGColor = new Color(72f / 255f, 99f / 255f, 120f / 255f);
	static readonly Color s_defendBGColor = new Color(53f / 255f, 75f / 255f, 89f / 255f);


	static readonly string s_completeIconSpriteName = "icon_raid_complete";

	public RaidInfoPanelObjects DefenseRaidInfo;
	public RaidInfoPanelObjects AttackRaidInfo;

	public GameObject AttackRaidRoot;
	public GameObject DefenseRaidRoot;

	public GameObject InfoBackgroundRoot;
	public UISprite InfoBackground;

	public UILabel CompleteLabel;

	PVERaid m_data;

	public event RaidSelectEvents.OnRaidSelectedEventHandler OnRaidSelected;
	/// <summary>
	/// Fills only the fixed labels; per-raid text comes from SetRaidData.
	/// </summary>
	void Start()
	{
		DefenseRaidInfo.AvailablePlunderLabel.text = StringTables.Ui["CAMPAIGN_AVAILABLE_PLUNDER"];
		AttackRaidInfo.AvailablePlunderLabel.text = StringTables.Ui["CAMPAIGN_AVAILABLE_PLUNDER"];

		DefenseRaidInfo.StartRaidButtonLabel.text = StringTables.Ui["CAMPAIGN_DEFEND"];
		AttackRaidInfo.StartRaidButtonLabel.text = StringTables.Ui["CAMPAIGN_ATTACK"];

		CompleteLabel.text = StringTables.Ui["CAMPAIGN_COMPLETE"];
	}

	public void SetRaidData(PVERaid data, bool isUnlocked, int orderValue, float luminance)
	{
		m_data = data;
		// The order value decides the item's sort position in the grid.
		m_orderValue = orderValue;

		bool isTutorialRaid = m_data.raid_name.Contains("ftue_");
		
		switch(m_data.type)
		{
			case RaidType.RAID_ATTACK:
				PVEAttackRaidSummary attackRaidSummary = isTutorialRaid ? TutorialController.GetTutorialAttackRaidSummary(m_data.raid_name) : GameManager.CoreData.GetAttackRaidSummary(m_data.raid_name);
				// The attack name key is the upper-cased dungeon name; the immortal type is passed
				// on so its icon can show.
				SetRaidInfoData(AttackRaidInfo, StringTables.Player[attackRaidSummary.dungeon_name.ToUpper()], attackRaidSummary.gold_reward, attackRaidSummary.stone_reward, attackRaidSummary.immortal_type, isUnlocked);
				InfoBackground.color = s_attackBGColor;
				AttackRaidRoot.SetActive(true);
				DefenseRaidRoot.SetActive(false);

				// A completed tutorial attack raid is shown as complete even if SetRaidInfoData
				// showed resources left.
				if(isTutorialRaid && GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.completed_tutorial_attack_raid)
				{
					AttackRaidInfo.Icon.spriteName = s_completeIconSpriteName;
					AttackRaidInfo.ResourcesRoot.SetActive(false);
					CompleteLabel.gameObject.SetActive(true);
				}
				break;
			case RaidType.RAID_DEFEND:
				DefenseRaidSummary defenseRaidSummary = isTutorialRaid ? TutorialController.GetTutorialDefenseRaidSummary(m_data.raid_name) : GameManager.CoreData.GetDefenseRaidSummary(m_data.raid_name);
				// The defense name key is "DEFENSE_" plus the upper-cased raid name; defense raids
				// pass no immortal.
				SetRaidInfoData(DefenseRaidInfo, StringTables.Raids["DEFENSE_"+defenseRaidSummary.raid_name.ToUpper()], defenseRaidSummary.total_gold_reward, defenseRaidSummary.total_stone_reward, null, isUnlocked);
				InfoBackground.color = s_defendBGColor;
				DefenseRaidRoot.SetActive(true);
				AttackRaidRoot.SetActive(false);

				if(isTutorialRaid && GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.completed_tutorial_defense_raid)
				{
					DefenseRaidInfo.Icon.spriteName = s_completeIconSpriteName;
					DefenseRaidInfo.ResourcesRoot.SetActive(false);
					CompleteLabel.gameObject.SetActive(true);
				}
				break;
		}
        
		// Runs after the panel is set, for both raid types.
		InitBackground(luminance);
	}

	public override string ToString()
	{
		return string.Format("[{0}],[{1}]",m_data.type.ToString(),m_data.raid_name);
	}

	/// <summary>
	/// Placeholder entry: full luminance and every info root hidden.
	/// </summary>
	public void SetEmptyItemData(int orderValue)
	{
		m_orderValue = orderValue;
		InitBackground(1f);
		AttackRaidRoot.SetActive(false);
		DefenseRaidRoot.SetActive(false);
		InfoBackgroundRoot.SetActive(false);
	}

	void SetRaidInfoData(RaidInfoPanelObjects raidInfoObjects, string raidName, uint goldReward, uint stoneReward, string immortalType, bool isUnlocked)
	{
		raidInfoObjects.RaidNameLabel.text = raidName;

		uint goldPlundered = 0;
		uint stonePlundered = 0;

		// Null when the raid was never completed, so nothing is subtracted.
		PlayerData.CompletedPVERaidRecord raidRecord = GameManager.CurrentPlayer.GetCompletedPveRecord(m_data.type, m_data.raid_name);
		if(raidRecord != null)
		{
			goldPlundered = raidRecord.gold_plundered;
			stonePlundered = raidRecord.stone_plundered;

			// If the raid has been completed once the player gets the immortal and the total gold plundered aren't that important. 
			if(raidRecord.immortal_captured)
			{
				// A captured immortal no longer counts as reward, so its icon hides and the raid
				// can count as complete.
				immortalType = null;
			}
		}

		// Remaining reward is clamped at zero so the unsigned subtraction cannot wrap: reward 1000
		// with 400 plundered leaves 600, with 1200 plundered leaves 0.
		goldReward = goldPlundered < goldReward ? goldReward - goldPlundered : 0;
		stoneReward = stonePlundered < stoneReward ? stoneReward - stonePlundered : 0;

		// Nothing left to gain: the complete icon and CompleteLabel replace the resource display.
		if(goldReward == 0 && stoneReward == 0 && string.IsNullOrEmpty(immortalType))
		{
			raidInfoObjects.Icon.spriteName = s_completeIconSpriteName;
			raidInfoObjects.ResourcesRoot.SetActive(false);
			CompleteLabel.gameObject.SetActive(true);
		}
		else
		{
			raidInfoObjects.AvailablePlunder.SetResource(ResourceMeter.Resource.Gold, (int)goldReward);
			raidInfoObjects.AvailablePlunder.SetResource(ResourceMeter.Resource.Stone, (int)stoneReward);
		}
		// A disabled collider makes the button unclickable, and the block below swaps in the
		// locked look.
		raidInfoObjects.StartRaidButtonCollider.enabled = isUnlocked;

		if(!raidInfoObjects.StartRaidButtonCollider.enabled)
		{
			raidInfoObjects.Icon.grayscale = true;
			raidInfoObjects.StartRaidButton.SetActive(false);
			raidInfoObjects.StartRaidLockedIcon.SetActive(true);
		}

		raidInfoObjects.ImmortalIcon.enabled = !string.IsNullOrEmpty(immortalType);
		if(raidInfoObjects.ImmortalIcon.enabled)
		{
			// The immortal icon turns grey when locked and is fitted into 100 by 100 keeping its
			// aspect ratio.
			raidInfoObjects.ImmortalIcon.grayscale = !raidInfoObjects.StartRaidButtonCollider.enabled;
			raidInfoObjects.ImmortalIcon.spriteName = DkUtil.GetCreatureSpriteName(immortalType);
			raidInfoObjects.ImmortalIcon.MakePixelPerfect();
			DkUtil.FitKeepingRatio(raidInfoObjects.ImmortalIcon.transform, new Vector2(100f, 100f));
		}
	}

	void OnStartRaidClicked()
	{
		// Tutorial raids skip the PVE_COMBAT switch check and the completed-raid hint.
		if(m_data.raid_name.Contains("ftue_"))
		{
			TutorialController.StartTutorialRaid(m_data.raid_name, m_data.type);
		}
		else
		{
			if(!DkUtil.IsSystemEnabled(ManifestData.SystemSwitchType.PVE_COMBAT))
			{
				CenterScreenMessage.QueueCenterMessage(StringTables.CenterScreenMessage["PVE_RAIDS_UNAVAILABLE"]);
				return;
			}

			// On a completed raid the tutorial hint sequence may take the click; if it starts, no
			// selection is raised.
			if(CompleteLabel.gameObject.activeInHierarchy && MonoSingleton<TutorialController>.Instance != null && MonoSingleton<TutorialController>.Instance.StartAlreadyCompletedRaidHintSequence())
				return;

			if(OnRaidSelected != null)
			{
				OnRaidSelected(new SelectedRaid(m_data.raid_name, m_data.type, SelectedRaid.RaidMode.PVE_RAID, 0));
			}
		}
	}
}
