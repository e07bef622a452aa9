/*
 * Handles withdrawing creatures from guild storage back into the local dungeon, supplying the
 * withdrawal-specific hooks of GuildWindowManageTroopsDialog. The player queues creatures, whose
 * pop cost is summed in m_numQueued and checked against the guild pop cap in RefreshButtons.
 * SendArmyTransaction sends the queue and starts a placeholder cooldown, and
 * OnCreatureTransactionReceived applies the result to m_army, the local army and spawned
 * defenders. A separate gem-paid rush clears the withdrawal cooldown, optionally after a
 * confirmation countdown that OnUpdated runs through m_rushTime.
 */
using System.Collections.Generic;

public class GuildWindowWithdrawTroopsDialog : GuildWindowManageTroopsDialog
{
	public UnityEngine.GameObject CoolDownParent;
	public UnityEngine.GameObject RushTimeParent;

	public UISlider RushTimeSlider;
	public UIResourceDisplay ResourceDisplay;

	/// <summary>
	/// Seconds left in the rush confirmation countdown. Above zero means the countdown is running,
	/// and reaching zero sends the reset request without further input.
	/// </summary>
	private float m_rushTime;

	protected override void OnStarted()
	{
		ResourceDisplay.SetResource(ResourceMeter.Resource.Gems, (int)GameManager.CoreData.guild_variables.withdrawal_accelerate_cost, 0);

		// Unsubscribed in OnDestroyed; the two must stay paired so a destroyed dialog is not
		// called back.
		GuildController.ResetArmyWithdrawalCooldownResponseReceived += GuildController_OnResetArmyWithdrawalCooldownResponse;
	}

	protected override void OnDestroyed()
	{
		GuildController.ResetArmyWithdrawalCooldownResponseReceived -= GuildController_OnResetArmyWithdrawalCooldownResponse;
	}

	protected override void OnEnabled()
	{
        if (TutorialController.Instance != null)
        {
	        TutorialController.Instance.StartGuildWindowHintSequence(TutorialController.GuildWindowHintType.TROOP_WITHDRAWAL);
        }
	}

	protected override void OnUpdated()
	{
		if (m_rushTime > 0f)
		{
			m_rushTime -= UnityEngine.Time.deltaTime;
	
			if (m_rushTime <= 0f)
			{
				RushCoolDown();
			}
			else
			{
				// The slider shows the fraction left, e.g. 1.5 s remaining of a 3 s timer gives
				// 0.5.
				RushTimeSlider.sliderValue = m_rushTime / GameManager.CoreData.rush_timer_s;
			}
		}
	}

	protected override void OnDisabled()
	{
		ClearQueueLabels();
		// Cancelling here means that closing the dialog mid-countdown never sends the reset
		// request.
		CancelRushClicked();
	}

	private void ClearQueueLabels()
	{
		List<CreatureGridButton> buttons = CreatureGrid.Buttons;

		for (int b = 0; b < buttons.Count; b++)
		{
			// The cast assumes every grid button is a GuildCreatureGridButton; any other type
			// throws InvalidCastException.
			GuildCreatureGridButton gcgb = (GuildCreatureGridButton)buttons[b];
			gcgb.SetCreatureCountInQueue(0);
		}
	}

	private void OnCloseButtonClicked()
	{
		BackKeyController.GoBack();
	}

	public void ShowDialog()
	{
		GuildController.SendGuildArmyTotalRequest();

		// m_army is seeded from GameManager.GuildArmy only while it is empty, so later openings
		// keep its locally adjusted counts.
		if (m_army.Creatures.Count == 0)
		{
			m_army.Set(GameManager.GuildArmy);
		}

		gameObject.SetActive(true);
	}

	public void HideDialog()
	{
		gameObject.SetActive(false);
	}

	protected override void RefreshButtons()
	{
		uint guildPopCap = GameManager.DungeonData.GuildPopCap;
		// Queued pop counts toward the cap, e.g. cap 20 with 12 spawned and 6 queued gives 18.
		uint currentPop = GameManager.CreatureManager.GetTotalGuildSpawnedPopulation() + m_numQueued;

		bool totalAtCap = currentPop == guildPopCap;

		bool cooldown = !GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.HasElapsed;

		List<CreatureGridButton> buttons = CreatureGrid.Buttons;
		for (int b = 0; b < buttons.Count; b++)
		{
			//Disable this creature if we are at pop cap, or if we are in cooldown, or if we have none deposited, or if we have no more local pop
			bool disableMe = totalAtCap || cooldown || m_countdown > 0f;
			GuildCreatureGridButton gcgb = (GuildCreatureGridButton)buttons[b];
			uint thisCreatureCount = m_army.GetCreatureDepositedCount(gcgb.Creature);
			if (!disableMe)
			{
				uint thisCreaturePop = GameManager.CoreData.GetTieredCreatureData(gcgb.Creature).pop_cost;

				// Continuing the example, a creature with pop cost 3 would reach 21 and is
				// disabled, while a creature with cost 2 fits exactly.
				disableMe = thisCreatureCount == 0 || thisCreaturePop + currentPop > guildPopCap;
				if (!disableMe)
				{
					//Do we have any deposited to even withdrawal, after we accounted for what is already in the queue?
					for (int q = 0; q < m_creatureQueue.Count; q++)
					{
						if (m_creatureQueue[q].creature_type == gcgb.Creature)
						{
							// With 4 deposited and 4 already queued, nothing is left to add, so
							// the button is disabled.
							uint thisCreatureCountAfterQueue = thisCreatureCount - m_creatureQueue[q].creature_count;
						
							if (thisCreatureCountAfterQueue == 0)
							{
								disableMe = true;
							}
							break;
						}
					}
				}
			}

			gcgb.SetEnabled(!disableMe);
			gcgb.SetGrayscale(disableMe);
			gcgb.SetTier(GameManager.CurrentPlayer.GetCreatureTier(gcgb.Creature));
			gcgb.SetCreatureCountBottomLabel(thisCreatureCount);

			for (int q = 0; q < m_creatureQueue.Count; q++)
			{
				if (m_creatureQueue[q].creature_type == gcgb.Creature)
				{
					gcgb.SetCreatureCountInQueue(m_creatureQueue[q].creature_count);
					
					// The bottom label shows what would remain in storage after the queued
					// withdrawal.
					uint newAmount = thisCreatureCount - m_creatureQueue[q].creature_count;
					gcgb.SetCreatureCountBottomLabel(newAmount);
					gcgb.CancelButton.SetActive(true);
					break;
				}
			}
		}

		// The action button works only while something is queued.
		SetActionButtonEnabled(m_creatureQueue.Count > 0);
	}

	protected override void SendArmyTransaction()
	{
		GuildController.SendCreatureWithdrawal(m_creatureQueue);
		m_sentMessage = true;

		//We will always get a cooldown start response, even on error, so set a fake one for now to prevent spam clicking and multiple withdrawals
		//this will be replaced/set back to 0 upon receiving the response. 
		GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.Start(GameManager.CoreData.guild_variables.withdrawl_cooldown_time_secs * 1000, GameManager.CurrentPlayer.CalcTimerSpeed(AdjustableTimer.TimerType.GuildDonations));
	}

	protected override void RefreshPrompt()
	{
		CapacityPrompt.text = StringTables.Guild["TROOP_WITHDRAW_PROMPT", (int) GameManager.CreatureManager.GetTotalGuildSpawnedPopulation() + m_numQueued, (int) GameManager.DungeonData.GuildPopCap];
	}

	protected override void RefreshActionButtonText()
	{
		ActionButtonLabel.text = StringTables.Guild["TROOP_WITHDRAW_BUTTON"];
	}

	protected override float GetCurrentCoolDown()
	{
		//convert back to seconds
		return GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.TimeRemainingMS / 1000f;
	}

	protected override float GetCooldownPercent()
	{
		return GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.PercentComplete;
	}

	protected override void DeQueue(string creature)
	{
		m_numQueued -= GameManager.CoreData.GetTieredCreatureData(creature).pop_cost;
	}

	protected override void Queue(string creature)
	{
		// m_numQueued tracks pop cost, not creature count: queuing two creatures of cost 3 adds 6.
		m_numQueued += GameManager.CoreData.GetTieredCreatureData(creature).pop_cost;
	}

	protected override uint GetMaxQueue()
	{
		uint maxDep = GameManager.DungeonData.GuildPopCap;
		uint currGuild = GameManager.CreatureManager.GetTotalGuildSpawnedPopulation();
		// This is the room left under the guild cap, e.g. 20 minus 12 spawned gives 8. Queued pop
		// is not subtracted here.
		return maxDep - currGuild;
	}

	protected override void OnCreatureTransactionReceived(dkprotocol.GuildArmyTransactionResponse msg)
	{
		if (msg.status == dkprotocol.GuildArmyTransactionResponse.ResponseStatus.OK)
		{
			TelemetryManager.LogGuildCreatureWithdrawals(m_creatureQueue);

			AudioController.PostEvent(AudioController.UiPanels.GuildWithdraw);
			AudioController.PostEvent(AudioController.Voice.GuildTake);

			for (int c = 0; c < m_creatureQueue.Count; c++)
			{
				dkprotocol.GuildCreatureCount thisCreature = m_creatureQueue[c];

				//Remove from guild held
				for (int m = 0; m < m_army.Creatures.Count; m++)
				{
					if (m_army.Creatures[m].Type == thisCreature.creature_type)
					{
						// Only the first army entry of a matching type is reduced.
						m_army.Creatures[m].Deposited -= thisCreature.creature_count;
						break;
					}
				}

				//Add to local army
				GameManager.CurrentPlayer.army.Add(thisCreature.creature_type, thisCreature.creature_count, ArmyType.ARMY_GUILD);

				for (int spawn = 0; spawn < thisCreature.creature_count; spawn++)
				{
					// One defender is spawned for each withdrawn creature, all at the guild_lair
					// spawn point.
					GameManager.CreatureManager.SpawnCreature(thisCreature.creature_type , SpawnType.ST_GUILD_DEFENDER, "guild_lair", Creature.TeamType.Defensive);
				}
			}

			//set cd (should be set to 0 if no more minions are to be withdrawn
			if (msg.cooldown_start_time_msSpecified)
			{
				// The server values replace the placeholder cooldown started in
				// SendArmyTransaction.
				GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.start_time_ms = msg.cooldown_start_time_ms;
				GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.duration_ms = msg.cooldown_duration_ms;
				GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.acceleration_ms = msg.cooldown_acceleration_ms;
				GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.speed_percent = (int)msg.cooldown_speed_percent;
				GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.speed_change_time_ms = msg.cooldown_speed_change_timestamp_ms;		
			}
		}
		else
		{
			if (msg.status == dkprotocol.GuildArmyTransactionResponse.ResponseStatus.UNABLE_TO_TRANSACT)
			{
				if (msg.cooldown_start_time_msSpecified)
				{
					GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.start_time_ms = msg.cooldown_start_time_ms;
					GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.duration_ms = msg.cooldown_duration_ms;
					GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.acceleration_ms = msg.cooldown_acceleration_ms;
					GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.speed_percent = (int)msg.cooldown_speed_percent;
					GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.speed_change_time_ms = msg.cooldown_speed_change_timestamp_ms;
				}
			}
			else
			{
				// Any other failure status clears the timer, dropping the placeholder started in
				// SendArmyTransaction.
				GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.Clear();
			}

			// Every failure status re-requests the guild army totals.
			GuildController.SendGuildArmyTotalRequest();
		}
	}

	private void RushCoolDownClicked()
	{
		if (GetCurrentCoolDown() <= 0f)
		{
			return;
		}

		uint resetCost = GameManager.CoreData.guild_variables.withdrawal_accelerate_cost;

		// When this returns true, nothing else happens and no request is sent.
		if (DkUtil.NotifyPurchaseMoreGems(resetCost))
		{
			return;
		}

		// The confirmation countdown runs only when the cost reaches rush_timer_min_gems and gem
		// notifications are on. Otherwise the reset is requested at once.
		if ((resetCost >= GameManager.CoreData.rush_timer_min_gems) && GameSettingsWindow.GemNotifications)
		{
			CoolDownParent.SetActive(false);
			RushTimeParent.SetActive(true);
			m_rushTime = GameManager.CoreData.rush_timer_s;
		}
		else
		{
			RushCoolDown();
		}
	}

	/// <summary>
	/// Performs the same panel reset as RushCoolDown, but without sending the request.
	/// </summary>
	private void CancelRushClicked()
	{
		CoolDownParent.SetActive(true);
		RushTimeParent.SetActive(false);
		m_rushTime = 0f;
	}

	private void RushCoolDown()
	{
		CoolDownParent.SetActive(true);
		RushTimeParent.SetActive(false);
		m_rushTime = 0f;
		GuildController.SendResetArmyWithdrawalCooldownRequest();
	}

	public void GuildController_OnResetArmyWithdrawalCooldownResponse(dkprotocol.ResetArmyWithdrawalCooldownResponse msg)
	{
		if (msg.status == dkprotocol.ResetArmyWithdrawalCooldownResponse.ResponseStatus.OK
			|| msg.status == dkprotocol.ResetArmyWithdrawalCooldownResponse.ResponseStatus.DISABLED_WITHDRAWAL_FEATURE)
		{
			GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.Clear();
			// OK and the disabled-feature status both leave no cooldown, so the timer and the
			// overlay are cleared.
			HideCoolDownOverlay();
		}

		RefreshQueue();
		// Labels are cleared before RefreshButtons so that only entries still queued get their
		// counts set again.
		ClearQueueLabels();
		RefreshButtons();
	}
}
