// Guild requests, responses and the guild records the server sends.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace dkprotocol
{
    public class GuildPlayerRecord
    {
        // 0 (default) is a plain member.
        public enum GuildPlayerRank
        {
            /// <summary>
            /// Numbering starts at 1 so that the default 0 stays a plain member.
            /// </summary>
            RANK_LEADER = 1,
            RANK_HERMANO_MAYOR = 2,     // the leader's second: may invite too
        }

        public ulong player_id;
        /// <summary>
        /// Initial empty strings and allocated lists stay when a received message lacks the field,
        /// so absent values read as empty rather than null.
        /// </summary>
        public string player_name = string.Empty;
        public GuildPlayerRank rank;
        public uint elo;
        public uint tournament_points;
    }

    public class GuildRecord
    {
        // 0 (default) is open to anyone.
        public enum GuildRecruitingStatus
        {
            /// <summary>
            /// Starts at 1 so that 0 stays open recruiting.
            /// </summary>
            InvitationOnly = 1,
        }

        public ulong guild_id;
        public string guild_name = string.Empty;
        public uint guild_icon;
        public uint guild_level;
        public uint elo;
        public uint member_count;
        public GuildRecruitingStatus recruiting_status;
    }

    public class GuildNotification
    {
        public string text = string.Empty;
        public long time_ms;
    }

    public class GuildInfoRequest
    {
    }

    // The player's guild: no guild (or guild_id 0) when the player is in none.
    public class GuildInfoResponse
    {
        /// <summary>
        /// This can be null when the player has no guild.
        /// </summary>
        public GuildRecord guild;
        public string description = string.Empty;
        public uint gold_donated;
        public List<string> achievements = new List<string>();
        public List<GuildPlayerRecord> members = new List<GuildPlayerRecord>();
        public List<GuildNotification> notifications = new List<GuildNotification>();
        public TournamentStatusResponse tournament_status;
    }

    // A creature type and how many of it go in or out of the guild army.
    public class GuildCreatureCount
    {
        public string creature_type = string.Empty;
        public uint creature_count;
    }

    public class GuildInviteRequest
    {
        // The account service the invited player is known by; NONE is the game's own id.
        public enum ThirdParty
        {
            NONE = 0,
            FACEBOOK = 1,
            PLAY = 2,
        }

        /// <summary>
        /// How this id is read depends on third_party.
        /// </summary>
        public string invitee_id = string.Empty;
        public ThirdParty third_party;
    }

    public class GuildInviteResponse
    {
        public enum ResponseStatus
        {
            /// <summary>
            /// 0 is the non-error value. The errors take 1–9 by position, so order matters.
            /// </summary>
            PendingRequest = 0,
            ErrorUserAlreadyInGuild,
            ErrorInviterNotInGood,
            ErrorGuildWindowClosed,
            ErrorInviterNotInGuild,
            ErrorTargetNotInGuild,
            ErrorTargetNoLair,
            ErrorTargetNotLinked,
            ErrorInviterNotLinked,
            ErrorInvalidThirdParty,
        }

        public ResponseStatus status;
    }

    public class GuildSearchRequest
    {
        public string search_text = string.Empty;
    }

    public class GuildSearchResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
        }

        public ResponseStatus status;
        public List<GuildRecord> guilds = new List<GuildRecord>();
    }

    public class JoinGuildRequest
    {
        public ulong guild_id;
    }

    public class JoinGuildResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
        }

        public ResponseStatus status;
    }

    public class CreateGuildRequest
    {
        public string guild_name = string.Empty;
        public uint guild_icon;
        public GuildRecord.GuildRecruitingStatus recruiting_status;
    }

    public class CreateGuildResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
        }

        /// <summary>
        /// Nullable, so "not sent" can be told apart from 0.
        /// </summary>
        private ulong? m_newGuildId;

        public ResponseStatus status;

        /// <summary>
        /// Reads 0 when unset.
        /// </summary>
        public ulong new_guild_id { get { return m_newGuildId ?? 0ul; } set { m_newGuildId = value; } }
        [JsonIgnore]
        public bool new_guild_idSpecified { get { return m_newGuildId != null; } set { m_newGuildId = value ? new_guild_id : (ulong?)null; } }
    }

    public class GuildPlayerQuitRequest
    {
    }

    public class GuildPlayerQuitResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
        }

        public ResponseStatus status;
    }

    // One line of the guild chat.
    public class GuildChatMessage
    {
        public ulong player_id;
        public string player_name = string.Empty;
        public string message = string.Empty;
        public long time_ms;
    }

    // Sends a chat line (if message is set) and asks for the lines newer than since_time_ms.
    public class GuildChatRequest
    {
        public string message = string.Empty;
        public long since_time_ms;
    }

    public class GuildChatResponse
    {
        public List<GuildChatMessage> messages = new List<GuildChatMessage>();
    }

    public class GuildDonateGoldRequest
    {
        public uint gold_amount;
    }

    public class GuildDonateGoldResponse
    {
        public uint total_gold_donated;
    }

    public class GuildArmyTotalRequest
    {
    }

    // What the guild army holds, per creature type.
    public class GuildArmyTotalResponse
    {
        public List<GuildCreatureCount> creatures = new List<GuildCreatureCount>();
    }

    // Moves creatures between the player's army and the guild army: withdrawn from it, or donated.
    public class GuildArmyTransactionRequest
    {
        /// <summary>
        /// False means a donation to the guild army.
        /// </summary>
        public bool withdrawal;
        public List<GuildCreatureCount> creatures = new List<GuildCreatureCount>();
    }

    // The answer to a GuildArmyTransactionRequest; the cooldown fields come with a withdrawal.
    public class GuildArmyTransactionResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
            UNABLE_TO_TRANSACT,
        }

        private long? m_cooldownStartTimeMs;

        public ResponseStatus status;

        /// <summary>
        /// Reads 0 when unset; the Specified flag below tells "not sent" apart from 0.
        /// </summary>
        public long cooldown_start_time_ms { get { return m_cooldownStartTimeMs ?? 0L; } set { m_cooldownStartTimeMs = value; } }
        [JsonIgnore]
        public bool cooldown_start_time_msSpecified { get { return m_cooldownStartTimeMs != null; } set { m_cooldownStartTimeMs = value ? cooldown_start_time_ms : (long?)null; } }

        public long cooldown_duration_ms;
        public long cooldown_acceleration_ms;
        public uint cooldown_speed_percent;
        public long cooldown_speed_change_timestamp_ms;
    }

    public class ResetArmyWithdrawalCooldownRequest
    {
    }

    public class ResetArmyWithdrawalCooldownResponse
    {
        public enum ResponseStatus
        {
            OK = 0,
            /// <summary>
            /// The only non-OK status here.
            /// </summary>
            DISABLED_WITHDRAWAL_FEATURE,
        }

        public ResponseStatus status;
    }
}
