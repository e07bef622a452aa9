using UnityEngine;

// The league-of-evil badge of a player: icon and name of the league the ELO rating falls in.
public class LeagueOfEvilIcon : MonoBehaviour
{
    public UISprite Icon;
    public UILabel Name;

    public void PopulateWithCombatSummary(CombatSummary summary, RaidType type)
    {
        LeagueData leagues = GameManager.CoreData.League;
        // The badge is hidden when no league data is loaded or GetLeague returns no league for the
        // rating.
        LeagueData.League league = leagues != null ? leagues.GetLeague(summary.player_elo) : null;

        gameObject.SetActive(league != null);
        if (league != null)
        {
            Icon.spriteName = league.icon;
            Name.text = StringTables.Ui[league.name];
        }
    }
}
