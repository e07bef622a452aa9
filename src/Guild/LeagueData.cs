using System.Collections.Generic;

// The leagues of evil of the manifest: each starts at an ELO rating.
public class LeagueData
{
    public List<League> leagues = new List<League>();

    public class League
    {
        public string name;
        public string icon;
        public uint min_elo;
    }

    // The highest league whose minimum the rating reaches, or null below the first.
    public League GetLeague(uint elo)
    {
        League best = null;
        foreach (League league in leagues)
        {
            if (elo >= league.min_elo && (best == null || league.min_elo >= best.min_elo))
            {
                best = league;
            }
        }
        return best;
    }
}
