/*
 * Status.From copies a TournamentStatusResponse field by field into a Status, which LastStatus
 * holds beside the last results and the two reward amounts. Reset puts all four back to null and
 * zero.
 */
using dkprotocol;

// The guild tournament news the server sent last (status, results of a finished bracket, reward), kept until the
// tournament screens have shown them.
public class GuildTournamentData
{
    public enum BracketType
    {
        ELITE,
        STANDARD
    }

    public class Status
    {
        public TournamentState state;
        public uint tournamentId;
        public uint bracketId;
        public uint seatsRemaining;
        public long endTime;
        public uint tournamentPoints;

        /// <summary>
        /// Each call builds a new Status, so a Status already stored in LastStatus is not changed
        /// by a later response.
        /// </summary>
        public static Status From(TournamentStatusResponse response)
        {
            return new Status
            {
                state = response.state,
                tournamentId = response.tournament_id,
                bracketId = response.bracket_id,
                seatsRemaining = response.seats_remaining,
                endTime = response.end_time,
                tournamentPoints = response.tournament_points
            };
        }
    }

    public Status LastStatus;
    public TournamentResults LastResults;
    public uint LastGemReward;
    public uint LastDreadstoneReward;

    public void Reset()
    {
        LastStatus = null;
        LastResults = null;
        LastGemReward = 0;
        LastDreadstoneReward = 0;
    }
}
