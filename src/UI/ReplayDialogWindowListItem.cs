using UnityEngine;

// A row of the "you were attacked" dialog: attacker, result, trophies and resources lost.
public class ReplayDialogWindowListItem : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel ResultLabel;
    public UILabel TrophyLabel;
    public UIResourceDisplay Stolen;

    public void SetData(CombatSummary summary)
    {
        NameLabel.text = summary.player_name;
        ResultLabel.text = StringTables.Ui[summary.victory ? "REPLAY_DEFENSE_LOST" : "REPLAY_DEFENSE_WON"];
        TrophyLabel.text = DkUtil.FormatAmountText(summary.elo_delta, true);
        Stolen.SetResource(ResourceMeter.Resource.Gold, summary.gold);
        Stolen.SetResource(ResourceMeter.Resource.Stone, summary.stone);
    }
}
