// The tournament schedule of the manifest (CoreData.ScheduledTournaments); the client only carries it.
public class ScheduledTournamentData
{
}
