/*
 * Sends name searches to the server and lists the returned guilds, each row showing name, level,
 * member count, recruiting status and rating. m_results stays null until the first results arrive,
 * so the first Show starts a search with empty text. Rows are clickable only while the player is
 * in no guild, and a click on an open guild sends a join request; m_waitingForJoin blocks further
 * joins, keeps search results from overwriting the status line and makes the view ignore join
 * responses it did not request. A successful join hides the status line and raises OnGuildJoined.
 */
using System;
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

// Finds guilds by name and joins one: a search box, one row per guild found (tap to join) and a status line.
public class GuildWindowSearchView : MonoBehaviour, IGuildWindowView
{
    public UIInput SearchBox;
    public UIGrid ResultGrid;
    public GuildListItem ResultPrefab;
    public UILabel ResponseLabel;

    public event Action OnGuildJoined;

    private List<GuildSearchData> m_results;
    private bool m_waitingForJoin;

    public bool IsWaitingForJoinResponse
    {
        get { return m_waitingForJoin; }
    }

    private void Awake()
    {
        GuildController.GuildJoinResponseReceived += GuildController_GuildJoinResponseReceived;
    }

    private void OnDestroy()
    {
        GuildController.GuildJoinResponseReceived -= GuildController_GuildJoinResponseReceived;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (m_results == null)
        {
            Search(string.Empty);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh(GuildData data)
    {
        // Redraws the stored results, so a change in guild membership turns row clicks on or off.
        if (m_results != null)
        {
            SetSearchResults(m_results);
        }
    }

    public void SetSearchResults(List<GuildSearchData> results)
    {
        m_results = results;
        bool inGuild = GameManager.GuildData != null && GameManager.GuildData.IsInGuild();
        DkUtil.PopulateGrid<GuildSearchData, GuildListItem>(ResultGrid.transform, ResultPrefab, results, (item, guild, index) =>
        {
            item.Set(DkUtil.SanitizePlayerInput(guild.guildName),
                StringTables.Guild["SEARCH_RESULT_INFO", guild.GuildLevel, guild.memberCount,
                    StringTables.Guild[guild.recruitingStatus == GuildRecord.GuildRecruitingStatus.InvitationOnly ? "RECRUITING_INVITE_ONLY" : "RECRUITING_OPEN"]],
                DkUtil.FormatAmountText(guild.elo));
            item.Index = index;
            item.Clicked = inGuild ? null : (Action<GuildListItem>)OnResultClicked;
        });
        ResultGrid.Reposition();

        // While a join is pending, the joining message stays on the status line instead of the
        // result count text.
        if (!m_waitingForJoin)
        {
            ShowResponse(results.Count == 0 ? StringTables.Guild["SEARCH_NO_RESULTS"] : string.Empty);
        }
    }

    public void DisableResponseLabel()
    {
        ResponseLabel.gameObject.SetActive(false);
    }

    private void OnSearchClicked()
    {
        Search(SearchBox.text);
    }

    private void Search(string text)
    {
        GuildController.SendGuildSearchRequest(text);
        ShowResponse(StringTables.Guild["SEARCH_SEARCHING"]);
    }

    private void OnResultClicked(GuildListItem item)
    {
        // The row's stored index is checked against the current results before it is used.
        if (m_waitingForJoin || m_results == null || item.Index >= m_results.Count)
        {
            return;
        }

        GuildSearchData guild = m_results[item.Index];
        // Invitation-only guilds are refused here with a dialog, and no join request is sent.
        if (guild.recruitingStatus == GuildRecord.GuildRecruitingStatus.InvitationOnly)
        {
            DialogWindow.ShowModal(StringTables.Guild["DIALOG_GUILD_ERROR_TITLE"], StringTables.Guild["DIALOG_GUILD_CLOSED"],
                new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null));
            return;
        }

        m_waitingForJoin = true;
        GuildController.SendJoinGuildRequest(guild.guildId);
        ShowResponse(StringTables.Guild["SEARCH_JOINING", DkUtil.SanitizePlayerInput(guild.guildName)]);
    }

    private void GuildController_GuildJoinResponseReceived(JoinGuildResponse msg)
    {
        if (!m_waitingForJoin)
        {
            return;
        }
        m_waitingForJoin = false;

        if (msg.status == JoinGuildResponse.ResponseStatus.OK)
        {
            DisableResponseLabel();
            if (OnGuildJoined != null)
            {
                OnGuildJoined();
            }
        }
        else
        {
            ShowResponse(StringTables.Guild["DIALOG_GENERAL_GUILD_ERROR"]);
        }
    }

    private void ShowResponse(string text)
    {
        ResponseLabel.text = text;
        // An empty text hides the label rather than showing a blank line.
        ResponseLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }
}
