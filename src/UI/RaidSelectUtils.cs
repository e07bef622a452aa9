/*
 * Finds today's scheduled raid, checks whether the player can pay for a raid mode, and sends the
 * server the match request for that mode. While the main tutorial's defense raid is unfinished,
 * GetScheduledRaid returns a cached ScheduledRaid built from the tutorial progression's defend
 * raid instead of the schedule's entry. StartRaid first asks CanAffordRaid and, on failure, shows
 * a gems prompt or a not-enough-gold dialog. On success it deducts the same cost locally and then
 * sends the PvP or PvE request. A PlayerPrefs flag per scheduled raid id marks the first try, so
 * later tries of that id cost its retry gems.
 */
using dkprotocol;
using UnityEngine;

// Shared raid-start rules of the raid select screens: the daily (scheduled) raid, costs, and the match requests.
public static class RaidSelectUtils
{
    private const string c_TRIED_SCHEDULED_RAID_KEY = "tried_scheduled_raid_";

    /// <summary>
    /// Kept between calls while the tutorial defend raid keeps its name, and rebuilt when the name
    /// changes.
    /// </summary>
    private static ScheduledRaidData.ScheduledRaid s_tutorialRaid;

    private static bool InTutorialDefenseRaid
    {
        // True only while the main tutorial runs, a player is loaded and that player has not
        // completed the tutorial defense raid.
        get { return DkUtil.InMainTutorial && GameManager.CurrentPlayer != null && !GameManager.CurrentPlayer.completed_tutorial_defense_raid; }
    }

    public static ScheduledRaidData.ScheduledRaid GetScheduledRaid()
    {
        if (InTutorialDefenseRaid)
        {
            // If the progression has no RAID_DEFEND entry, the method falls through to the normal
            // schedule lookup.
            PVERaid raid = TutorialController.GetTutorialRaidProgression().raid_progression.Find(p => p.type == RaidType.RAID_DEFEND);
            if (raid != null)
            {
                if (s_tutorialRaid == null || s_tutorialRaid.raid_name != raid.raid_name)
                {
                    s_tutorialRaid = new ScheduledRaidData.ScheduledRaid();
                    s_tutorialRaid.raid_name = raid.raid_name;
                }
                // Recomputed on every call as 24 * 60 * 60 * 1000 = 86,400,000 past
                // SyncClock.Current, so the tutorial raid's end keeps moving ahead and never runs
                // out.
                s_tutorialRaid.EndTime = SyncClock.Current + 24L * 60L * 60L * 1000L;
                return s_tutorialRaid;
            }
        }
        // This may be null when nothing is scheduled at the current synced time, and callers check
        // for that.
        return ScheduledRaidData.Instance.GetRaidAtTime(SyncClock.Current);
    }

    public static bool IsRaidAvailable()
    {
        ScheduledRaidData.ScheduledRaid raid = GetScheduledRaid();
        // No raid and a raid with no time left are both treated as unavailable.
        return raid != null && raid.TimeRemainingMS > 0;
    }

    public static bool HasTriedScheduledRaid(uint id)
    {
        // The key is the prefix plus the id, so id 7 reads "tried_scheduled_raid_7". A missing key
        // defaults to 0, which means not yet tried.
        return PlayerPrefs.GetInt(c_TRIED_SCHEDULED_RAID_KEY + id, 0) != 0;
    }

    public static bool CanAffordRaid(SelectedRaid.RaidMode mode, ulong targetPlayerId, string friendId)
    {
        PlayerData player = GameManager.CurrentPlayer;
        if (player == null)
            return false;

        switch (mode)
        {
            case SelectedRaid.RaidMode.PVP_RAID:
                // Revenge raids and friend tests skip matchmaking, so only a new match costs gold.
                if (targetPlayerId != 0 || !string.IsNullOrEmpty(friendId))
                    return true;
                // Without DungeonData the match is let through with no gold check.
                return GameManager.DungeonData == null || player.gold >= GameManager.DungeonData.GetMatchmakingGoldCost();
            case SelectedRaid.RaidMode.EXCLUSIVE_RAID:
                ScheduledRaidData.ScheduledRaid raid = GetScheduledRaid();
                if (raid == null)
                    return false;
                // The first try of a raid id is free. After that the player needs gems of at least
                // retry_gem_cost, so a cost of 20 with 15 gems is refused.
                return !HasTriedScheduledRaid(raid.id) || player.gems >= raid.retry_gem_cost;
            default:
                // TEST_SELF, TEST_FRIEND and PVE_RAID cost nothing here.
                return true;
        }
    }

    public static void StartRaid(SelectedRaid data, bool revenge = false, ulong targetPlayerId = 0, string friendId = "", GuildInviteRequest.ThirdParty thirdParty = GuildInviteRequest.ThirdParty.NONE)
    {
        if (!CanAffordRaid(data.m_mode, targetPlayerId, friendId))
        {
            // the daily raid's retry costs gems, the others gold
            if (data.m_mode == SelectedRaid.RaidMode.EXCLUSIVE_RAID)
            {
                DialogWindow.ShowGemsPrompt();
                return;
            }
            DialogWindow.DialogButtonParams okParams = new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_CANT_RAID_OK_BUTTON"], null, DialogWindow.YesButtonColor, string.Empty);
            DialogWindow.ShowModal(StringTables.Ui["DIALOG_CANT_RAID_TITLE"], StringTables.Ui["DIALOG_CANT_RAID_NOT_ENOUGH_GOLD_TEXT"], okParams, false, null, false);
            return;
        }

        switch (data.m_mode)
        {
            case SelectedRaid.RaidMode.PVP_RAID:
            case SelectedRaid.RaidMode.TEST_FRIEND:
                // TEST_FRIEND shares the PvP request. A null friendId is sent as an empty string.
                RequestPvpMatch pvp = new RequestPvpMatch
                {
                    platform = (uint)DKConsts.Platform,
                    evil_rating = GameManager.CurrentPlayer.elo_rating,
                    raid_self = false,
                    first_raid = false,
                    revenge = revenge,
                    target_player_id = targetPlayerId,
                    target_friend_id = friendId ?? string.Empty,
                    third_party = thirdParty
                };
                // Gold is deducted under exactly the conditions in which CanAffordRaid checked it,
                // and before the request goes out.
                if (data.m_mode == SelectedRaid.RaidMode.PVP_RAID && targetPlayerId == 0 && string.IsNullOrEmpty(friendId) && GameManager.DungeonData != null)
                {
                    GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, GameManager.DungeonData.GetMatchmakingGoldCost(), "matchmaking_cost");
                }
                ClientNet.SendMessageToUEP(MessageType.MsgType_RequestPvpMatch, pvp, ClientNet.Compression.None);
                break;
            case SelectedRaid.RaidMode.TEST_SELF:
                SendPveMatch(PveMatchType.PMT_RaidSelf, string.Empty);
                break;
            case SelectedRaid.RaidMode.PVE_RAID:
                SendPveMatch(data.m_type == RaidType.RAID_DEFEND ? PveMatchType.PMT_Defense : PveMatchType.PMT_Attack, data.m_name);
                break;
            case SelectedRaid.RaidMode.EXCLUSIVE_RAID:
                ScheduledRaidData.ScheduledRaid raid = GetScheduledRaid();
                // raid cannot be null here because CanAffordRaid already refused a null raid. Gems
                // are deducted only on a repeat try.
                if (HasTriedScheduledRaid(raid.id))
                {
                    GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, raid.retry_gem_cost, "daily_raid_retry");
                }
                // The flag is set and saved before the request is sent, so the next start of this
                // id counts as a retry.
                PlayerPrefs.SetInt(c_TRIED_SCHEDULED_RAID_KEY + raid.id, 1);
                PlayerPrefs.Save();
                SendPveMatch(PveMatchType.PMT_Defense, raid.raid_name);
                break;
        }
    }

    private static void SendPveMatch(PveMatchType type, string raidName)
    {
        // The country code is left empty when no AgeGateCountryData instance exists.
        RequestPveMatch message = new RequestPveMatch
        {
            pve_type = type,
            raid_name = raidName ?? string.Empty,
            platform = (uint)DKConsts.Platform,
            country_code = (MonoSingleton<AgeGateCountryData>.Instance != null) ? MonoSingleton<AgeGateCountryData>.Instance.CountryCode : string.Empty
        };
        ClientNet.SendMessageToUEP(MessageType.MsgType_RequestPveMatch, message, ClientNet.Compression.None);
    }
}
