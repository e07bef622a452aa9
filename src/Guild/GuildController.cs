/*
 * Outgoing calls are static Send* methods; each matching Handle* reply builds fresh GuildData or
 * GuildArmyData, stores it on GameManager, and then raises the event for its screen. Some sends
 * keep values in static fields that only the matching reply reads: the create request's name and
 * icon, the sum of gold donations still to be deducted, the last invitee for telemetry, and a join
 * flag. Successful joins, creations and army transactions each send a follow-up request, so
 * screens first see a partial or unchanged state and then the server's full one. Chat timestamps
 * in milliseconds drive both incremental chat fetches and the unread badge.
 */
using System;
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;

// The guild's side of the network: sends the guild requests to the game server, turns its answers into the
// player's GuildData and guild army, and tells the guild screens through its events. The static Handle* methods
// are the entry points ClientNet calls with each guild reply. While the guild window is open it keeps the guild
// data and chat fresh.
public class GuildController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if this object still holds it, so destroying an
    /// older instance does not wipe a newer one.
    /// </summary>
    public static GuildController Instance { get; private set; }
    /// <summary>
    /// When set, the periodic update skips polling chat; chat messages sent through
    /// SendGuildChatRequest still go out.
    /// </summary>
    public static bool DisableGuildChat;

    /// <summary>
    /// Raised by SetGuildData after each info reply, successful creation and successful quit, with
    /// the data already stored on GameManager.
    /// </summary>
    public static event Action<GuildData> GuildDataReceived;
    public static event Action<GuildSearchResponse.ResponseStatus, List<GuildSearchData>> GuildSearchResultReceived;
    public static event Action<JoinGuildResponse> GuildJoinResponseReceived;
    public static event Action<CreateGuildResponse> GuildCreated;
    public static event Action<dkprotocol.GuildPlayerQuitResponse.ResponseStatus> GuildPlayerQuitResponse;
    public static event Action<GuildChatResponse> GuildChatResponseReceived;
    public static event Action<GuildDonateGoldResponse> GuildDonateGoldResponseReceived;
    public static event Action<GuildInviteResponse> GuildInviteResponseReceived;
    public static event Action<GuildArmyData> GuildArmyReceived;
    public static event Action<GuildArmyTransactionResponse> GuildArmyTransactionResponseReceived;
    public static event Action<ResetArmyWithdrawalCooldownResponse> ResetArmyWithdrawalCooldownResponseReceived;

    /// <summary>
    /// Seconds between repeats of the periodic refresh started by StartGuildUpdate.
    /// </summary>
    public float UpdateIntervalS = 15f;

    /// <summary>
    /// These statics carry values from a request to its reply and are shared by every instance, not
    /// tied to the component.
    /// </summary>
    private static string s_pendingGuildName = string.Empty;
    private static uint s_pendingGuildIcon;
    private static uint s_pendingGoldDonation;
    private static string s_lastInvitee = string.Empty;
    private static bool s_joinPending;
    /// <summary>
    /// Newest message time seen in any chat reply; sent as since_time_ms so the server returns only
    /// newer messages.
    /// </summary>
    private static long s_lastChatMessageMS;
    /// <summary>
    /// The value of s_lastChatMessageMS when the player last viewed chat.
    /// </summary>
    private static long s_lastChatSeenMS;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void StartGuildUpdate()
    {
        // Cancelling first stops repeated calls from stacking several schedules; the direct call
        // refreshes now instead of waiting one interval.
        CancelInvoke("RequestGuildUpdate");
        RequestGuildUpdate();
        InvokeRepeating("RequestGuildUpdate", UpdateIntervalS, UpdateIntervalS);
    }

    public void StopGuildUpdate()
    {
        CancelInvoke("RequestGuildUpdate");
    }

    private void RequestGuildUpdate()
    {
        SendGuildInfoRequest();
        // Chat is polled only while in a guild; GuildData can still be null before the first info
        // reply, hence the null check.
        if (GameManager.GuildData != null && GameManager.GuildData.IsInGuild() && !DisableGuildChat)
        {
            ClientNet.SendMessageToUEP(MessageType.MsgType_GuildChatRequest, new GuildChatRequest { since_time_ms = s_lastChatMessageMS });
        }
    }

    public static bool IsChatBadged()
    {
        // Example: last message at 5000 ms and last seen at 4000 ms gives a badge until
        // MarkChatSeen raises the seen time to 5000.
        return s_lastChatMessageMS > s_lastChatSeenMS;
    }

    public static void MarkChatSeen()
    {
        s_lastChatSeenMS = s_lastChatMessageMS;
    }

    #region requests

    public static void SendGuildInfoRequest()
    {
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildInfoRequest, new GuildInfoRequest());
    }

    public static void SendGuildSearchRequest(string searchText)
    {
        // searchText must not be null, since it is trimmed before sending.
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildSearchRequest, new GuildSearchRequest { search_text = searchText.Trim() });
    }

    public static void SendJoinGuildRequest(ulong guildId)
    {
        ClientNet.SendMessageToUEP(MessageType.MsgType_JoinGuildRequest, new JoinGuildRequest { guild_id = guildId });
    }

    public static void SendCreateGuildRequest(string guildName, uint guildIcon, GuildRecord.GuildRecruitingStatus recruitingStatus)
    {
        // Stored because the create reply carries only the new guild id; a second create before
        // the reply overwrites these values.
        s_pendingGuildName = guildName;
        s_pendingGuildIcon = guildIcon;
        ClientNet.SendMessageToUEP(MessageType.MsgType_CreateGuildRequest,
            new CreateGuildRequest { guild_name = guildName, guild_icon = guildIcon, recruiting_status = recruitingStatus });
    }

    public static void SendGuildPlayerQuitRequest()
    {
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildPlayerQuitRequest, new GuildPlayerQuitRequest());
    }

    public static void SendGuildChatRequest(string message)
    {
        // Carries the since time as well, so its reply goes through HandleGuildChatResponse like a
        // polled one and advances s_lastChatMessageMS.
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildChatRequest, new GuildChatRequest { message = message, since_time_ms = s_lastChatMessageMS });
    }

    public static void SendGuildDonateGoldRequest(uint gold)
    {
        // Donations add up until replies arrive; gold is deducted locally only when a reply shows
        // the guild total grew, up to the pending sum.
        s_pendingGoldDonation += gold;
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildDonateGoldRequest, new GuildDonateGoldRequest { gold_amount = gold });
    }

    public static void SendGuildInviteRequest(string userId, GuildInviteRequest.ThirdParty service)
    {
        // Kept only for the telemetry logged when the invite reply reports PendingRequest.
        s_lastInvitee = userId;
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildInviteRequest, new GuildInviteRequest { invitee_id = userId, third_party = service });
    }

    public static void SendGuildArmyTotalRequest()
    {
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildArmyTotalRequest, new GuildArmyTotalRequest());
    }

    public static void SendCreatureWithdrawal(List<GuildCreatureCount> creatures)
    {
        SendArmyTransaction(creatures, true);
    }

    public static void SendCreatureDonation(List<GuildCreatureCount> creatures)
    {
        SendArmyTransaction(creatures, false);
    }

    /// <summary>
    /// withdrawal true takes creatures from the guild and false deposits them; each count is copied
    /// into a new entry of the message.
    /// </summary>
    private static void SendArmyTransaction(List<GuildCreatureCount> creatures, bool withdrawal)
    {
        GuildArmyTransactionRequest msg = new GuildArmyTransactionRequest { withdrawal = withdrawal };
        foreach (GuildCreatureCount creature in creatures)
        {
            msg.creatures.Add(new GuildCreatureCount { creature_type = creature.creature_type, creature_count = creature.creature_count });
        }
        ClientNet.SendMessageToUEP(MessageType.MsgType_GuildArmyTransactionRequest, msg);
    }

    public static void SendResetArmyWithdrawalCooldownRequest()
    {
        ClientNet.SendMessageToUEP(MessageType.MsgType_ResetArmyWithdrawalCooldownRequest, new ResetArmyWithdrawalCooldownRequest());
    }

    #endregion

    #region replies

    /// <summary>
    /// A reply without a guild, or with guild id 0, yields an empty GuildData, which SetGuildData
    /// stores like a quit.
    /// </summary>
    public static void HandleGuildInfoResponse(GuildInfoResponse msg)
    {
        GuildData data = new GuildData();
        if (msg.guild != null && msg.guild.guild_id != 0)
        {
            data.guildId = msg.guild.guild_id;
            data.guildName = msg.guild.guild_name;
            data.guildIcon = msg.guild.guild_icon;
            data.GuildLevel = msg.guild.guild_level;
            data.elo = msg.guild.elo;
            data.recruitingStatus = msg.guild.recruiting_status;
            data.description = msg.description ?? string.Empty;
            data.goldDonated = msg.gold_donated;
            data.achievements.AddRange(msg.achievements);
            foreach (GuildPlayerRecord record in msg.members)
            {
                GuildData.Member member = new GuildData.Member
                {
                    playerId = record.player_id,
                    name = record.player_name,
                    rank = record.rank,
                    elo = record.elo,
                    tournamentPoints = record.tournament_points
                };
                data.members.Add(member);
                // thisPlayer stays null when there is no current player or the player is not among
                // the members.
                if (GameManager.CurrentPlayer != null && record.player_id == GameManager.CurrentPlayer.id)
                {
                    data.thisPlayer = member;
                }
            }
            foreach (GuildNotification notification in msg.notifications)
            {
                data.notifications.Add(new GuildData.Notification { text = notification.text, time = notification.time_ms });
            }
            if (msg.tournament_status != null)
            {
                data.tournamentStatus = GuildTournamentData.Status.From(msg.tournament_status);
            }
        }
        SetGuildData(data);

        // Join telemetry waits for the first info reply that shows membership after an OK join,
        // and is logged only once.
        if (s_joinPending && data.IsInGuild())
        {
            s_joinPending = false;
            TelemetryManager.LogGuildJoinLeave(true);
        }
    }

    public static void HandleGuildSearchResponse(GuildSearchResponse msg)
    {
        List<GuildSearchData> results = new List<GuildSearchData>();
        foreach (GuildRecord record in msg.guilds)
        {
            results.Add(new GuildSearchData
            {
                guildId = record.guild_id,
                guildName = record.guild_name,
                guildIcon = record.guild_icon,
                GuildLevel = record.guild_level,
                elo = record.elo,
                memberCount = record.member_count,
                recruitingStatus = record.recruiting_status
            });
        }

        if (GuildSearchResultReceived != null)
        {
            GuildSearchResultReceived(msg.status, results);
        }
    }

    public static void HandleJoinGuildResponse(JoinGuildResponse msg)
    {
        // An OK join only sets the flag and asks for fresh info; GuildData changes when that reply
        // arrives.
        if (msg.status == JoinGuildResponse.ResponseStatus.OK)
        {
            s_joinPending = true;
            SendGuildInfoRequest();
        }

        if (GuildJoinResponseReceived != null)
        {
            GuildJoinResponseReceived(msg);
        }
    }

    public static void HandleCreateGuildResponse(CreateGuildResponse msg)
    {
        if (msg.status == CreateGuildResponse.ResponseStatus.OK)
        {
            // The gem cost of a guild is deducted locally only on an OK reply.
            GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, GameManager.CoreData.guild_creation_gem_cost, "guild_create");

            // the new guild holds only its leader until the server sends the full data
            GuildData data = new GuildData();
            data.guildId = msg.new_guild_id;
            data.guildName = s_pendingGuildName;
            data.guildIcon = s_pendingGuildIcon;
            data.thisPlayer = new GuildData.Member
            {
                playerId = GameManager.CurrentPlayer.id,
                name = GameManager.CurrentPlayer.dungeon_name,
                rank = GuildPlayerRecord.GuildPlayerRank.RANK_LEADER,
                elo = GameManager.CurrentPlayer.elo_rating
            };
            data.members.Add(data.thisPlayer);
            SetGuildData(data);
            // The answer to this request replaces the leader-only placeholder with the full guild
            // data.
            SendGuildInfoRequest();
        }

        if (GuildCreated != null)
        {
            GuildCreated(msg);
        }
    }

    public static void HandleGuildPlayerQuitResponse(dkprotocol.GuildPlayerQuitResponse msg)
    {
        if (msg.status == dkprotocol.GuildPlayerQuitResponse.ResponseStatus.OK)
        {
            TelemetryManager.LogGuildJoinLeave(false);
            // An OK quit empties the guild army, and the empty GuildData clears the player's guild
            // name and icon through SetGuildData.
            GameManager.GuildArmy = new GuildArmyData();
            SetGuildData(new GuildData());
        }

        if (GuildPlayerQuitResponse != null)
        {
            GuildPlayerQuitResponse(msg.status);
        }
    }

    public static void HandleGuildChatResponse(GuildChatResponse msg)
    {
        foreach (GuildChatMessage message in msg.messages)
        {
            // Math.Max keeps the newest time even when messages come out of order; an empty reply
            // leaves it unchanged.
            s_lastChatMessageMS = Math.Max(s_lastChatMessageMS, message.time_ms);
        }

        if (GuildChatResponseReceived != null)
        {
            GuildChatResponseReceived(msg);
        }
    }

    public static void HandleGuildDonateGoldResponse(GuildDonateGoldResponse msg)
    {
        // GuildData must already be set, since its stored total is read below.
        GuildData data = GameManager.GuildData;
        // Example: stored total 100, reply total 150 and pending 80 give added 50 and paid 50,
        // leaving 30 pending. A reply total at or below the stored one deducts nothing, yet still
        // becomes the stored total.
        uint added = msg.total_gold_donated > data.goldDonated ? msg.total_gold_donated - data.goldDonated : 0;
        uint paid = Math.Min(added, s_pendingGoldDonation);
        if (paid > 0)
        {
            GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, paid, "guild_donation");
        }
        s_pendingGoldDonation -= paid;
        data.goldDonated = msg.total_gold_donated;

        if (GuildDonateGoldResponseReceived != null)
        {
            GuildDonateGoldResponseReceived(msg);
        }
    }

    public static void HandleGuildInviteResponse(GuildInviteResponse msg)
    {
        if (msg.status == GuildInviteResponse.ResponseStatus.PendingRequest)
        {
            TelemetryManager.LogGuildRequest(true, false, s_lastInvitee);
        }

        if (GuildInviteResponseReceived != null)
        {
            GuildInviteResponseReceived(msg);
        }
    }

    public static void HandleGuildArmyTotalResponse(GuildArmyTotalResponse msg)
    {
        // A fresh army replaces the stored one, so creatures missing from the reply read as zero
        // through GetCreatureDepositedCount.
        GuildArmyData army = new GuildArmyData();
        foreach (GuildCreatureCount creature in msg.creatures)
        {
            army.Creatures.Add(new GuildArmyData.GuildCreature { Type = creature.creature_type, Deposited = creature.creature_count });
        }
        GameManager.GuildArmy = army;

        if (GuildArmyReceived != null)
        {
            GuildArmyReceived(army);
        }
    }

    public static void HandleGuildArmyTransactionResponse(GuildArmyTransactionResponse msg)
    {
        // Listeners get the transaction result before the army is refreshed; the new counts arrive
        // later through HandleGuildArmyTotalResponse.
        if (GuildArmyTransactionResponseReceived != null)
        {
            GuildArmyTransactionResponseReceived(msg);
        }

        if (msg.status == GuildArmyTransactionResponse.ResponseStatus.OK)
        {
            SendGuildArmyTotalRequest();
        }
    }

    public static void HandleResetArmyWithdrawalCooldownResponse(ResetArmyWithdrawalCooldownResponse msg)
    {
        if (msg.status == ResetArmyWithdrawalCooldownResponse.ResponseStatus.OK)
        {
            // The gem cost of the cooldown reset is deducted only on an OK reply.
            GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, GameManager.CoreData.guild_variables.withdrawal_accelerate_cost, "guild_withdrawal_rush");
        }

        if (ResetArmyWithdrawalCooldownResponseReceived != null)
        {
            ResetArmyWithdrawalCooldownResponseReceived(msg);
        }
    }

    #endregion

    /// <summary>
    /// Each info reply, creation and quit passes through here: it stores the data, copies name and
    /// icon onto the current player, logs telemetry, and then notifies listeners.
    /// </summary>
    private static void SetGuildData(GuildData data)
    {
        GameManager.GuildData = data;
        if (GameManager.CurrentPlayer != null)
        {
            GameManager.CurrentPlayer.guild_name = data.guildName;
            GameManager.CurrentPlayer.guild_icon = data.guildIcon;
        }
        TelemetryManager.LogGuildLoginEvents(data);

        if (GuildDataReceived != null)
        {
            GuildDataReceived(data);
        }
    }
}
