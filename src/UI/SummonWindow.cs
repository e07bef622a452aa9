using UnityEngine;

// The creature summon window: a grid of the player's creatures with their summon cost; each summon (a tap, or a
// hold that repeats faster) buys one creature for the home army, and one that can't be afforded is refused with the
// offer of the rest for gems. isBeingHeld is true while one of its creature buttons is held down to summon.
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
        Currency cost = GetTierData(button).GetCost();
        if (DkUtil.NotifyPurchaseMoreResources(cost, null))
        {
            button.ClearPendingTouch();
            return;
        }
        GameManager.CurrentPlayer.DeductResource(cost.currencyType, cost.amount, "summon");
        GameManager.CurrentPlayer.army.Add(button.Creature, ArmyType.ARMY_HOME);
        button.SetCost(GetTierData(button));
        button.SetCount(GameManager.CurrentPlayer.army.GetCount(button.Creature, ArmyType.ARMY_HOME));
        button.PulseButton();
    }
}
