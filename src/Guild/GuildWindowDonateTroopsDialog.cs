/*
 * Works on a copy of the guild's army held in m_army, taken when the dialog is shown, while a
 * fresh army total is requested from the server. Each creature button shows how many of that
 * creature remain in the home army after what is already queued, and is disabled once a donation
 * is sent, a countdown runs, none remain or the queue reaches the deposit limit. A successful
 * donation response removes the queued creatures from the home army and adds them to the copy; a
 * failed one only asks the server for the totals again.
 */
using System.Collections.Generic;
using dkprotocol;

// Donates creatures of the player's home army to the guild, up to the guild's deposit limit per donation.
public class GuildWindowDonateTroopsDialog : GuildWindowManageTroopsDialog
{
    public void ShowDialog()
    {
        GuildController.SendGuildArmyTotalRequest();
        m_army.Set(GameManager.GuildArmy);
        gameObject.SetActive(true);
    }

    private void OnCloseButtonClicked()
    {
        BackKeyController.GoBack();
    }

    private uint GetQueuedCount(string creature)
    {
        GuildCreatureCount queued = m_creatureQueue.Find(c => c.creature_type == creature);
        return queued != null ? queued.creature_count : 0;
    }

    protected override void RefreshButtons()
    {
        List<CreatureGridButton> buttons = CreatureGrid.Buttons;
        for (int b = 0; b < buttons.Count; b++)
        {
            GuildCreatureGridButton gcgb = (GuildCreatureGridButton)buttons[b];
            uint owned = GameManager.CurrentPlayer.army.GetCount(gcgb.Creature, ArmyType.ARMY_HOME);
            uint queued = GetQueuedCount(gcgb.Creature);
            // Clamped at zero so the unsigned subtraction cannot wrap; owning 5 with 2 queued
            // leaves 3, while owning 2 with 5 queued leaves 0.
            uint left = owned > queued ? owned - queued : 0;
            bool disableMe = m_sentMessage || m_countdown > 0f || left == 0 || m_numQueued >= GetMaxQueue();

            gcgb.SetEnabled(!disableMe);
            gcgb.SetGrayscale(disableMe);
            gcgb.SetTier(GameManager.CurrentPlayer.GetCreatureTier(gcgb.Creature));
            gcgb.SetCreatureCountBottomLabel(left);
            gcgb.SetCreatureCountInQueue(queued);
            gcgb.CancelButton.SetActive(queued > 0);
        }

        // The donate button is enabled only while some creature is queued.
        SetActionButtonEnabled(m_creatureQueue.Count > 0);
    }

    protected override void SendArmyTransaction()
    {
        GuildController.SendCreatureDonation(m_creatureQueue);
        m_sentMessage = true;
    }

    protected override void RefreshPrompt()
    {
        CapacityPrompt.text = StringTables.Guild["TROOP_DONATE_PROMPT", (int)m_numQueued, (int)GetMaxQueue()];
    }

    protected override void RefreshActionButtonText()
    {
        ActionButtonLabel.text = StringTables.Guild["TROOP_DONATE_BUTTON"];
    }

    // Donating has no cooldown of its own.
    protected override float GetCurrentCoolDown()
    {
        return 0f;
    }

    protected override float GetCooldownPercent()
    {
        return 1f;
    }

    /// <summary>
    /// Only the running total changes here; it is the count RefreshButtons and RefreshPrompt
    /// compare against the deposit limit.
    /// </summary>
    protected override void Queue(string creature)
    {
        m_numQueued++;
    }

    protected override void DeQueue(string creature)
    {
        m_numQueued--;
    }

    protected override uint GetMaxQueue()
    {
        return GameManager.CoreData.guild_variables.max_troop_deposit_amount;
    }

    protected override void OnCreatureTransactionReceived(GuildArmyTransactionResponse msg)
    {
        if (msg.status != GuildArmyTransactionResponse.ResponseStatus.OK)
        {
            GuildController.SendGuildArmyTotalRequest();
            return;
        }

        TelemetryManager.LogGuildCreatureDonations(m_creatureQueue);
        foreach (GuildCreatureCount donated in m_creatureQueue)
        {
            GameManager.CurrentPlayer.army.Remove(donated.creature_type, (int)donated.creature_count, ArmyType.ARMY_HOME);

            GuildArmyData.GuildCreature held = m_army.Creatures.Find(c => c.Type == donated.creature_type);
            if (held == null)
            {
                held = new GuildArmyData.GuildCreature { Type = donated.creature_type };
                m_army.Creatures.Add(held);
            }
            // A type already held adds to its count, so 4 held plus 3 donated gives 7; a new type
            // starts from zero.
            held.Deposited += donated.creature_count;
        }
    }
}
