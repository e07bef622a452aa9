/*
 * Shows the trophies at stake in a PvP raid, either the win gain or the loss, depending on
 * TrophyType. It works only when the current state is PvpRaidState and the combat type is CT_PVP;
 * otherwise it hides its parent at Start.
 */
using UnityEngine;

public class RaidTrophyMeter : MonoBehaviour
{
    // named by widget
    public UILabel Label;
    public UILabel TrophyValue;

    // a few things want to show two different message types
    public TrophyMeterType TrophyType;
    public enum TrophyMeterType
    {
        Win,
        Lose
    }

    //-------------------------------------------------------------------------
    void Start()
    {
        if (!DkUtil.IsCurrentGameState<PvpRaidState>() || GameManager.CombatType != CombatType.CT_PVP)
        {
            // Hides the parent object, so every sibling widget under it disappears with this
            // meter.
            transform.parent.gameObject.SetActive(false);
            return;
        }

        switch (TrophyType)
        {
            case TrophyMeterType.Win:
                Label.text = StringTables.Ui["RAID_LABEL_TROPHY_WIN"];
                // The win amount goes through FormatAmountText with its flag set, but the loss
                // amount is printed as a plain number.
                TrophyValue.text = DkUtil.FormatAmountText((int)GameManager.PvpTrophyGain, true);
                break;
            case TrophyMeterType.Lose:
                Label.text = StringTables.Ui["RAID_LABEL_TROPHY_LOSE"];
                TrophyValue.text = GameManager.PvpTrophyLoss.ToString();
                break;
        }
    }
}
