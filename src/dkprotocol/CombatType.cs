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

        // attacking a campaign (PvE) dungeon
        CT_PVE_ATTACK = 2,

        // defending the own dungeon against PvE waves
        CT_PVE_DEFENSE = 3,

        // testing a dungeon (own or a friend's): nothing to plunder
        CT_TRIAL = 4,

        // watching a recorded raid
        CT_REPLAY = 5,

        // a challenge with its own rules (mana overrides, no damage meter)
        CombatType_PvpRaid = 6,

        /// <summary>
        /// Keep these explicit numbers as they are, and keep 0 unused as "no combat".
        /// </summary>
        CombatType_DailyRaid = 7,
        CombatType_PowerRaid = 8,
        CombatTypeTutorialCombat = 9,
    }

    /// <summary>
    /// Unlike CombatType, this starts at 0, so a default BoostType is BT_FORTIFICATION and there is
    /// no "none" value.
    /// </summary>
    public enum BoostType
    {
        BT_FORTIFICATION,
        BT_FIRST_STRIKE,
        BT_ABUNDANT_GROWTH,
    }
}
