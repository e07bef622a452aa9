/*
 * Holds the player's guild record, its members, earned achievement keys, notifications and
 * tournament status, which the guild window views read on each Refresh. IsInGuild is the one
 * membership test here, and the views branch on it before showing guild details.
 */
using System.Collections.Generic;
using dkprotocol;

// The player's guild as the game server last sent it; a GuildData without a guild id means "not in a guild".
public class GuildData
{
    public class Member
    {
        public ulong playerId;
        public string name = string.Empty;
        public GuildPlayerRecord.GuildPlayerRank rank;
        public uint elo;
        public uint tournamentPoints;
    }

    public class Notification
    {
        public string text = string.Empty;
        public long time;
    }

    public ulong guildId;
    public string guildName = string.Empty;
    /// <summary>
    /// Starts at uint.MaxValue rather than zero, so a fresh record does not begin on icon id zero.
    /// </summary>
    public uint guildIcon = uint.MaxValue;
    public string description = string.Empty;
    public uint GuildLevel;
    public uint elo;
    public uint goldDonated;
    public GuildRecord.GuildRecruitingStatus recruitingStatus;
    public List<Member> members = new List<Member>();
    public Member thisPlayer = new Member();
    public List<string> achievements = new List<string>();
    public List<Notification> notifications = new List<Notification>();
    public GuildTournamentData.Status tournamentStatus = new GuildTournamentData.Status();

    public bool IsInGuild()
    {
        return guildId != 0;
    }

    public int GetGuildSize()
    {
        return members.Count;
    }

    /// <summary>
    /// Counts the entries in the achievements key list, so a repeated key would be counted twice.
    /// </summary>
    public uint AchievmentsEarned
    {
        get { return (uint)achievements.Count; }
    }
}
