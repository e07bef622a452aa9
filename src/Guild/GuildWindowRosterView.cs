/*
 * Shows the guild's name, icon, level, rating, member count and description, then one row per
 * member with rank and rating. Outside a guild it shows a not-in-guild title and clears the other
 * fields and member rows instead.
 */
using UnityEngine;
using dkprotocol;

// The guild's page: name, level, evil rating, size, description and one row per member, leader first.
public class GuildWindowRosterView : MonoBehaviour, IGuildWindowView
{
    public UILabel GuildName;
    public UILabel GuildInfo;
    public UILabel Description;
    public GuildIcon Icon;
    public UIGrid MemberGrid;
    public GuildListItem MemberPrefab;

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
        if (!data.IsInGuild())
        {
            GuildName.text = StringTables.Guild["NOT_IN_GUILD"];
            GuildInfo.text = string.Empty;
            Description.text = string.Empty;
            Icon.gameObject.SetActive(false);
            // Removes old member rows so a player outside a guild sees no earlier roster.
            DkUtil.DestroyAllChildren(MemberGrid.transform);
            return;
        }

        GuildName.text = DkUtil.SanitizePlayerInput(data.guildName);
        GuildInfo.text = StringTables.Guild["ROSTER_GUILD_INFO", data.GuildLevel, DkUtil.FormatAmountText(data.elo), data.GetGuildSize()];
        Description.text = DkUtil.SanitizePlayerInput(data.description);
        Icon.gameObject.SetActive(true);
        Icon.Set(data.guildIcon);

        // Orders the leader first, then RANK_HERMANO_MAYOR, then every other rank, and within a
        // rank by rating from high to low; the sort changes the passed member list in place.
        data.members.Sort((a, b) => RankOrder(a.rank) != RankOrder(b.rank) ? RankOrder(a.rank).CompareTo(RankOrder(b.rank)) : b.elo.CompareTo(a.elo));
        DkUtil.PopulateGrid<GuildData.Member, GuildListItem>(MemberGrid.transform, MemberPrefab, data.members, (item, member, index) =>
        {
            // The rank label is looked up by the enum member's name after the "RANK_" prefix.
            item.Set(DkUtil.SanitizePlayerInput(member.name), StringTables.Guild["RANK_" + member.rank], DkUtil.FormatAmountText(member.elo));
        });
        MemberGrid.Reposition();
    }

    private static int RankOrder(GuildPlayerRecord.GuildPlayerRank rank)
    {
        if (rank == GuildPlayerRecord.GuildPlayerRank.RANK_LEADER) return 0;
        if (rank == GuildPlayerRecord.GuildPlayerRank.RANK_HERMANO_MAYOR) return 1;
        return 2;
    }
}
