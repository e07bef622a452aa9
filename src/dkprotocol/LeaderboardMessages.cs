// Leaderboard request and the server's answer.
namespace dkprotocol
{
    public enum LeaderboardType
    {
        LBT_GLOBAL = 0,
    }

    public enum ScoreType
    {
        ST_EVIL = 0,
        ST_ATTACK,
        ST_HEARTS,
        ST_GUILD,
        ST_TOURNAMENT,
    }

    public class LeaderboardRequest
    {
        public ulong id;
        public LeaderboardType leaderboard_type;
        public ScoreType score_type;
    }

    // The answer to a LeaderboardRequest: the player's 0-based rank on that board.
    public class LeaderboardData
    {
        public class Score
        {
            public int rank;
        }

        public LeaderboardType leaderboard_type;
        public ScoreType score_type;
        public int rank;
        public Score own_score;
    }
}
