// Enums of the server protocol and the shared game data, declared in the global namespace because
// several files use them without `using dkprotocol` (files with the using see them too).

// PvE raid kind of a campaign entry.
public enum RaidType
{
    /// <summary>
    /// RAID_ATTACK is 0 and therefore the default. RaidSelectUtils maps RAID_DEFEND to defense and
    /// anything else to attack.
    /// </summary>
    RAID_ATTACK,
    RAID_DEFEND,
}

// Which army a creature count refers to: the home army, the guild (banner) army or both.
public enum ArmyType
{
    ARMY_HOME,
    ARMY_GUILD,
    ARMY_BOTH,
}

// The tutorial steps the files name, in the order the tutorial runs them.
public enum TutorialSequenceID
{
    /// <summary>
    /// The later members are numbered 1–5 implicitly, so inserting one shifts every following
    /// value.
    /// </summary>
    TUTORIAL_NONE = 0,
    TUTORIAL_WELCOME,
    TUTORIAL_WORKSHOP_OPEN_ROOMS,
    TUTORIAL_WAREHOUSE_TWO,
    TUTORIAL_SPIKE_TRAP_OPEN_TRAPS,
    TUTORIAL_COMPLETE,
}

// What a dig tutorial asks the player to do.
public enum TutorialType
{
    DigTilesStart,
    DigTiles,
    AccelerateDig,
    FillTiles,
}

public enum DungeonTileType
{
    /// <summary>
    /// The members after DTT_FLOOR take 1–8 by position, so order matters.
    /// </summary>
    DTT_FLOOR = 0,
    DTT_SOFT_ROCK,
    DTT_ALT_ROCK,
    DTT_HARD_ROCK,
    DTT_GOLDEN_OLDIE,
    DTT_PUNK_ROCK,
    DTT_PERMA_ROCK,
    DTT_PERMA_FLOOR,
    DTT_DESTROYED_FLOOR,
}

public enum DungeonCubeResourceType
{
    DCRT_GOLD,
    DCRT_STONE,
}
