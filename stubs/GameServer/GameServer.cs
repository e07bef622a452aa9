// Stand-in for the game's server, in-process, for the console port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Keeps one player's state as JSON read from the files in data/ (player, CoreData, manifest, guilds, raids, replays, store)
// and answers each message with (replyType, replyJson) pairs, changing the stored player as the message says.
// A Login starts a session from the files again; the state lives in memory. Messages it has no answer for are
// recorded in Received.
public static class GameServer
{
    private static JObject s_player;
    private static JObject s_coreData;
    private static JObject s_manifest;
    private static JObject s_guilds;
    private static JObject s_raids;
    private static JObject s_store;
    private static JObject s_replays;
    private static JObject s_match;
    private static JObject s_resupply;
    private static long s_clockBaseMS;
    private static readonly List<KeyValuePair<string, string>> s_received = new List<KeyValuePair<string, string>>();

    public static string DataDirectory = Path.Combine(AppContext.BaseDirectory, "GameServer", "data");

    public static IList<KeyValuePair<string, string>> Received { get { return s_received; } }

    private static JObject Load(string name)
    {
        return JObject.Parse(File.ReadAllText(Path.Combine(DataDirectory, name + ".json")));
    }

    private static void LoadAll()
    {
        s_player = Load("player");
        s_coreData = Load("core_data");
        s_manifest = Load("manifest");
        s_guilds = Load("guilds");
        s_raids = Load("raids");
        s_store = Load("store");
        s_replays = Load("replays");
        s_match = null;
        s_resupply = null;
        s_clockBaseMS = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(UnityEngine.Time.realtimeSinceStartup * 1000f);
        StartRunningJobs();
    }

    // The player file's running research, training, portal summons, buildings under construction and spender offer give
    // their times as ms from the session's start.
    private static void StartRunningJobs()
    {
        if (!string.IsNullOrEmpty(s_player.Value<string>("research_spell"))) s_player["research_spell_start_time"] = NowMS() + Get("research_spell_start_time");
        if (!string.IsNullOrEmpty(s_player.Value<string>("train_creature"))) StartTimer(s_player["train_creature_timer"]);
        foreach (JToken portal in Array(s_player, "portals").Where(p => !string.IsNullOrEmpty(p.Value<string>("creature_type")))) StartTimer(portal["summon_timer"]);
        foreach (JToken building in s_player["dungeon"]["buildings"].Where(b => b["build_start_time"] != null)) building["build_start_time"] = NowMS() + building.Value<long>("build_start_time");
        if (s_player["spender_conversion_offer_start_time"] != null) s_player["spender_conversion_offer_start_time"] = NowMS() + Get("spender_conversion_offer_start_time");
    }

    private static void StartTimer(JToken timer)
    {
        timer["start_time_ms"] = NowMS() + timer.Value<long>("start_time_ms");
        timer["speed_change_time_ms"] = NowMS() + timer.Value<long>("speed_change_time_ms");
    }

    // The server's clock runs with the player loop's time (a `wait` moves it too), from the wall clock at the session start.
    private static long NowMS()
    {
        return s_clockBaseMS + (long)(UnityEngine.Time.realtimeSinceStartup * 1000f);
    }

    private static KeyValuePair<string, string> Reply(string type, JToken body)
    {
        return new KeyValuePair<string, string>(type, body.ToString(Formatting.None));
    }

    // A CoreData constant, or the game's own default when the data leaves it out.
    private static long Const(string name, long fallback)
    {
        JToken value = s_coreData["core_data"][name];
        return value != null ? value.Value<long>() : fallback;
    }

    private static long[] ConstArray(string name)
    {
        JArray array = s_coreData["core_data"][name] as JArray;
        return array != null ? array.Select(v => v.Value<long>()).ToArray() : new long[0];
    }

    private static long Get(string field)
    {
        return s_player.Value<long?>(field) ?? 0;
    }

    // Changes a player amount, not below 0 and, given a cap, not over it (unless it was over it already).
    private static void Change(string field, long delta, string capField = null)
    {
        long value = Math.Max(0L, Get(field) + delta);
        if (capField != null && delta > 0) value = Math.Min(value, Math.Max(Get(capField), Get(field)));
        s_player[field] = value;
    }

    public static List<KeyValuePair<string, string>> Handle(string messageType, string json)
    {
        if (s_player == null || messageType == "Login") LoadAll();
        JObject msg = JObject.Parse(json);
        List<KeyValuePair<string, string>> replies = new List<KeyValuePair<string, string>>();
        switch (messageType)
        {
            case "Login":
                replies.Add(Reply("ServerTime", new JObject { { "time_ms", NowMS() } }));
                replies.Add(Reply("Manifest", s_manifest));
                replies.Add(Reply("CoreData", s_coreData));
                replies.Add(Reply("Player", CurrentPlayer()));
                AddLoginNews(replies);
                break;
            case "RequestPlayer":
                if (msg.Value<bool>("resupplied")) Resupply();
                replies.Add(Reply("ServerTime", new JObject { { "time_ms", NowMS() } }));
                replies.Add(Reply("Player", CurrentPlayer()));
                break;
            case "VisitDungeonRequest":
                JToken visited = s_raids["friends"][msg.Value<string>("user_id") ?? string.Empty];
                replies.Add(visited != null ? Reply("VisitDungeon", new JObject { { "player", visited["player"] } }) : FriendNotFound(msg.Value<string>("user_id")));
                break;
            case "ReplayRequest":
                JObject replay = s_replays[msg.Value<string>("replay_name") ?? string.Empty] as JObject;
                if (replay == null)
                {
                    s_received.Add(new KeyValuePair<string, string>(messageType, json));
                    break;
                }
                // the defender is this player: the replay plays on the dungeon as it stands
                replay = (JObject)replay.DeepClone();
                replay["player_data"] = CurrentPlayer().ToString(Formatting.None);
                replies.Add(Reply("Replay", replay));
                break;
            case "MsgType_PurchaseMana":
            case "MsgType_CombatManaPurchase":
                long toFill = Math.Max(0L, Get("max_mana") - Get("mana"));
                Change("gems", -ManaGemCost(toFill));
                s_player["mana"] = Get("max_mana");
                break;
            case "MsgType_PurchaseResources":
                long amount = msg.Value<long>("amount");
                Change("gems", -ResourceGemCost(amount));
                if (msg.Value<int>("resource_type") == 0) Change("gold", amount, "max_gold");
                else Change("stone", amount, "max_stone");
                break;
            case "MsgType_PurchaseBoost":
                JToken boost = s_coreData["boosts"]["boosts"].FirstOrDefault(b => b.Value<uint>("id") == msg.Value<uint>("boost_id"));
                if (boost != null)
                {
                    Change("gems", -boost.Value<long>("gem_cost"));
                    JObject granted = new JObject { { "boost_id", boost["id"] }, { "end_time_ms", NowMS() + boost.Value<long>("duration_s") * 1000 } };
                    Array(s_player, "active_boosts").Add(granted);
                    // it cannot be bought again while it lasts
                    replies.Add(Reply("BoostGranted", new JObject(granted.Properties()) { { "cooldown_ms", boost.Value<long>("duration_s") * 1000 } }));
                }
                break;
            case "MsgType_DreadstoneToGemsConversion":
                long stones = Math.Min(msg.Value<long>("num_dreadstone"), Get("dreadstones"));
                Change("dreadstones", -stones);
                Change("gems", stones);
                break;
            case "MsgType_SubmitEmailAddressRequest":
                bool signedUp = s_player.Value<bool>("email_reward_claimed");
                if (!signedUp)
                {
                    long gems = Const("email_sign_up_gem_reward_amount", 5);
                    Change("gems", gems);
                    s_player["email_reward_claimed"] = true;
                    replies.Add(Reply("ResourceGrant", new JObject { { "gems", gems }, { "source", "email_sign_up" } }));
                }
                replies.Add(Reply("SubmitEmailAddressResponse", new JObject { { "status", signedUp ? 1 : 0 } })); // 1: ERROR_ALREADY_SIGNED_UP
                break;
            case "MsgType_DisplayedSpenderConversionOffer":
                s_player["acknowledged_spender_conversion_offer"] = true;
                break;
            case "MsgType_RequestDailyLoginRewards":
                ClaimTribute(msg["friends"].Count());
                break;
            case "MsgType_ValidatePurchaseRequest":
                JObject validation = ValidatePurchase(msg.Value<string>("transaction_id"), msg.Value<string>("sku"));
                replies.Add(Reply("ValidatePurchaseResponse", validation));
                // the first purchase while the spender offer runs wins the offer's imp
                if (validation.Value<bool>("success") && s_player["spender_conversion_offer_start_time"] != null && Get("spender_conversion_offer_start_time") >= 0
                    && NowMS() < Get("spender_conversion_offer_start_time") + Get("spender_conversion_offer_duration_ms"))
                {
                    s_player["spender_conversion_offer_start_time"] = -1;
                    Change("num_imps", 1);
                    replies.Add(Reply("SpenderConversionReward", new JObject()));
                }
                break;
            case "MsgType_SlotSpinRequest":
                replies.Add(Reply("SlotSpinResponse", new JObject()));
                break;
            case "MsgType_LeaderboardRequest":
                replies.Add(Reply("LeaderboardData", Leaderboard(msg)));
                break;
            case "MsgType_UpdateDigQueue":
                foreach (JToken pos in msg["cube_positions"]) SetDigTag(pos.Value<int>("x"), pos.Value<int>("y"), msg.Value<bool>("new_value"));
                break;
            case "MsgType_CubeDigCanceled":
                SetDigTag(msg["cube_position"].Value<int>("x"), msg["cube_position"].Value<int>("y"), false);
                break;
            case "MsgType_CubeFilled":
                Rocks()[msg["cube_position"].Value<int>("x")][msg["cube_position"].Value<int>("y")] = 1; // DTT_SOFT_ROCK
                break;
            case "MsgType_PlaceBuilding":
            case "MsgType_UpgradeBuilding":
            case "MsgType_CancelBuilding":
            case "MsgType_AccelerateJob":
            case "MsgType_RearmTraps":
            case "MsgType_SummonCreature":
                Build(messageType, msg);
                break;
            case "MsgType_RequestPvpMatch":
            case "MsgType_RequestPveMatch":
            case "MsgType_ChallengePlayerDataRequest":
                JObject match = Match(messageType, msg);
                replies.Add(match != null ? Reply("Match", match) : FriendNotFound(msg.Value<string>("target_friend_id")));
                break;
            case "MsgType_SpellCast":
                JToken spell = (s_coreData["spell_defs"] ?? new JArray()).FirstOrDefault(d => d.Value<string>("spell_name") == msg.Value<string>("name"));
                JToken tier = spell != null ? spell["tiers"].ElementAtOrDefault(msg.Value<int>("tier")) : null;
                // a challenge's mana is its own, not the player's
                if (tier != null && (s_match == null || s_match.Value<int>("combat_type") != 6)) Change("mana", -tier.Value<long>("mana_cost"));
                break;
            case "MsgType_WaveComplete":
                JToken waves = s_match != null && s_match["defense_raid"] != null ? s_match["defense_raid"]["waves"] : new JArray();
                int done = s_match != null ? s_match.Value<int>("waves_completed") : 0;
                JToken waveReward = done < waves.Count() ? waves[done]["reward"] : null;
                if (waveReward != null)
                {
                    // the wave's reward is the player's at once; the combat's result counts it in its loot
                    Change("mana", waveReward.Value<long>("mana"), "max_mana");
                    Change("gold", waveReward.Value<long>("gold"), "max_gold");
                    Change("stone", waveReward.Value<long>("stone"), "max_stone");
                    s_match["granted_gold"] = s_match.Value<long>("granted_gold") + waveReward.Value<long>("gold");
                    s_match["granted_stone"] = s_match.Value<long>("granted_stone") + waveReward.Value<long>("stone");
                }
                if (s_match != null) s_match["waves_completed"] = done + 1;
                break;
            case "MsgType_CombatEnd":
                // a PvP opponent skipped ("next") before any unit or spell was used has no result
                if (s_match == null || (s_match.Value<int>("combat_type") == 1 && !(msg["creatures"] ?? new JObject()).HasValues && !(msg["spells"] ?? new JObject()).HasValues))
                {
                    replies.Add(Reply("CombatResultFailed", new JObject()));
                    break;
                }
                JToken chest = EndCombat(msg);
                replies.Add(Reply("CombatResult", msg));
                if (chest != null) replies.Add(Reply("Reward", chest));
                break;
            case "MsgType_GuildInfoRequest":
            case "MsgType_GuildSearchRequest":
            case "MsgType_JoinGuildRequest":
            case "MsgType_CreateGuildRequest":
            case "MsgType_GuildPlayerQuitRequest":
            case "MsgType_GuildChatRequest":
            case "MsgType_GuildDonateGoldRequest":
            case "MsgType_GuildInviteRequest":
            case "MsgType_GuildArmyTotalRequest":
            case "MsgType_GuildArmyTransactionRequest":
            case "MsgType_ResetArmyWithdrawalCooldownRequest":
                // each request's answer is its ...Response (MsgType_JoinGuildRequest -> JoinGuildResponse)
                replies.Add(Reply(messageType.Substring("MsgType_".Length).Replace("Request", "Response"), Guild(messageType, msg)));
                break;
            default:
                s_received.Add(new KeyValuePair<string, string>(messageType, json));
                break;
        }
        return replies;
    }

    private static JArray Array(JToken owner, string name)
    {
        if (!(owner[name] is JArray)) owner[name] = new JArray();
        return (JArray)owner[name];
    }

    // The player as it stands now: dig jobs whose time is up have become floor, and what was buried there is the player's;
    // buildings whose build time is up have their next tier; portals whose summon time is up have given their creature.
    private static JObject CurrentPlayer()
    {
        FinishBuildsAndSummons();
        JArray tags = Array(s_player["dungeon"], "dig_tags");
        foreach (JToken tag in tags.ToList())
        {
            if (tag.Value<long>("start_time") + tag.Value<long>("duration_ms") > NowMS()) continue;
            int x = tag["position"].Value<int>("x"), y = tag["position"].Value<int>("y");
            Rocks()[x][y] = 0; // DTT_FLOOR
            tag.Remove();
            foreach (JToken buried in Array(s_player["dungeon"], "resources").Where(r => r.Value<int>("x") == x && r.Value<int>("y") == y).ToList())
            {
                if (buried.Value<int>("resource_type") == 0) Change("gold", buried.Value<long>("amount"), "max_gold"); // DCRT_GOLD
                else Change("stone", buried.Value<long>("amount"), "max_stone");
                buried.Remove();
            }
        }
        return s_player;
    }

    // What the player's data holds for the login: the achievements unlocked, the guild tournament news (a reward is paid once) and the spender offer.
    private static void AddLoginNews(List<KeyValuePair<string, string>> replies)
    {
        foreach (JToken unlocked in Array(s_player, "unlocked_achievements")) replies.Add(Reply("AchievementUnlocked", unlocked));
        s_player.Remove("unlocked_achievements");
        JObject tournament = s_player["tournament"] as JObject;
        if (tournament != null)
        {
            if (tournament["status"] != null) replies.Add(Reply("TournamentStatusResponse", tournament["status"]));
            if (tournament["results"] != null) replies.Add(Reply("TournamentResults", tournament["results"]));
            if (tournament["reward"] != null)
            {
                replies.Add(Reply("TournamentReward", tournament["reward"]));
                Change("gems", tournament["reward"].Value<long>("gems"));
                Change("dreadstones", tournament["reward"].Value<long>("dreadstones"));
                tournament.Remove("reward");
            }
        }
        if (Get("spender_conversion_offer_start_time") >= 0 && s_player["spender_conversion_offer_start_time"] != null &&
            !s_player.Value<bool>("acknowledged_spender_conversion_offer"))
        {
            replies.Add(Reply("SpenderConversionOffer", new JObject {
                { "start_time_ms", s_player["spender_conversion_offer_start_time"] },
                { "duration_ms", s_player["spender_conversion_offer_duration_ms"] } }));
        }
    }

    // The gems a mana refill costs (CoreData's refill_mana_gem_cost_*).
    private static long ManaGemCost(long toFill)
    {
        return toFill == 0 ? 0 : Const("refill_mana_gem_cost_base", 0) + Math.Max(1L, (long)(toFill * s_coreData["core_data"].Value<float?>("refill_mana_gem_cost_per_mana").GetValueOrDefault(1f)));
    }

    // The resupply after a raid, as the client's offer prices it: the creatures the raid used (their gold at the
    // player's tier, in gems as a resource pack) and the missing mana; paid in gems, it puts both back.
    private static void Resupply()
    {
        JObject used = s_resupply;
        s_resupply = null;
        if (used == null) return;
        long gold = 0;
        List<JProperty> units = new List<JProperty>();
        foreach (JProperty unit in used.Properties())
        {
            JToken def = CreatureDef(unit.Name);
            if (def == null || def.Value<bool>("immortal")) continue;
            JToken tier = Array(s_player, "creature_tiers").FirstOrDefault(t => t.Value<string>("creature") == unit.Name);
            JArray tiers = (JArray)def["tiers"];
            gold += tiers[Math.Min(tier != null ? tier.Value<int>("tier") : 0, tiers.Count - 1)].Value<long>("gold_cost") * unit.Value.Value<long>();
            units.Add(unit);
        }
        long cost = ResourceGemCost(gold) + ManaGemCost(Math.Max(0L, Get("max_mana") - Get("mana")));
        if (Get("gems") < cost) return;
        Change("gems", -cost);
        s_player["mana"] = Math.Max(Get("max_mana"), Get("mana"));
        JArray army = Array(s_player["army"], "army_list");
        foreach (JProperty unit in units)
        {
            JToken entry = army.FirstOrDefault(c => c.Value<string>("creature") == unit.Name);
            if (entry == null) army.Add(entry = new JObject { { "creature", unit.Name }, { "count", 0 } });
            entry["count"] = entry.Value<long>("count") + unit.Value.Value<long>();
        }
    }

    // The gems a resource pack costs, by the store's steps (CoreData's purchase_resources_*).
    private static long ResourceGemCost(long resources)
    {
        long[] at = ConstArray("purchase_resources_at"), divide = ConstArray("purchase_resources_divide"), add = ConstArray("purchase_resources_add");
        int i = 1;
        while (i < at.Length && resources >= at[i]) ++i;
        --i;
        return i < divide.Length && i < add.Length && divide[i] != 0 ? resources / divide[i] + add[i] : 0;
    }

    // The friend tribute for this many friends who play, and the bonus for a new highest friend count.
    private static void ClaimTribute(int friends)
    {
        s_player["last_daily_login_claimed_timestamp_ms"] = NowMS();
        JToken reward = null;
        foreach (JToken entry in s_coreData["core_data"]["daily_login_rewards"] ?? new JArray())
        {
            if (friends < entry.Value<int>("min_friends")) break;
            reward = entry;
        }
        if (reward != null)
        {
            Change("gems", reward.Value<long>("gems"));
            Change("dreadstones", reward.Value<long>("dreadstone"));
        }
        JToken more = s_coreData["core_data"]["more_friends_reward"];
        if (friends > Get("highest_friend_count") && more != null)
        {
            s_player["highest_friend_count"] = friends;
            Change("gems", more.Value<long>("gems"));
            Change("dreadstones", more.Value<long>("dreadstone"));
        }
    }

    // A store transaction grants the gems of its sku, once.
    private static JObject ValidatePurchase(string transactionId, string sku)
    {
        JArray validated = Array(s_player, "validated_transactions");
        JToken pack = s_store["gem_packs"].FirstOrDefault(p => p.Value<string>("sku") == sku);
        bool success = pack != null && !string.IsNullOrEmpty(transactionId) && !validated.Any(t => t.Value<string>() == transactionId);
        long gems = success ? pack.Value<long>("gems") : 0;
        if (success)
        {
            validated.Add(transactionId);
            Change("gems", gems);
        }
        return new JObject { { "success", success }, { "transaction_id", transactionId }, { "gems", gems } };
    }

    // The 0-based place on the board: the player among the raids' players (evil, attack, hearts), or the player's guild
    // among the guilds (guild elo, tournament points).
    private static JObject Leaderboard(JObject msg)
    {
        int scoreType = msg.Value<int>("score_type");
        int rank;
        if (scoreType <= 2)
        {
            string field = new[] { "elo_rating", "combat_points_lifetime", "dungeon_hearts_destroyed" }[scoreType];
            long own = Get(field);
            rank = s_raids["pvp"].Count(p => (p["player"].Value<long?>(field) ?? 0) > own);
        }
        else
        {
            Func<JToken, long> score = g => scoreType == 3 ? g["guild"].Value<long>("elo") : g["tournament_status"]?.Value<long?>("tournament_points") ?? 0;
            JObject guild = PlayersGuild();
            long own = guild != null ? score(guild) : 0;
            rank = s_guilds["guilds"].Count(g => score(g) > own);
        }
        return new JObject { { "leaderboard_type", msg["leaderboard_type"] }, { "score_type", msg["score_type"] }, { "rank", rank } };
    }

    private static JArray Rocks()
    {
        return (JArray)s_player["dungeon"]["rocks"];
    }

    // Tags a rock for digging (its time from CoreData's mine_time_* by the rock kind) or takes the tag off.
    private static void SetDigTag(int x, int y, bool tagged)
    {
        JArray tags = Array(s_player["dungeon"], "dig_tags");
        JToken tag = tags.FirstOrDefault(t => t["position"].Value<int>("x") == x && t["position"].Value<int>("y") == y);
        if (!tagged)
        {
            if (tag != null) tag.Remove();
            return;
        }
        string[] kinds = { null, "soft_rock", "alt_rock", "hard_rock", "golden_oldie", "punk_rock" };
        int kind = Rocks()[x].Value<int>(y);
        if (tag != null || kind <= 0 || kind >= kinds.Length) return;
        tags.Add(new JObject { { "position", new JObject { { "x", x }, { "y", y } } }, { "start_time", NowMS() },
            { "duration_ms", Const("mine_time_" + kinds[kind], 1) * 1000 } });
    }

    #region building and summons

    // A building's tier in CoreData (a tier below 0 is the first one), or null past the last.
    private static JToken BuildingTier(string type, int tier)
    {
        JToken def = s_coreData["building_defs"].FirstOrDefault(d => d.Value<string>("building_name") == type);
        return def != null ? def["tiers"].ElementAtOrDefault(Math.Max(0, tier)) : null;
    }

    // What a building or creature tier costs, picked as the client's GetCost picks it: the player field paid, the amount.
    private static KeyValuePair<string, long> Cost(JToken tier)
    {
        foreach (string[] cost in new[] { new[] { "dreadstone_cost", "dreadstones" }, new[] { "combat_points_cost", "combat_points_deductable" }, new[] { "stone_cost", "stone" } })
            if ((tier.Value<long?>(cost[0]) ?? 0) > 0) return new KeyValuePair<string, long>(cost[1], tier.Value<long>(cost[0]));
        return new KeyValuePair<string, long>("gold", tier.Value<long?>("gold_cost") ?? 0);
    }

    // Changes the player by a percent of a cost: -100 pays it; a cancel's refund gives a share back.
    private static void Pay(KeyValuePair<string, long> cost, long percent = -100)
    {
        Change(cost.Key, cost.Value * percent / 100, cost.Key == "gold" || cost.Key == "stone" ? "max_" + cost.Key : null);
    }

    // How long a building's next tier takes to build.
    private static long BuildTimeMS(JToken building)
    {
        JToken next = BuildingTier(building.Value<string>("type"), building.Value<int>("tier") + 1);
        return next != null ? next.Value<long>("build_time_s") * 1000 : 0;
    }

    // CoreData.GetRushGems: the gems that finish a job with this much time left.
    private static long RushGems(long timeLeftMS)
    {
        long[] at = ConstArray("rush_gems_at_m"), multiply = ConstArray("rush_gems_h_multiply"), add = ConstArray("rush_gems_add");
        timeLeftMS = Math.Max(0L, timeLeftMS - 1);
        int i = 1;
        while (i < at.Length && timeLeftMS >= at[i] * 60 * 1000) ++i;
        --i;
        return i < multiply.Length && i < add.Length ? Math.Max(1L, multiply[i] * timeLeftMS / (60 * 60 * 1000) + add[i]) : 0;
    }

    private static JObject SummonTimer(JToken creature, long start)
    {
        return new JObject { { "start_time_ms", start }, { "duration_ms", creature.Value<long>("summon_time_s") * 1000 }, { "speed_percent", 100 }, { "speed_change_time_ms", start } };
    }

    private static JToken CreatureDef(string type)
    {
        return s_coreData["creature_defs"].FirstOrDefault(d => d.Value<string>("unit_name") == type);
    }

    // The dungeon's messages: a building placed or upgraded (paid), a build called off (CoreData's share refunded), a dig
    // or build rushed (CoreData's rush gems), spent traps rearmed, and a creature summoned through one of the heart's
    // four portals (or queued until one is free).
    private static void Build(string messageType, JObject msg)
    {
        JToken pos = msg["position"];
        JToken building = pos == null ? null : s_player["dungeon"]["buildings"].FirstOrDefault(b => b.Value<int>("x") == pos.Value<int>("x") && b.Value<int>("y") == pos.Value<int>("y"));
        bool underWay = building != null && building.Value<long>("build_start_time") > 0;
        switch (messageType)
        {
            case "MsgType_PlaceBuilding":
                JToken first = BuildingTier(msg.Value<string>("building_type"), 0);
                if (first == null || building != null) return;
                Pay(Cost(first));
                Array(s_player["dungeon"], "buildings").Add(new JObject { { "type", msg["building_type"] }, { "tier", -1 }, { "x", pos["x"] }, { "y", pos["y"] }, { "build_start_time", NowMS() } });
                break;
            case "MsgType_UpgradeBuilding":
                JToken next = building != null ? BuildingTier(building.Value<string>("type"), building.Value<int>("tier") + 1) : null;
                if (next == null || underWay) return;
                Pay(Cost(next));
                building["build_start_time"] = NowMS();
                break;
            case "MsgType_CancelBuilding":
                if (!underWay) return;
                Pay(Cost(BuildingTier(building.Value<string>("type"), building.Value<int>("tier") + 1)), Const("cancel_building_refund_percent", 0));
                if (building.Value<int>("tier") < 0) building.Remove();
                else building["build_start_time"] = 0;
                break;
            case "MsgType_AccelerateJob":
                JToken tag = Array(s_player["dungeon"], "dig_tags").FirstOrDefault(t => t["position"].Value<int>("x") == pos.Value<int>("x") && t["position"].Value<int>("y") == pos.Value<int>("y"));
                if (tag != null)
                {
                    Change("gems", -RushGems(tag.Value<long>("start_time") + tag.Value<long>("duration_ms") - NowMS()));
                    tag["duration_ms"] = Math.Max(0L, NowMS() - tag.Value<long>("start_time"));
                }
                else if (underWay)
                {
                    Change("gems", -RushGems(building.Value<long>("build_start_time") + BuildTimeMS(building) - NowMS()));
                    building["build_start_time"] = NowMS() - BuildTimeMS(building);
                }
                break;
            case "MsgType_RearmTraps":
                foreach (JToken at in msg["positions"])
                {
                    JToken trap = s_player["dungeon"]["buildings"].FirstOrDefault(b => b.Value<int>("x") == at.Value<int>("x") && b.Value<int>("y") == at.Value<int>("y") && b.Value<bool>("consumed"));
                    if (trap == null) continue;
                    Change("gold", -(BuildingTier(trap.Value<string>("type"), trap.Value<int>("tier")).Value<long?>("gold_rearm_cost") ?? 0));
                    trap["consumed"] = false;
                }
                break;
            default: // MsgType_SummonCreature
                JToken creature = CreatureDef(msg.Value<string>("creature_type"));
                if (creature == null || creature.Value<bool>("immortal")) return;
                JToken known = Array(s_player, "creature_tiers").FirstOrDefault(c => c.Value<string>("creature") == msg.Value<string>("creature_type"));
                Pay(Cost(creature["tiers"].ElementAtOrDefault(known != null ? known.Value<int>("tier") : 0) ?? creature["tiers"].Last()));
                JArray portals = Array(s_player, "portals");
                if (portals.Count < 4) portals.Add(new JObject { { "creature_type", msg["creature_type"] }, { "summon_timer", SummonTimer(creature, NowMS()) } });
                else Array(s_player, "summon_queue").Add(msg["creature_type"]);
                break;
        }
    }

    // Builds whose time is up reach their next tier; a portal whose summon is done gives the army its creature, and the
    // next queued summon takes the portal from then on (earliest first, as the time passed).
    private static void FinishBuildsAndSummons()
    {
        foreach (JToken building in s_player["dungeon"]["buildings"].Where(b => b.Value<long>("build_start_time") > 0 && b.Value<long>("build_start_time") + BuildTimeMS(b) <= NowMS()))
        {
            building["tier"] = building.Value<int>("tier") + 1;
            building["build_start_time"] = 0;
        }
        JArray portals = Array(s_player, "portals"), queue = Array(s_player, "summon_queue");
        Func<JToken, long> end = p => p["summon_timer"].Value<long>("start_time_ms") + p["summon_timer"].Value<long>("duration_ms");
        JToken done;
        while ((done = portals.Where(p => end(p) <= NowMS()).OrderBy(end).FirstOrDefault()) != null)
        {
            string type = done.Value<string>("creature_type");
            JToken entry = Array(s_player["army"], "army_list").FirstOrDefault(c => c.Value<string>("creature") == type);
            if (entry == null) Array(s_player["army"], "army_list").Add(entry = new JObject { { "creature", type }, { "count", 0 } });
            entry["count"] = entry.Value<long>("count") + 1;
            if (queue.Count == 0)
            {
                done.Remove();
                continue;
            }
            done["creature_type"] = queue[0];
            done["summon_timer"] = SummonTimer(CreatureDef(queue[0].Value<string>()), end(done));
            queue.RemoveAt(0);
        }
    }

    #endregion

    // The opponent of a match from raids.json: a PvP player, a friend's dungeon by the friend's id (null when no player
    // of the game is linked to that id), a campaign raid by name, or a challenge by name.
    private static JObject Match(string messageType, JObject msg)
    {
        // the offer after a raid lasts until the next match
        if (msg.Value<bool>("request_resupply")) Resupply();
        s_resupply = null;
        JObject match = new JObject();
        if (messageType == "MsgType_RequestPvpMatch")
        {
            JArray players = (JArray)s_raids["pvp"];
            ulong target = msg.Value<ulong>("target_player_id");
            JToken friend = s_raids["friends"][msg.Value<string>("target_friend_id") ?? string.Empty];
            if (friend == null && !string.IsNullOrEmpty(msg.Value<string>("target_friend_id"))) return null;
            JToken found = friend ?? players.FirstOrDefault(p => p["player"].Value<ulong>("id") == target) ?? players[0];
            match["combat_type"] = msg.Value<bool>("raid_self") || friend != null ? 4 : 1; // CT_TRIAL, CT_PVP
            if (target == 0 && !msg.Value<bool>("raid_self") && string.IsNullOrEmpty(msg.Value<string>("target_friend_id")))
            {
                long[] costs = ConstArray("matchmaking_gold_cost");
                JToken heart = s_player["dungeon"]["buildings"].FirstOrDefault(b => b.Value<string>("type") == "dungeon_heart");
                if (costs.Length > 0) Change("gold", -costs[Math.Max(0, Math.Min(heart != null ? heart.Value<int>("tier") : 0, costs.Length - 1))]);
            }
            match["player"] = msg.Value<bool>("raid_self") ? s_player.DeepClone() : found["player"];
            match["revenge"] = target != 0;
        }
        else if (messageType == "MsgType_RequestPveMatch")
        {
            int type = msg.Value<int>("pve_type"); // PMT_Attack 1, PMT_Defense 2, PMT_RaidSelf 3
            JToken raid = s_raids["pve"][msg.Value<string>("raid_name") ?? string.Empty];
            match["raid_name"] = msg["raid_name"];
            match["combat_type"] = type == 1 ? 2 : type == 2 ? 3 : 4; // CT_PVE_ATTACK, CT_PVE_DEFENSE, CT_TRIAL
            match["player"] = s_player.DeepClone();
            if (type == 1 && raid != null)
            {
                // the campaign dungeon holds the loot the player has not taken yet
                JObject opponent = (JObject)raid["player"].DeepClone();
                JToken record = Array(s_player, "completed_pve_raids").FirstOrDefault(r => r.Value<string>("raid_name") == msg.Value<string>("raid_name"));
                opponent["gold"] = Math.Max(0L, opponent.Value<long>("gold") - (record != null ? record.Value<long>("gold_plundered") : 0));
                opponent["stone"] = Math.Max(0L, opponent.Value<long>("stone") - (record != null ? record.Value<long>("stone_plundered") : 0));
                match["player"] = opponent;
                match["attack_raid"] = new JObject { { "dungeon_name", msg["raid_name"] }, { "gold", opponent["gold"] }, { "stone", opponent["stone"] } };
            }
            if (type == 2 && raid != null) match["defense_raid"] = raid["defense_raid"];
        }
        else
        {
            JToken challenge = s_raids["challenges"][msg.Value<string>("challenge_name") ?? string.Empty];
            match["challenge_name"] = msg["challenge_name"];
            match["combat_type"] = 6; // CombatType_PvpRaid
            match["player"] = challenge != null ? challenge["player"] : s_raids["pvp"][0]["player"];
        }
        s_match = match;
        return match;
    }

    // The refusal of a visit or test of a friend with no dungeon on the server (no player linked to that id).
    private static KeyValuePair<string, string> FriendNotFound(string friendId)
    {
        return Reply("FriendNotFound", new JObject { { "user_id", friendId } });
    }

    // The combat's result on the player: resources taken, trophies, the streak, the creatures deployed gone, campaign records.
    // Returns the reward chest the result earned (the first clear of a challenge), else null.
    private static JToken EndCombat(JObject summary)
    {
        if (s_match.Value<int>("combat_type") == 1)
        {
            // a PvP result allows the defender's revenge unless it was one; a win in a streak pays its bonus on the loot
            summary["allow_revenge"] = !s_match.Value<bool>("revenge");
            JToken streak = (s_coreData["core_data"]["win_streak_raid_bonuses"] ?? new JArray()).LastOrDefault(b => b.Value<long>("streak") <= Get("win_streak") + 1);
            long gold = Math.Max(0L, summary.Value<long>("gold")) * (streak != null ? streak.Value<long>("bonus_percent") : 0) / 100;
            long stone = Math.Max(0L, summary.Value<long>("stone")) * (streak != null ? streak.Value<long>("bonus_percent") : 0) / 100;
            if (summary.Value<bool>("victory") && gold + stone > 0)
            {
                summary["gold"] = summary.Value<long>("gold") + gold;
                summary["stone"] = summary.Value<long>("stone") + stone;
                summary["resource_bonus_awarded"] = true;
                summary["resource_bonuses"] = new JArray(new JObject { { "type", "SCOREBOARD_RESOURCE_BONUS_WIN_STREAK" }, { "gold", gold }, { "stone", stone } });
            }
        }
        // a defense's wave rewards in its loot were granted as each wave fell
        Change("gold", summary.Value<long>("gold") - s_match.Value<long>("granted_gold"), "max_gold");
        Change("stone", summary.Value<long>("stone") - s_match.Value<long>("granted_stone"), "max_stone");
        Change("gems", summary.Value<long>("gems") - summary.Value<long>("revive_gems"));
        Change("dreadstones", summary.Value<long>("dreadstone"));
        Change("elo_rating", summary.Value<long>("elo_delta"));
        if (s_match.Value<int>("combat_type") == 1) s_player["win_streak"] = summary.Value<bool>("victory") ? Get("win_streak") + 1 : 0;
        JArray army = Array(s_player["army"], "army_list");
        foreach (JProperty used in (summary["creatures"] as JObject ?? new JObject()).Properties())
        {
            JToken entry = army.FirstOrDefault(c => c.Value<string>("creature") == used.Name);
            if (entry != null) entry["count"] = Math.Max(0L, entry.Value<long>("count") - used.Value.Value<long>());
        }
        if (summary.Value<bool>("active_immortal_knocked_down")) KnockDown(summary.Value<string>("active_immortal_used"));
        s_resupply = (JObject)(summary["creatures"] as JObject ?? new JObject()).DeepClone();
        int combatType = s_match.Value<int>("combat_type");
        JToken chest = null;
        if (combatType == 6 && summary.Value<bool>("victory"))
        {
            // the first clear of a challenge pays its gem reward, which the client shows in the reward chest
            string cleared = s_match.Value<string>("challenge_name");
            JToken challenge = (s_coreData["challenges"]["challenges"] ?? new JArray()).FirstOrDefault(c => c.Value<string>("challenge_name") == cleared);
            JArray done = Array(s_player, "completed_challenges");
            if (challenge != null && !done.Any(c => c.Value<string>() == cleared))
            {
                done.Add(cleared);
                Change("gems", challenge.Value<long>("gem_reward"));
                chest = new JObject { { "gems", challenge["gem_reward"] }, { "reason", "challenge_" + cleared } };
            }
        }
        if (combatType == 2 || combatType == 3)
        {
            JArray records = Array(s_player, "completed_pve_raids");
            string name = s_match.Value<string>("raid_name");
            JToken record = records.FirstOrDefault(r => r.Value<string>("raid_name") == name);
            if (record == null) records.Add(record = new JObject { { "raid_name", name }, { "type", combatType == 2 ? 0 : 1 } }); // RAID_ATTACK, RAID_DEFEND
            record["gold_plundered"] = record.Value<long>("gold_plundered") + Math.Max(0L, summary.Value<long>("gold"));
            record["stone_plundered"] = record.Value<long>("stone_plundered") + Math.Max(0L, summary.Value<long>("stone"));
            record["victory"] = record.Value<bool>("victory") || summary.Value<bool>("victory");
        }
        s_match = null;
        return chest;
    }

    // The player's immortal that fell in a raid (not revived) recovers for its tier's knock_down_time_m (CoreData).
    private static void KnockDown(string immortal)
    {
        JToken owned = Array(s_player["army"], "owned_immortals").FirstOrDefault(i => i.Value<string>("immortal_type") == immortal);
        JToken def = (s_coreData["creature_defs"] ?? new JArray()).FirstOrDefault(d => d.Value<string>("unit_name") == immortal);
        if (owned == null || def == null) return;
        JToken level = Array(s_player, "creature_tiers").FirstOrDefault(t => t.Value<string>("creature") == immortal);
        JToken tier = def["tiers"][Math.Min(level != null ? level.Value<int>("tier") : 0, def["tiers"].Count() - 1)];
        owned["knockdown_timer"] = new JObject { { "start_time_ms", NowMS() }, { "duration_ms", tier.Value<long>("knock_down_time_m") * 60000 },
            { "speed_percent", 100 }, { "speed_change_time_ms", NowMS() } };
    }

    #region guilds

    private static JObject PlayersGuild()
    {
        ulong id = s_player.Value<ulong?>("guild_id") ?? 0;
        return (JObject)s_guilds["guilds"].FirstOrDefault(g => g["guild"].Value<ulong>("guild_id") == id && id != 0);
    }

    private static JObject Record(JToken guild)
    {
        JObject record = (JObject)guild["guild"].DeepClone();
        record["member_count"] = guild["members"].Count();
        return record;
    }

    private static void SetPlayersGuild(JToken guild)
    {
        s_player["guild_id"] = guild != null ? guild["guild"]["guild_id"] : 0;
        s_player["guild_name"] = guild != null ? guild["guild"]["guild_name"] : string.Empty;
        s_player["guild_icon"] = guild != null ? guild["guild"]["guild_icon"] : 0;
    }

    private static JObject Member(uint rank)
    {
        return new JObject { { "player_id", s_player["id"] }, { "player_name", s_player["dungeon_name"] }, { "rank", rank }, { "elo", s_player["elo_rating"] } };
    }

    // The guild messages: the player's guild, search, join, create, quit, chat, donations, invites and the guild army.
    private static JObject Guild(string messageType, JObject msg)
    {
        JObject guild = PlayersGuild();
        JArray guilds = (JArray)s_guilds["guilds"];
        switch (messageType)
        {
            case "MsgType_GuildInfoRequest":
                if (guild == null) return new JObject();
                JObject info = new JObject { { "guild", Record(guild) } };
                foreach (string field in new[] { "description", "gold_donated", "achievements", "members", "notifications", "tournament_status" })
                    if (guild[field] != null) info[field] = guild[field];
                return info;
            case "MsgType_GuildSearchRequest":
                string text = msg.Value<string>("search_text") ?? string.Empty;
                return new JObject { { "status", 0 }, { "guilds", new JArray(guilds
                    .Where(g => g["guild"].Value<string>("guild_name").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(Record)) } };
            case "MsgType_JoinGuildRequest":
                JToken joined = guilds.FirstOrDefault(g => g["guild"].Value<ulong>("guild_id") == msg.Value<ulong>("guild_id"));
                if (guild != null || joined == null || joined["guild"].Value<int>("recruiting_status") != 0) return new JObject { { "status", 1 } };
                Array(joined, "members").Add(Member(0));
                SetPlayersGuild(joined);
                return new JObject { { "status", 0 } };
            case "MsgType_CreateGuildRequest":
                string name = msg.Value<string>("guild_name") ?? string.Empty;
                long cost = Const("guild_creation_gem_cost", 200);
                if (guild != null || name.Trim().Length == 0 || Get("gems") < cost || guilds.Any(g => g["guild"].Value<string>("guild_name") == name))
                    return new JObject { { "status", 1 } };
                ulong newId = guilds.Select(g => g["guild"].Value<ulong>("guild_id")).DefaultIfEmpty(0ul).Max() + 1;
                JObject created = new JObject {
                    { "guild", new JObject { { "guild_id", newId }, { "guild_name", name }, { "guild_icon", msg["guild_icon"] }, { "guild_level", 1 },
                        { "elo", s_player["elo_rating"] }, { "recruiting_status", msg["recruiting_status"] } } },
                    { "members", new JArray(Member(1)) } };
                guilds.Add(created);
                Change("gems", -cost);
                SetPlayersGuild(created);
                return new JObject { { "status", 0 }, { "new_guild_id", newId } };
            case "MsgType_GuildPlayerQuitRequest":
                if (guild == null) return new JObject { { "status", 1 } };
                guild["members"].First(m => m.Value<ulong>("player_id") == s_player.Value<ulong>("id")).Remove();
                SetPlayersGuild(null);
                return new JObject { { "status", 0 } };
            case "MsgType_GuildChatRequest":
                if (guild == null) return new JObject();
                JArray chat = Array(guild, "chat");
                if (!string.IsNullOrEmpty(msg.Value<string>("message")))
                    chat.Add(new JObject { { "player_id", s_player["id"] }, { "player_name", s_player["dungeon_name"] }, { "message", msg["message"] }, { "time_ms", NowMS() } });
                return new JObject { { "messages", new JArray(chat.Where(m => m.Value<long>("time_ms") > msg.Value<long>("since_time_ms"))) } };
            case "MsgType_GuildDonateGoldRequest":
                if (guild == null) return new JObject();
                long gold = Math.Min(msg.Value<long>("gold_amount"), Get("gold"));
                Change("gold", -gold);
                guild["gold_donated"] = guild.Value<long>("gold_donated") + gold;
                return new JObject { { "total_gold_donated", guild["gold_donated"] } };
            case "MsgType_GuildInviteRequest":
                return new JObject { { "status", Invite(guild, msg) } };
            case "MsgType_GuildArmyTotalRequest":
                return new JObject { { "creatures", guild != null ? Array(guild, "army") : new JArray() } };
            case "MsgType_GuildArmyTransactionRequest":
                return ArmyTransaction(guild, msg);
            default: // MsgType_ResetArmyWithdrawalCooldownRequest
                if (guild == null) return new JObject { { "status", 1 } };
                Change("gems", -(s_coreData["core_data"]["guild_variables"]?.Value<long?>("withdrawal_accelerate_cost") ?? 200));
                s_player["guild_minion_withdrawl_cooldown_timer"] = new JObject();
                return new JObject { { "status", 0 } };
        }
    }

    // GuildInviteResponse.ResponseStatus: 0 pending, 1 already in a guild, 4 inviter not in a guild, 9 invalid service.
    private static int Invite(JObject guild, JObject msg)
    {
        string invitee = msg.Value<string>("invitee_id");
        if (guild == null) return 4;
        if (msg.Value<int>("third_party") > 2) return 9;
        if (s_guilds["guilds"].Any(g => g["members"].Any(m => m.Value<string>("player_id") == invitee))) return 1;
        JArray invites = Array(guild, "invites");
        if (!invites.Any(i => i.Value<string>() == invitee)) invites.Add(invitee);
        return 0;
    }

    // Moves creatures between the player's army and the guild's; a withdrawal starts the withdrawal cooldown.
    private static JObject ArmyTransaction(JObject guild, JObject msg)
    {
        bool withdrawal = msg.Value<bool>("withdrawal");
        JArray from = guild == null ? null : withdrawal ? Array(guild, "army") : Array(s_player["army"], "army_list");
        JArray to = guild == null ? null : withdrawal ? Array(s_player["army"], "guild_army_list") : Array(guild, "army");
        string fromKey = withdrawal ? "creature_type" : "creature", toKey = withdrawal ? "creature" : "creature_type";
        string fromCount = withdrawal ? "creature_count" : "count", toCount = withdrawal ? "count" : "creature_count";
        Func<JToken, JToken> have = c => from.FirstOrDefault(e => e.Value<string>(fromKey) == c.Value<string>("creature_type"));
        if (from == null || msg["creatures"].Any(c => have(c) == null || have(c).Value<long>(fromCount) < c.Value<long>("creature_count")))
            return new JObject { { "status", 1 } };
        foreach (JToken c in msg["creatures"])
        {
            have(c)[fromCount] = have(c).Value<long>(fromCount) - c.Value<long>("creature_count");
            JToken target = to.FirstOrDefault(e => e.Value<string>(toKey) == c.Value<string>("creature_type"));
            if (target == null) to.Add(target = new JObject { { toKey, c["creature_type"] }, { toCount, 0 } });
            target[toCount] = target.Value<long>(toCount) + c.Value<long>("creature_count");
        }
        JObject reply = new JObject { { "status", 0 } };
        if (withdrawal)
        {
            long duration = (s_coreData["core_data"]["guild_variables"]?.Value<long?>("withdrawl_cooldown_time_secs") ?? 1200) * 1000;
            reply["cooldown_start_time_ms"] = NowMS();
            reply["cooldown_duration_ms"] = duration;
            reply["cooldown_speed_percent"] = 100;
            reply["cooldown_speed_change_timestamp_ms"] = NowMS();
            s_player["guild_minion_withdrawl_cooldown_timer"] = new JObject { { "start_time_ms", NowMS() }, { "duration_ms", duration }, { "speed_change_time_ms", NowMS() } };
        }
        return reply;
    }

    #endregion
}
