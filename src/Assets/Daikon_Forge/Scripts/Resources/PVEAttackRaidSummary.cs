/*
 * Wraps a PvE raid result, built either from a protocol message or from explicit values, and
 * exposes it through read-only properties. Values never change after construction.
 */
using dkprotocol;

/// <summary> Wrapper for metered PvE Raid Data </summary>
public class PVEAttackRaidSummary {
    private string m_dungeonName;
    private uint m_goldReward;
    private uint m_stoneReward;
    private string m_immortalType;

    public PVEAttackRaidSummary (dkprotocol.PVEAttackRaidSummary raidData) {
        m_dungeonName = raidData.dungeon_name;

        // Each optional value is copied only when the message marks it as specified. Otherwise
        // rewards stay 0 and the immortal type stays null, as they do for the explicit
        // constructor's default.
        if (raidData.goldSpecified) {
            m_goldReward = raidData.gold;
        }
        if (raidData.stoneSpecified) {
            m_stoneReward = raidData.stone;
        }
        if (raidData.immortal_typeSpecified) {
            m_immortalType = raidData.immortal_type;
        }
    }

	public PVEAttackRaidSummary(string dungeonName, uint goldReward, uint stoneReward, string immortalType = null) {
		m_dungeonName = dungeonName;
		m_goldReward = goldReward;
		m_stoneReward = stoneReward;
		m_immortalType = immortalType;
	}

	public string dungeon_name {
		get { return m_dungeonName; }
	}

	public uint gold_reward {
		get { return m_goldReward; }
	}

	public uint stone_reward {
		get { return m_stoneReward; }
	}

	public string immortal_type {
		get { return m_immortalType; }
	}
}
