// Guild tournament status and results sent by the server.
using System.Collections.Generic;

namespace dkprotocol
{
    // 0 (default) is "no tournament known".
    public enum TournamentState
    {
        TOURNAMENT_STATE_START = 1,         // announced, starts at end_time
        TOURNAMENT_STATE_QUALIFIER,         // guilds qualify until end_time
        TOURNAMENT_STATE_QUALIFIER_ENDED,   // seats handed out, the tournament is about to run
        TOURNAMENT_STATE_RUNNING,           // running until end_time
        TST_COOLDOWN,                       // over, results being paid out
        TST_POST_COOLDOWN,                  // over, nothing scheduled yet
    }

    public class TournamentStatusResponse
    {
        public TournamentState state;
        public uint tournament_id;
        public uint bracket_id;
        public uint seats_remaining;
        public long end_time;
        public uint tournament_points;
    }

    // One guild's line of a finished bracket.
    public class TournamentEntry
    {
        public string guild_name = string.Empty;
        public uint final_standing;
        public uint gem_payout_amount;
        public uint dreadstone_payout_amount;
    }

    public class TournamentResults
    {
        public uint tournament_id;
        public uint bracket_id;
        public List<TournamentEntry> bracket = new List<TournamentEntry>();
    }
}
