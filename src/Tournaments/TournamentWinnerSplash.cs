/*
 * Shows the guild tournament results view. TournamentController fills the entries, bracket type
 * and tournament id, then calls ShowGuildTournament. That call registers Hide as the
 * back-navigation callback and activates the parent object and the view. Hide deactivates them,
 * records the tournament id so the same results are not shown again, and invokes
 * OnReturnToDungeon.
 */
using System;
using UnityEngine;
using dkprotocol;

public class TournamentWinnerSplash : MonoBehaviour
{
    public Action OnReturnToDungeon;
    public GuildTournamentWinners GuildTournament;
    public UIShrinkKeepingRatio Shrink;

    private const string kLastResultsTournamentId = "last_results_tournament_id";

    private GameObject m_currentView;
    private uint m_tournamentId;

    public bool UpdateNow = true;

    public void ShowGuildTournament()
    {
        m_currentView = GuildTournament.gameObject;
        Show();
    }

    public void SetGuildTournamentResultsType(GuildTournamentData.BracketType type)
    {
        GuildTournament.SetResultsType(type);
    }

    public void AddGuildTournamentEntry(TournamentEntry entry)
    {
        GuildTournament.AddEntry(entry);
    }

    public void SetTournamentId(uint id)
    {
        m_tournamentId = id;
    }

    public void ClearGuildTournamentEntries()
    {
        GuildTournament.ClearEntries();
    }

    public void Hide()
    {
        // Deactivates the parent, since Show activates the parent and not this object.
        this.gameObject.transform.parent.gameObject.SetActive(false);

        if (m_currentView != null)
        {
            m_currentView.gameObject.SetActive(false);
            m_currentView = null;
        }

        PlayerPrefs.SetInt(kLastResultsTournamentId, (int)m_tournamentId);
        PlayerPrefs.Save();

        if (OnReturnToDungeon != null)
            OnReturnToDungeon();
    }

    private void OnReturnToDungeonClicked()
    {
        // Goes through BackKeyController and does not call Hide directly, matching the callback
        // that Show pushed.
        BackKeyController.GoBack();
    }

    private void Update()
    {
        // One-shot: resets the scale to 1 and makes Shrink recalculate once, then clears the flag;
        // setting UpdateNow again repeats it.
        if (UpdateNow)
        {
            Shrink.gameObject.transform.localScale = new Vector3(1, 1, 1);
            Shrink.UpdateNow = true;
            Shrink.Update();
            UpdateNow = false;
        }
    }

    // --------------------------------------------
    // private
    // --------------------------------------------
    private void Show()
    {
        BackKeyController.PushNavigationCallback(Hide);
        this.gameObject.transform.parent.gameObject.SetActive(true);
        if (m_currentView != null)
            m_currentView.SetActive(true);
    }
}
