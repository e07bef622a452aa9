/*
 * Keeps the tournament entries in a list sorted by final standing and rebuilds the grid rows from
 * it whenever entries change, the view is enabled or new guild data arrives. Each row shows the
 * standing and guild name, the gem and dreadstone payouts, and a marker on the row whose guild
 * name matches the player's guild.
 */
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

// The final standings of a guild tournament bracket on the winner splash.
public class GuildTournamentWinners : MonoBehaviour
{
    public UILabel Title;
    public UIGrid EntryGrid;
    public GuildListItem EntryPrefab;

    private readonly List<TournamentEntry> m_entries = new List<TournamentEntry>();

    public void SetResultsType(GuildTournamentData.BracketType type)
    {
        // Elite brackets get their own title; every other bracket type falls back to the standard
        // title.
        Title.text = StringTables.Tournament[type == GuildTournamentData.BracketType.ELITE ? "GUILD_TOURNAMENT_RESULTS_TITLE_ELITE" : "GUILD_TOURNAMENT_RESULTS_TITLE_STANDARD"];
    }

    public void AddEntry(TournamentEntry entry)
    {
        m_entries.Add(entry);
        // Re-sorts after each add, so entries may arrive in any order; standings 3, 1 and 2 added
        // in turn end up listed 1, 2, 3.
        m_entries.Sort((a, b) => a.final_standing.CompareTo(b.final_standing));
        Populate();
    }

    public void ClearEntries()
    {
        m_entries.Clear();
        Populate();
    }

    // The "your guild" line follows the player's guild, which the server may send after the results.
    private void OnEnable()
    {
        GuildController.GuildDataReceived += OnGuildDataReceived;
        Populate();
    }

    private void OnDisable()
    {
        GuildController.GuildDataReceived -= OnGuildDataReceived;
    }

    private void OnGuildDataReceived(GuildData data)
    {
        Populate();
    }

    private void Populate()
    {
        DkUtil.PopulateGrid<TournamentEntry, GuildListItem>(EntryGrid.transform, EntryPrefab, m_entries, (item, entry, index) =>
        {
            // The match is by guild name, not id, and is false while there is no guild data yet.
            bool ours = GameManager.GuildData != null && entry.guild_name == GameManager.GuildData.guildName;
            item.Set(entry.final_standing + ". " + entry.guild_name,
                StringTables.Tournament["GUILD_TOURNAMENT_RESULTS_PAYOUT", DkUtil.FormatAmountText(entry.gem_payout_amount), DkUtil.FormatAmountText(entry.dreadstone_payout_amount)],
                ours ? StringTables.Tournament["GUILD_TOURNAMENT_RESULTS_YOUR_GUILD"] : string.Empty);
        });
        EntryGrid.Reposition();
    }
}
