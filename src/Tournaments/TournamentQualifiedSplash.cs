/*
 * Shows the splash for qualifying in or starting a guild tournament, with an elite or a standard
 * variant chosen by bracket. SetData stores the status and fills the matching view's title and
 * message, and posts its voice line; Show only activates the root. Closing through
 * OnBackButtonClicked records the tournament id under a state-specific PlayerPrefs key, hides the
 * root and raises OnHide, which TournamentController uses to advance its action queue.
 */
using System;
using UnityEngine;
using dkprotocol;

public class TournamentQualifiedSplash : MonoBehaviour
{
    [SerializeField] private GameObject Parent;
    [SerializeField] private EliteView Elite;
    [SerializeField] private StandardView Standard;

    private GuildTournamentData.Status m_data;

    public event Action OnHide;

    private void OnBackButtonClicked()
    {
        // Recording the id on close means TournamentController's seen check treats this splash as
        // seen only after the player dismisses it.
        WriteStatePlayerPref(m_data);

        Parent.SetActive(false);
        if (OnHide != null)
            OnHide();
    }

    public void SetData(GuildTournamentData.Status data)
    {
        m_data = data;
        Refresh(data);
    }

    public void Show()
    {
        Parent.SetActive(true);
    }

    private void Refresh(GuildTournamentData.Status data)
    {
        // Other states return early and leave both views as they were.
        if (data.state != TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED &&
            data.state != TournamentState.TOURNAMENT_STATE_RUNNING)
            return;

        // Bracket id 0 is elite. The other view is deactivated before the chosen one is refreshed
        // and shown, so only one is visible.
        if (TournamentUtil.GetBracketType(data.bracketId) == GuildTournamentData.BracketType.ELITE)
        {
            Standard.SetActive(false);
            Elite.Refresh(data);
            Elite.SetActive(true);
        }
        else
        {
            Elite.SetActive(false);
            Standard.Refresh(data);
            Standard.SetActive(true);
        }
    }

    private static void WriteStatePlayerPref(GuildTournamentData.Status data)
    {
        string pref = null;

        // States other than qualifier-ended and running leave pref null, so nothing is written.
        switch (data.state) {
        case TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED:
            pref = "last_qualified_tournament_id";
            break;
        case TournamentState.TOURNAMENT_STATE_RUNNING:
            pref = "last_active_tournament_id";
            break;
        }

        if (!string.IsNullOrEmpty(pref))
        {
            // These keys match the ones read by TournamentController.ShouldShowQualifiedSplash.
            PlayerPrefs.SetInt(pref, (int)data.tournamentId);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Serializable so that its parent and label references can be assigned as inspector fields of
    /// the splash.
    /// </summary>
    [Serializable]
    private class EliteView
    {
        [SerializeField] private GameObject Parent;
        [SerializeField] private UILabel Title;
        [SerializeField] private UILabel Message;

        public void SetActive(bool active)
        {
            Parent.SetActive(active);
        }

        public void Refresh(GuildTournamentData.Status data)
        {
            // Setting the text also posts the matching voice line, so each Refresh call plays the
            // sound.
            switch (data.state)
            {
                case TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED:
                    Title.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_TITLE_QUALIFIED"];
                    Message.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_MESSAGE_QUALIFIED_ELITE"];
                    AudioController.PostEvent(AudioController.Voice.TournamentQualify);
                    break;
                case TournamentState.TOURNAMENT_STATE_RUNNING:
                    Title.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_TITLE_ACTIVE"];
                    Message.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_MESSAGE_ACTIVE_ELITE"];
                    AudioController.PostEvent(AudioController.Voice.TournamentStart);
                    break;
            }
        }
    }

    [Serializable]
    private class StandardView
    {
        [SerializeField] private GameObject Parent;
        [SerializeField] private UILabel Title;
        [SerializeField] private UILabel Message;

        public void SetActive(bool active)
        {
            Parent.SetActive(active);
        }

        public void Refresh(GuildTournamentData.Status data)
        {
            // Same as the elite view except for the standard message keys.
            switch (data.state)
            {
                case TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED:
                    Title.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_TITLE_QUALIFIED"];
                    Message.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_MESSAGE_QUALIFIED_STANDARD"];
                    AudioController.PostEvent(AudioController.Voice.TournamentQualify);
                    break;
                case TournamentState.TOURNAMENT_STATE_RUNNING:
                    Title.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_TITLE_ACTIVE"];
                    Message.text = StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_MESSAGE_ACTIVE_STANDARD"];
                    AudioController.PostEvent(AudioController.Voice.TournamentStart);
                    break;
            }
        }
    }
}
