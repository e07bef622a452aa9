using dkprotocol;
using UnityEngine;

// The creature summon window: a grid of the player's creatures with their summon cost; each summon (a tap, or a
// hold that repeats faster) is paid and sent to the server, and a portal of the heart summons the creature for the
// home army; one whose requirement is not met, or that can't be afforded (the rest is offered for gems), is refused.
// isBeingHeld is true while one of its creature buttons is held down to summon.
public class SummonWindow : MonoBehaviour
{
    public static bool isBeingHeld;

    public CreatureGrid CreatureGrid;

    private void Start()
    {
        CreatureGrid.CreatureClicked += OnCreatureClicked;
    }

    private void OnEnable()
    {
        foreach (CreatureGridButton button in CreatureGrid.Buttons)
        {
            button.SetCost(GetTierData(button));
            button.SetCount(GameManager.CurrentPlayer.army.GetCount(button.Creature, ArmyType.ARMY_HOME));
        }
    }

    private static CreatureData GetTierData(CreatureGridButton button)
    {
        return GameManager.CoreData.GetTieredCreatureData(button.Creature).GetTier((int)button.Tier);
    }

    private void OnCreatureClicked(CreatureGridButton button)
    {
        isBeingHeld = true;
        if (button.CheckRequirements())
        {
            CenterScreenMessage.QueueCenterMessage(CreatureGrid.GetRequirementText(button.Creature, button.Tier));
            button.ClearPendingTouch();
            return;
        }
        Currency cost = GetTierData(button).GetCost();
        if (DkUtil.NotifyPurchaseMoreResources(cost, null))
        {
            button.ClearPendingTouch();
            return;
        }
        GameManager.CurrentPlayer.DeductResource(cost.currencyType, cost.amount, "summon");
        SummonCreature message = new SummonCreature();
        message.creature_type = button.Creature;
        ClientNet.SendMessageToUEP(MessageType.MsgType_SummonCreature, message, ClientNet.Compression.None);
        GameManager.CreatureManager.StartSummon(button.Creature);
        TelemetryManager.LogSummonMinion(button.Creature, cost.amount, cost.currencyType.ToString());
        button.SetCost(GetTierData(button));
        button.SetCount(GameManager.CurrentPlayer.army.GetCount(button.Creature, ArmyType.ARMY_HOME));
        button.PulseButton();
    }
}
