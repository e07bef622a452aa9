using dkprotocol;

// One guild of a guild search result.
public class GuildSearchData
{
    public ulong guildId;
    public string guildName = string.Empty;
    public uint guildIcon = uint.MaxValue;
    public uint GuildLevel;
    public uint elo;
    public uint memberCount;
    public GuildRecord.GuildRecruitingStatus recruitingStatus;
}
