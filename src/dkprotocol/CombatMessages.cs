// Messages about starting and playing a raid.
namespace dkprotocol
{
    public enum PveMatchType
    {
        PMT_Attack = 1,
        PMT_Defense,
        PMT_RaidSelf,
    }

    public class RequestPveMatch
    {
        public PveMatchType pve_type;
        public string raid_name = string.Empty;
        public uint platform;
        public string country_code = string.Empty;
        public bool request_resupply;
        public bool purchase_premium;
    }

    public class RequestPvpMatch
    {
        public uint platform;
        public uint evil_rating;
        public bool raid_self;
        public bool request_resupply;
        public bool purchase_premium;
        public bool first_raid;
        public bool revenge;
        public ulong target_player_id;                          // revenge target; 0 for matchmaking
        public string target_friend_id = string.Empty;          // friend whose dungeon is tested
        public GuildInviteRequest.ThirdParty third_party;       // the service that friend id belongs to
    }

    // Tells the server (and the other side of a session) that a spell was cast.
    public class SpellCast
    {
        public string name = string.Empty;
        public uint tier;
    }

    // Refill of mana for gems outside combat (in combat it is the empty MsgType_CombatManaPurchase).
    public class PurchaseMana
    {
    }

    // Asks for a challenge's player data again, to retry the challenge.
    public class ChallengePlayerDataRequest
    {
        public string challenge_name = string.Empty;
    }
}
