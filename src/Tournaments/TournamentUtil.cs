/*
 * Static helpers for tournament ids: bracket 0 is elite and any other bracket is standard, and
 * tournament id 1 counts as the first tournament.
 */
using UnityEngine;
using dkprotocol;

public class TournamentUtil
{
    public static GuildTournamentData.BracketType GetBracketType(uint bracketId)
    {
        if (bracketId == 0)
            return GuildTournamentData.BracketType.ELITE;
        else
            return GuildTournamentData.BracketType.STANDARD;
    }

    public static bool IsFirstTournament(uint tournamentId)
    {
        return tournamentId == 1;
    }
}
