// The kind of combat the server starts, and the player boosts. Several files name these without
// `using dkprotocol`, others as dkprotocol.CombatType, so the global aliases below make both work.
global using CombatType = dkprotocol.CombatType;
global using BoostType = dkprotocol.BoostType;

namespace dkprotocol
{
    // 0 (default) is "no combat": the value GameManager is reset to after a raid.
    public enum CombatType
    {
        // attacking another player's dungeon (trophies, win streak, revenge, battle points)
        CT_PVP = 1,
        CombatType_Pvp = CT_PVP,
        CombatType_CommandRaid = CT_PVP,
        COMBAT_TYPE_PVP_HOME_BASE = CT_PVP,
        CombatTypeAttackPlayer = CT_PVP,
        CT_ATTACK = CT_PVP,
        CT_COMBAT = CT_PVP,

        // attacking a campaign (PvE) dungeon
        CT_PVE_ATTACK = 2,
        CombatType_PveBattle = CT_PVE_ATTACK,
        CombatType_CommandPractice = CT_PVE_ATTACK,
        PRACTICE = CT_PVE_ATTACK,
        CT_CAMPAIGN_RAID = CT_PVE_ATTACK,

        // defending the own dungeon against PvE waves
        CT_PVE_DEFENSE = 3,
        CombatType_DefenseRaid = CT_PVE_DEFENSE,
        CT_RAID = CT_PVE_DEFENSE,
        GUILD_RAID_DEFENSE = CT_PVE_DEFENSE,

        // testing a dungeon (own or a friend's): nothing to plunder
        CT_TRIAL = 4,
        COMBAT_TYPE_TEST_DUNGEON = CT_TRIAL,
        ONLINE_DUNGEON_CRAWL = CT_TRIAL,

        // watching a recorded raid
        CT_REPLAY = 5,

        // a challenge with its own rules (mana overrides, no damage meter)
        CombatType_PvpRaid = 6,
        COMBAT_TYPE_ARENA = CombatType_PvpRaid,

        CombatType_DailyRaid = 7,
        CombatType_PowerRaid = 8,
        CombatTypeTutorialCombat = 9,
    }

    public enum BoostType
    {
        BT_FORTIFICATION,
        BT_FIRST_STRIKE,
        BT_ABUNDANT_GROWTH,
    }
}
