/*
 * Drives the daily scheduled-raid button: it shows the raid's icon, loot and caption, counts down
 * its remaining time and raises Expire when the raid is unavailable or the countdown runs out.
 * Awake links the Timer's Expire to the button's own Expire, OnEnable refreshes the Timer, icon,
 * Bonuses and caption (or expires at once), and Update advances the Timer each frame. During the
 * main tutorial, before the tutorial defense raid is completed, the countdown is hidden and the
 * loot and caption come from the tutorial defend raid instead.
 */
using System;
using UI;
using UnityEngine;

public class DailyRaidButton : RaidSelectButton
{
	const string c_DEFAULT_ICON = "icon_raid_daily";

	[SerializeField]
	UIImage RaidIcon;
	[SerializeField]
	Bonuses BonusOverlay;
	[SerializeField]
	Timer TimeRemaining;
	[SerializeField]
	UILabel Caption;

	[SerializeField]
	public event System.Action Expire;

	[Serializable]
	class Timer
	{
		[SerializeField]
		UILabel Countdown;
		[SerializeField]
		GameObject Background;

		bool m_eventFired;
		long m_timeLeftMS;

		public event System.Action Expire;

		public void Refresh()
		{
			if(DkUtil.InMainTutorial && !GameManager.CurrentPlayer.completed_tutorial_defense_raid)
			{
				Countdown.enabled = false;
				Background.SetActive(false);
				// Tutorial case: one day in milliseconds (86,400,000) gives Update a positive time
				// to count down instead of expiring at once.
				m_timeLeftMS = 1000L * 60L * 60L * 24L;
			}
            else
            {
				// Clearing the flag lets Expire fire once more after each refresh.
				m_eventFired = false;
				m_timeLeftMS = RaidSelectUtils.GetScheduledRaid().TimeRemainingMS;
				Countdown.enabled = true;
				Background.SetActive(true);
			}
		}

		public void Update(float deltaS)
		{
			if(m_timeLeftMS > 0)
			{
				// Converts seconds to milliseconds with at least 1 ms per frame, truncated by the
				// cast: deltaS 0.0167 gives 16 ms, and deltaS 0 still gives 1 ms.
				m_timeLeftMS -= (long)Mathf.Max(deltaS * (float)1e3, 1f);
				Countdown.text = StringTables.Ui["RAID_SCHEDULED_RAID_TIME_LEFT", DkUtil.FormatShortTimerTextMS(m_timeLeftMS)];
			}
			else if(!m_eventFired)
			{
				if(Expire != null)
				{
					Expire();
				}
				m_eventFired = true;
			}
		}
	}

	[Serializable]
	class Bonuses
	{
		[SerializeField]
		Loot LootCount;

		public void Refresh(string dailyRaidName)
		{
			DefenseRaidSummary dailyRaid;
			if(DkUtil.InMainTutorial && !GameManager.CurrentPlayer.completed_tutorial_defense_raid)
			{
				// If no tutorial defend raid is found, this falls through to the scheduled raid's
				// summary.
				PVERaid raid = TutorialController.GetTutorialRaidProgression().raid_progression.Find(p => p.type == RaidType.RAID_DEFEND);
				if(raid != null)
				{
					dailyRaid = TutorialController.GetTutorialDefenseRaidSummary(raid.raid_name);
					// The grind figure is the larger of gold and stone: gold 500 and stone 300
					// show 500.
					LootCount.Refresh(dailyRaid.total_dreadstone_reward, dailyRaid.total_gem_reward, (uint)Mathf.Max(dailyRaid.total_gold_reward, dailyRaid.total_stone_reward));
					return;
				}
			}
			dailyRaid = GameManager.CoreData.GetDefenseRaidSummary(dailyRaidName);
			LootCount.Refresh(dailyRaid.total_dreadstone_reward, dailyRaid.total_gem_reward, (uint)Mathf.Max(dailyRaid.total_gold_reward, dailyRaid.total_stone_reward));
		}
	}

	[Serializable]
	class Loot
	{
		[SerializeField]
		UILabel GemCount;
		[SerializeField]
		UILabel GrindCount;
		[SerializeField]
		UISprite DreadStoneIcon;

		public void Refresh(uint dreadStoneLoot, uint gemLoot, uint grindLoot)
		{
			// Dreadstone has no count; its icon shows only when the reward is nonzero.
			DreadStoneIcon.enabled = (dreadStoneLoot != 0);
			GemCount.text = DkUtil.FormatAmountText(gemLoot);
			GrindCount.text = DkUtil.FormatShortAmountText(grindLoot);
		}
	}

	private void Awake()
	{
		TimeRemaining.Expire += OnExpire;
	}

	private void OnDestroy()
	{
		TimeRemaining.Expire -= OnExpire;
	}

	private void OnEnable()
	{
		// With no raid available, Expire is raised straight away and nothing else is refreshed.
		if(!RaidSelectUtils.IsRaidAvailable())
		{
			OnExpire();
		}
		else
		{
			TimeRemaining.Refresh();
			ScheduledRaidData.ScheduledRaid scheduledRaid = RaidSelectUtils.GetScheduledRaid();
			SetIcon(scheduledRaid.icon);
			BonusOverlay.Refresh(scheduledRaid.raid_name);
			if(DkUtil.InMainTutorial && !GameManager.CurrentPlayer.completed_tutorial_defense_raid)
			{
				Caption.text = StringTables.Ui["CAMPAIGN_DEFEND"];
			}
			else
			{
				Caption.text = StringTables.Ui["RAID_SCHEDULED_RAID_BUTTON"];
			}
		}
	}

	private void Update()
	{
		TimeRemaining.Update(Time.deltaTime);
	}

	void OnExpire()
	{
		if(Expire != null)
		{
			Expire();
		}
	}

	void SetIcon(string iconName)
	{
		// A null or empty icon name falls back to "UI/raid/icon_raid_daily".
		RaidIcon.ImageName = c_RAID_ICON_PATH + (string.IsNullOrEmpty(iconName) ? c_DEFAULT_ICON : iconName);
	}
}
