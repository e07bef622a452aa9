// Messages about digging the player's dungeon.
using System.Collections.Generic;

namespace dkprotocol
{
    public class Coordinates
    {
        public int x;
        public int y;
    }

    // The cubes whose dig tag changed; new_value says whether they are now tagged.
    public class UpdateDigQueue
    {
        public bool new_value;
        public List<Coordinates> cube_positions;

        public UpdateDigQueue()
        {
            cube_positions = new List<Coordinates>();
        }
    }

    public class CubeFilled
    {
        public Coordinates cube_position;
    }

    public class CubeDigCanceled
    {
        public Coordinates cube_position;
    }

    // A building bought in the shop, set down with its corner at position; it starts under construction.
    public class PlaceBuilding
    {
        public string building_type;
        public Coordinates position;
    }

    // The building at position starts its upgrade to the next tier.
    public class UpgradeBuilding
    {
        public Coordinates position;
    }

    // The building or upgrade under way at position is called off.
    public class CancelBuilding
    {
        public Coordinates position;
    }

    // The dig or build job at position is finished now for its rush gems.
    public class AccelerateJob
    {
        public Coordinates position;
    }

    // The spent traps at these positions are armed again for their gold.
    public class RearmTraps
    {
        public List<Coordinates> positions = new List<Coordinates>();
    }

    // One creature summoned for its cost through a portal of the dungeon heart.
    public class SummonCreature
    {
        public string creature_type;
    }
}
