using dkprotocol;
using UnityEngine;

// The leader's page of the guild settings: the guild's name, icon and who may join.
public class GuildWindowSettingsView : MonoBehaviour, IGuildWindowView
{
    public UILabel GuildName;
    public GuildIcon Icon;
    public UILabel RecruitingLabel;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh(GuildData data)
    {
        GuildName.text = DkUtil.SanitizePlayerInput(data.guildName);
        Icon.Set(data.guildIcon);
        RecruitingLabel.text = StringTables.Guild[data.recruitingStatus == GuildRecord.GuildRecruitingStatus.InvitationOnly ? "RECRUITING_INVITE_ONLY" : "RECRUITING_OPEN"];
    }
}
