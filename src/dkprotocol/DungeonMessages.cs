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
}
