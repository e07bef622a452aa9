// The raid a player picked on the raid select screens: which one, and how it is to be played.
public class SelectedRaid
{
    public enum RaidMode
    {
        PVE_RAID,
        PVP_RAID,
        TEST_SELF,
        TEST_FRIEND,
        EXCLUSIVE_RAID
    }

    public string m_name;
    public RaidType? m_type;
    public RaidMode m_mode;
    public int m_campaignIndex;

    public SelectedRaid(string name, RaidType? type, RaidMode mode) : this(name, type, mode, 0)
    {
    }

    public SelectedRaid(string name, RaidType? type, RaidMode mode, int campaignIndex)
    {
        m_name = name;
        m_type = type;
        m_mode = mode;
        m_campaignIndex = campaignIndex;
    }
}
