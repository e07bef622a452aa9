/*
 * Merges incoming chat responses into a local message list, drops repeats, keeps it sorted by time
 * and capped at MaxMessages, and redraws the grid when the view is visible. Showing the view, or
 * receiving messages while it is visible, marks the chat as seen; leaving the guild empties the
 * list on the next Refresh.
 */
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

// The guild chat: the messages in time order (newest last) and a box to send one.
public class GuildWindowChatView : MonoBehaviour, IGuildWindowView
{
    public UIInput ChatInput;
    public UIGrid MessageGrid;
    public GuildListItem MessagePrefab;
    public int MaxMessages = 50;

    private readonly List<GuildChatMessage> m_messages = new List<GuildChatMessage>();

    public void Show()
    {
        gameObject.SetActive(true);
        GuildController.MarkChatSeen();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Refresh(GuildData data)
    {
        if (!data.IsInGuild())
        {
            m_messages.Clear();
        }
        Populate();
    }

    public void HandleGuildChatResponse(GuildChatResponse guildChatResponse)
    {
        foreach (GuildChatMessage message in guildChatResponse.messages)
        {
            // A message counts as a repeat when both its time and its sender id match one already
            // held, so resent messages are not listed twice.
            if (!m_messages.Exists(m => m.time_ms == message.time_ms && m.player_id == message.player_id))
            {
                m_messages.Add(message);
            }
        }
        m_messages.Sort((a, b) => a.time_ms.CompareTo(b.time_ms));
        if (m_messages.Count > MaxMessages)
        {
            // Drops the oldest messages first; with 53 held and MaxMessages 50, the first three
            // are removed.
            m_messages.RemoveRange(0, m_messages.Count - MaxMessages);
        }

        // While hidden the list still updates, but the chat is not marked seen and the grid is
        // left as it was.
        if (gameObject.activeInHierarchy)
        {
            GuildController.MarkChatSeen();
            Populate();
        }
    }

    private void OnSendClicked()
    {
        string text = ChatInput.text.Trim();
        if (text.Length == 0)
        {
            return;
        }
        GuildController.SendGuildChatRequest(text);
        ChatInput.text = string.Empty;
    }

    private void Populate()
    {
        DkUtil.PopulateGrid<GuildChatMessage, GuildListItem>(MessageGrid.transform, MessagePrefab, m_messages, (item, message, index) =>
        {
            item.Set(DkUtil.SanitizePlayerInput(message.player_name), DkUtil.SanitizePlayerInput(message.message),
                DkUtil.FormatShortTimerTextMS(SyncClock.Current - message.time_ms));
        });
        MessageGrid.Reposition();
    }
}
