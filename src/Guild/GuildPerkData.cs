using System.Collections.Generic;

// The guild perk levels of the manifest: the gold a guild donates to unlock each level, and the perks it brings.
public class GuildPerkData
{
    public List<PerkLevel> levels = new List<PerkLevel>();

    public class PerkLevel
    {
        public uint gold_to_unlock;
        public List<string> perks = new List<string>();
    }

    // The number of levels the player's guild has unlocked with the gold it donated.
    public uint GuildPerksLevel
    {
        get
        {
            uint donated = GameManager.GuildData != null ? GameManager.GuildData.goldDonated : 0;
            uint total = 0;
            int level = 0;
            while (level < levels.Count && total + levels[level].gold_to_unlock <= donated)
            {
                total += levels[level].gold_to_unlock;
                level++;
            }
            return (uint)level;
        }
    }

    // Total gold to donate to unlock the level after 'level' (all the levels' gold when none is left).
    public uint GetCumulativeGoldToUnlockNext(uint level)
    {
        uint total = 0;
        for (int i = 0; i < levels.Count && i <= level; i++)
        {
            total += levels[i].gold_to_unlock;
        }
        return total;
    }
}
