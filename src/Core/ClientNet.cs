/*
 * Every outgoing request funnels through Send, which refuses to send before Login or after
 * Shutdown. Otherwise it hands the JSON to GameServer.Handle and queues each (type, JSON) reply
 * that call returns in s_incoming. Pump drains that queue, and Deliver switches on the reply type:
 * it deserializes the JSON, then stores it in shared state (GameManager, LoginController,
 * SyncClock), changes GameStateMachine's state, or raises the matching event. Login and Shutdown
 * both empty the queue, so replies never carry over a reconnect. Match and CoreData replies go
 * through their own parsing helpers, DeliverMatch and ReadCoreData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using dkprotocol;

// The connection to the game server (UEP). Each message is serialized to JSON when it is sent, so a request object
// reused afterwards is sent as it was; the in-process server stand-in answers, and the answers are delivered on a later
// frame by Pump (GameManager.Update), raising the On...Received events or calling the handlers the game declares for them
// (GuildController's and TournamentController's Handle*, SpenderConversionOfferController.SurfaceOffer/GrantReward).
public static class ClientNet
{
    public enum Compression { None, Zlib }

    public delegate void OnLeaderboardResponseReceivedHandler(LeaderboardData data);

    /// <summary>
    /// Sent with every Login and exposed through VersionString.
    /// </summary>
    public const string c_VERSION = "2.4.0";

    /// <summary>
    /// Each entry pairs a reply type name with its JSON body, in the order GameServer.Handle
    /// returned them.
    /// </summary>
    private static readonly Queue<KeyValuePair<string, string>> s_incoming = new Queue<KeyValuePair<string, string>>();
    /// <summary>
    /// Set by Login and cleared by Shutdown; Send drops messages while it is false.
    /// </summary>
    private static bool s_connected;

    public static event Action<ManifestData> OnManifestReceived;
    public static event Action<CoreData> OnCoreDataReceived;
    public static event Action<PlayerData> OnPlayerReceived;
    public static event Action<SubmitEmailAddressResponse.ResponseStatus> OnSubmitEmailAddressResponseReceived;
    public static event OnLeaderboardResponseReceivedHandler OnLeaderboardResponseReceived;
    public static event Action OnCombatResultFailedReceived;
    public static event Action<CombatSummary> OnCombatResultReceived;
    public static event Action<ValidatePurchaseResponse> OnValidatePurchaseResponseReceived;
    public static event Action<SlotSpinResponse> OnSlotSpinResponseReceived;

    public static string VersionString { get { return c_VERSION; } }
    /// <summary>
    /// Updated from every Player reply.
    /// </summary>
    public static ulong PlayerAccountId { get; private set; }
    /// <summary>
    /// Set from the player in each Match reply.
    /// </summary>
    public static ulong MatchedPlayerId { get; private set; }

    // A login opens a new connection: replies still waiting from an older one are dropped.
    public static void Login(string deviceId)
    {
        // Set before Send, so the login message itself is not dropped.
        s_connected = true;
        s_incoming.Clear();
        Send("Login", new Dictionary<string, object> { { "device_id", deviceId }, { "version", c_VERSION } });
    }

    public static void RequestPlayer(bool resupplied, bool purchasePremium)
    {
        Send("RequestPlayer", new Dictionary<string, object> { { "resupplied", resupplied }, { "purchase_premium", purchasePremium } });
    }

    public static void RequestVisit(string userId, string platform)
    {
        Send("VisitDungeonRequest", new Dictionary<string, object> { { "user_id", userId }, { "platform", platform } });
    }

    public static void RequestReplay(string replayName)
    {
        Send("ReplayRequest", new Dictionary<string, object> { { "replay_name", replayName } });
    }

    public static void SendMessageToUEP<T>(MessageType type, T message, Compression compression = Compression.None)
    {
        Send(type.ToString(), message);
    }

    public static void SendEmptyMessageToUEP(MessageType type)
    {
        // Sent with an empty JSON object as its body.
        Send(type.ToString(), null);
    }

    private static void Send(string type, object message)
    {
        if (!s_connected)
        {
            Debug.LogWarning("ClientNet: not connected, dropped " + type);
            return;
        }
        // A null message becomes {}. Replies are only queued here, never delivered, so no handler
        // runs inside a Send call.
        string json = message != null ? JsonConvert.SerializeObject(message) : "{}";
        foreach (KeyValuePair<string, string> reply in GameServer.Handle(type, json))
        {
            s_incoming.Enqueue(reply);
        }
    }

    // Closes the connection; the running game state decides where to go (GameStateMachine.OnDisconnect).
    public static void Shutdown()
    {
        // Remembered before clearing, so a repeated Shutdown does not call OnDisconnect again.
        bool wasConnected = s_connected;
        s_connected = false;
        // Replies still queued are discarded.
        s_incoming.Clear();
        if (wasConnected)
        {
            GameStateMachine.OnDisconnect();
        }
    }

    // Delivers the replies that were waiting when the frame began; replies to messages sent meanwhile wait a frame.
    public static void Pump()
    {
        // The count is taken up front. With 3 replies queued, if the first handler sends a message
        // that yields 2 more, the loop stops after 3 and the 2 new ones wait for the next Pump.
        // The Count check ends the loop early if a handler calls Login or Shutdown and empties the
        // queue.
        int count = s_incoming.Count;
        for (int i = 0; i < count && s_incoming.Count > 0; ++i)
        {
            KeyValuePair<string, string> reply = s_incoming.Dequeue();
            Deliver(reply.Key, reply.Value);
        }
    }

    private static void Deliver(string type, string json)
    {
        // Reply types are matched by exact name; any other name ends in the default branch.
        switch (type)
        {
            case "ServerTime":
                SyncClock.SyncToRemote(JObject.Parse(json).Value<long>("time_ms"));
                SyncClock.TickClock(0); // the turns count from here: no load time passes on the player loop's clock
                break;
            case "Manifest":
                // Stored before the event is raised, so listeners can read either the argument or
                // LoginController.CompletedManifest.
                LoginController.CompletedManifest = JsonConvert.DeserializeObject<ManifestData>(json);
                if (OnManifestReceived != null) OnManifestReceived(LoginController.CompletedManifest);
                break;
            case "CoreData":
                // ReadCoreData builds the object, and it is stored in GameManager before listeners
                // hear of it.
                GameManager.CoreData = ReadCoreData(JObject.Parse(json));
                if (OnCoreDataReceived != null) OnCoreDataReceived(GameManager.CoreData);
                break;
            case "Player":
                PlayerData player = JsonConvert.DeserializeObject<PlayerData>(json);
                // The account id is refreshed before listeners run.
                PlayerAccountId = player.id;
                if (OnPlayerReceived != null) OnPlayerReceived(player);
                break;
            case "Match":
                DeliverMatch(JObject.Parse(json));
                break;
            case "VisitDungeon":
                VisitDungeonState visit = GameStateMachine.GameState as VisitDungeonState;
                // Ignored unless the game is still in the visit state, e.g. after the player has
                // already gone home.
                if (visit != null) visit.ShowDungeon(JObject.Parse(json)["player"].ToObject<PlayerData>());
                break;
            case "FriendNotFound":
                // no player is linked to that friend: the visit (back home) or the test is refused
                if (GameStateMachine.GameState is VisitDungeonState) GameStateMachine.GameState = new BuildModeState();
                DialogWindow.ShowModal(StringTables.Guild["DIALOG_FRIEND_UNAVAILABLE_TITLE"], StringTables.Guild["DIALOG_USER_NOT_LINKED"],
                    new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], null));
                break;
            case "Replay":
                // Always switches to the replay state, whatever state was running.
                GameStateMachine.GameState = new PvpReplayState(JsonConvert.DeserializeObject<ReplayData>(json));
                break;
            case "CombatResult":
                if (OnCombatResultReceived != null) OnCombatResultReceived(JsonConvert.DeserializeObject<CombatSummary>(json));
                break;
            case "CombatResultFailed":
                if (OnCombatResultFailedReceived != null) OnCombatResultFailedReceived();
                break;
            case "ResourceGrant":
                JObject grant = JObject.Parse(json);
                // Without a current player the grant is dropped; gems and dreadstones are added
                // with the same source text.
                if (GameManager.CurrentPlayer != null)
                {
                    GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems, grant.Value<uint>("gems"), grant.Value<string>("source"));
                    GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Dreadstones, grant.Value<uint>("dreadstones"), grant.Value<string>("source"));
                }
                break;
            case "BoostGranted":
                JObject boost = JObject.Parse(json);
                // Applied only when a player is loaded.
                if (GameManager.CurrentPlayer != null)
                    GameManager.CurrentPlayer.GrantBoost(boost.Value<uint>("boost_id"), boost.Value<ulong>("end_time_ms"), boost.Value<long>("cooldown_ms"));
                break;
            case "Reward":
                JObject granted = JObject.Parse(json);
                // The reason string is read from the same JSON object as the reward.
                BuildUIController.ShowReward(granted.ToObject<RewardData>(), granted.Value<string>("reason"));
                break;
            case "SubmitEmailAddressResponse":
                // Only the status field reaches listeners.
                if (OnSubmitEmailAddressResponseReceived != null) OnSubmitEmailAddressResponseReceived(JsonConvert.DeserializeObject<SubmitEmailAddressResponse>(json).status);
                break;
            case "LeaderboardData":
                if (OnLeaderboardResponseReceived != null) OnLeaderboardResponseReceived(JsonConvert.DeserializeObject<LeaderboardData>(json));
                break;
            case "ValidatePurchaseResponse":
                if (OnValidatePurchaseResponseReceived != null) OnValidatePurchaseResponseReceived(JsonConvert.DeserializeObject<ValidatePurchaseResponse>(json));
                break;
            case "SlotSpinResponse":
                if (OnSlotSpinResponseReceived != null) OnSlotSpinResponseReceived(JsonConvert.DeserializeObject<SlotSpinResponse>(json));
                break;
            case "SpenderConversionOffer":
                JObject offer = JObject.Parse(json);
                // Only the offer's start time and duration are read from the reply.
                SpenderConversionOfferController.SurfaceOffer(offer.Value<long>("start_time_ms"), offer.Value<long>("duration_ms"));
                break;
            case "SpenderConversionReward":
                SpenderConversionOfferController.GrantReward();
                break;
            case "AchievementUnlocked":
                JObject achievement = JObject.Parse(json);
                // Dropped when no player is loaded.
                if (GameManager.CurrentPlayer != null) GameManager.CurrentPlayer.UnlockAchievement(achievement.Value<string>("key"), achievement.Value<uint>("rank"));
                break;
            case "TournamentStatusResponse":
                TournamentController.HandleGuildTournamentStatusResponse(JsonConvert.DeserializeObject<TournamentStatusResponse>(json));
                break;
            case "TournamentResults":
                TournamentController.HandleTournamentResults(JsonConvert.DeserializeObject<TournamentResults>(json));
                break;
            case "TournamentReward":
                JObject reward = JObject.Parse(json);
                // The reward reaches the handler as its two amounts, gems and dreadstones.
                TournamentController.HandleTournamentReward(reward.Value<uint>("gems"), reward.Value<uint>("dreadstones"));
                break;
            case "GuildInfoResponse":
                GuildController.HandleGuildInfoResponse(JsonConvert.DeserializeObject<GuildInfoResponse>(json));
                break;
            case "GuildSearchResponse":
                GuildController.HandleGuildSearchResponse(JsonConvert.DeserializeObject<GuildSearchResponse>(json));
                break;
            case "JoinGuildResponse":
                GuildController.HandleJoinGuildResponse(JsonConvert.DeserializeObject<JoinGuildResponse>(json));
                break;
            case "CreateGuildResponse":
                GuildController.HandleCreateGuildResponse(JsonConvert.DeserializeObject<CreateGuildResponse>(json));
                break;
            case "GuildPlayerQuitResponse":
                GuildController.HandleGuildPlayerQuitResponse(JsonConvert.DeserializeObject<GuildPlayerQuitResponse>(json));
                break;
            case "GuildChatResponse":
                GuildController.HandleGuildChatResponse(JsonConvert.DeserializeObject<GuildChatResponse>(json));
                break;
            case "GuildDonateGoldResponse":
                GuildController.HandleGuildDonateGoldResponse(JsonConvert.DeserializeObject<GuildDonateGoldResponse>(json));
                break;
            case "GuildInviteResponse":
                GuildController.HandleGuildInviteResponse(JsonConvert.DeserializeObject<GuildInviteResponse>(json));
                break;
            case "GuildArmyTotalResponse":
                GuildController.HandleGuildArmyTotalResponse(JsonConvert.DeserializeObject<GuildArmyTotalResponse>(json));
                break;
            case "GuildArmyTransactionResponse":
                GuildController.HandleGuildArmyTransactionResponse(JsonConvert.DeserializeObject<GuildArmyTransactionResponse>(json));
                break;
            case "ResetArmyWithdrawalCooldownResponse":
                GuildController.HandleResetArmyWithdrawalCooldownResponse(JsonConvert.DeserializeObject<ResetArmyWithdrawalCooldownResponse>(json));
                break;
            default:
                // Unknown reply types are logged and otherwise ignored.
                Debug.Log("ClientNet: no handler for " + type);
                break;
        }
    }

    // A match: the opponent (a player, a campaign dungeon, or the own dungeon for a defense or a test) and the kind of
    // combat; the game enters the raid state on the opponent's dungeon.
    private static void DeliverMatch(JObject match)
    {
        // The player field is required: it is read without a null check.
        PlayerData opponent = match["player"].ToObject<PlayerData>();
        // combat_type arrives as an integer and is cast straight to the CombatType enum.
        GameManager.CombatType = (CombatType)match.Value<int>("combat_type");
        // The optional raid fields become null when absent.
        GameManager.DefenseRaid = match["defense_raid"] != null ? match["defense_raid"].ToObject<PVEDefenseRaidData>() : null;
        // global:: picks the game's own PVEAttackRaidSummary, which wraps the dkprotocol type of
        // the same name that the using directive also brings in.
        GameManager.AttackRaid = match["attack_raid"] != null ? new global::PVEAttackRaidSummary(match["attack_raid"].ToObject<dkprotocol.PVEAttackRaidSummary>()) : null;
        // PvpPlayer is set only when no defense raid came with the match.
        GameManager.PvpPlayer = GameManager.DefenseRaid == null ? opponent : null;
        GameManager.PvpDungeonData = opponent.Dungeon;
        MatchedPlayerId = opponent.id;
        // a challenge is fought with the mana it sets: the player carries its overrides while in it (the sync home
        // brings the player's own back)
        if (GameManager.CombatType == CombatType.CombatType_PvpRaid && GameManager.CurrentPlayer != null)
        {
            GameManager.CurrentPlayer.challenge_overrides = opponent.challenge_overrides;
            // A negative mana override is clamped to 0 before the cast, which would otherwise wrap
            // around to a very large uint.
            GameManager.CurrentPlayer.mana = (uint)Math.Max(0, opponent.challenge_overrides.mana);
        }
        // Every GameManager field above is set before the PvpRaidState is created.
        GameStateMachine.GameState = new PvpRaidState();
    }

    // CoreData comes as its constants ("core_data") plus the definition lists it registers.
    private static CoreData ReadCoreData(JObject root)
    {
        // Without a core_data section, the constants keep CoreData's defaults.
        CoreData data = root["core_data"] != null ? root["core_data"].ToObject<CoreData>() : new CoreData();
        // Each definition list is optional; Items yields nothing for a missing one.
        foreach (JToken def in Items(root, "building_defs")) data.AddBuilding(def.ToObject<TieredBuildingData>());
        foreach (JToken def in Items(root, "creature_defs")) data.AddCreature(def.ToObject<TieredCreatureData>());
        foreach (JToken def in Items(root, "spell_defs")) data.AddSpell(def.ToObject<TieredSpellData>());
        // An absent optional section leaves that property as the CoreData instance already had it.
        if (root["boosts"] != null) data.Boosts = root["boosts"].ToObject<BoostData>();
        if (root["challenges"] != null) data.Challenges = root["challenges"].ToObject<Challenges>();
        foreach (JToken raid in Items(root, "attack_raid_summaries")) data.AddAttackRaidSummary(new PVEAttackRaidSummary(raid.ToObject<dkprotocol.PVEAttackRaidSummary>()));
        foreach (JToken raid in Items(root, "defense_raid_summaries")) data.AddDefenseRaidSummary(new DefenseRaidSummary(raid.ToObject<PVEDefenseRaidSummary>()));
        if (root["scheduled_events"] != null) data.ScheduledEvents = root["scheduled_events"].ToObject<ScheduledEventData>();
        if (root["achievements"] != null) data.Achievements = root["achievements"].ToObject<AchievementsData>();
        if (root["guild_achievements"] != null) data.GuildAchievements = root["guild_achievements"].ToObject<GuildAchievementsData>();
        if (root["guild_perks"] != null) data.GuildPerks = root["guild_perks"].ToObject<GuildPerkData>();
        if (root["store"] != null) data.Store = root["store"].ToObject<StoreData>();
        return data;
    }

    private static IEnumerable<JToken> Items(JObject root, string name)
    {
        JArray array = root[name] as JArray;
        // The as cast means a missing key, or a value that is not an array, yields an empty
        // sequence instead of throwing.
        return array != null ? (IEnumerable<JToken>)array : new JToken[0];
    }
}
