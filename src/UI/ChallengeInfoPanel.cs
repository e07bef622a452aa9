/*
 * Shows the selected row's challenge name, description and gem reward, or hides the content when
 * there is no row or the row has no data.
 */
using UnityEngine;

// The detail panel of the challenge window for the selected row.
public class ChallengeInfoPanel : MonoBehaviour
{
    public UILabel TitleLabel;
    public UILabel DescriptionLabel;
    public UILabel RewardLabel;
    public GameObject Content;

    public void SetData(ChallengeListItem item)
    {
        // Content is hidden before returning, so the previous challenge's text is not left
        // visible.
        Content.SetActive(item != null && item.Data != null);
        if (item == null || item.Data == null)
            return;

        string name = item.Data.challenge_name;
        TitleLabel.text = DkUtil.GetChallengeDisplayName(name);
        DescriptionLabel.text = StringTables.Challenges[name.ToUpper() + "_DESC"];
        RewardLabel.text = DkUtil.FormatAmountText(item.Data.gem_reward);
    }
}
