// Protocol message ids: one per message the client sends to the game server (the replies come back named by
// ClientNet's own strings).
namespace dkprotocol
{
    public enum MessageType
    {
        MsgType_RequestPveMatch = 1,
        MsgType_RequestPvpMatch,
        MsgType_SpellCast,
        MsgType_WaveComplete,
        MsgType_CombatEnd,
        MsgType_CombatManaPurchase,
        MsgType_PurchaseMana,
        MsgType_PurchaseResources,
        MsgType_PurchaseBoost,
        MsgType_ValidatePurchaseRequest,
        MsgType_SlotSpinRequest,
        MsgType_UpdateDigQueue,
        MsgType_CubeFilled,
        MsgType_CubeDigCanceled,
        MsgType_ChallengePlayerDataRequest,
        MsgType_DisplayedSpenderConversionOffer,
        MsgType_DreadstoneToGemsConversion,
        MsgType_SubmitEmailAddressRequest,
        MsgType_LeaderboardRequest,
        MsgType_RequestDailyLoginRewards,
        MsgType_GuildInfoRequest,
        MsgType_GuildSearchRequest,
        MsgType_JoinGuildRequest,
        MsgType_CreateGuildRequest,
        MsgType_GuildChatRequest,
        MsgType_GuildDonateGoldRequest,
        MsgType_GuildInviteRequest,
        MsgType_GuildPlayerQuitRequest,
        MsgType_GuildArmyTransactionRequest,
        MsgType_GuildArmyTotalRequest,
        MsgType_ResetArmyWithdrawalCooldownRequest,
    }
}
