/*
 * Static helpers shared by the game's UI and rules. They read the current player, CoreData and the
 * login manifest through GameManager and LoginController, and keep no mutable state of their own.
 * The formatting and sprite-name helpers strip the "pve_"/"ftue_" prefixes and build display
 * strings and string-table keys. The prompt helpers either run the given callback at once or show
 * a modal whose button runs it, and the resource purchase also messages the server through
 * ClientNet. The grid helpers reuse, clone or hide child components so that a UI list matches its
 * data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using dkprotocol;

// The game's shared helpers: state checks, number/time formatting, sprite names, grids and purchase prompts.
public static class DkUtil
{
    public enum SpellSpriteType { Default, Deployable, VictorySmall }
    public enum CreatureSpriteType { Default, Deployable }
    public enum CanceledJobType { BUILD_CRYPT, BUILD_TRAP, UPGRADE }

    /// <summary>
    /// GetTileFromMovementGrid floor-divides positions by this, so each tile spans 100 movement
    /// units.
    /// </summary>
    private const int c_MOVEMENT_UNITS_PER_TILE = 100;
    /// <summary>
    /// 24 × 60 × 60 × 1000 = 86,400,000 ms, the wait counted from the player's last claim
    /// timestamp.
    /// </summary>
    private const long c_FRIEND_TRIBUTE_INTERVAL_MS = 24L * 60L * 60L * 1000L;
    /// <summary>
    /// Tried in order, and only the first matching prefix is removed: "pve_ftue_x" becomes
    /// "ftue_x".
    /// </summary>
    private static readonly string[] s_typePrefixes = { "pve_", "ftue_" };

    // ---- state ----
    public static bool IsCurrentGameState<T>() where T : IGameState
    {
        // False while no state is set, because a null state is not a T.
        return GameStateMachine.GameState is T;
    }

    public static bool InMainTutorial
    {
        // With no player loaded, this reads as out of the tutorial.
        get { return GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.saved_tutorial_sequence != TutorialSequenceID.TUTORIAL_COMPLETE; }
    }

    public static bool InAnyTutorial
    {
        get { return InMainTutorial || MonoSingleton<TutorialController>.Instance.InAnyTutorial; }
    }

    public static bool IsSystemEnabled(ManifestData.SystemSwitchType type)
    {
        ManifestData manifest = LoginController.CompletedManifest;
        // Before a manifest has arrived, every system counts as enabled; after that, only an
        // AVAILABLE switch enables it.
        return manifest == null || manifest.GetSwitch(type) == ManifestData.SystemSwitchStatus.AVAILABLE;
    }

    public static bool IsPVEOrFTUEType(string type)
    {
        // Null or empty text comes back unchanged from StripPrefabName and so gives false.
        return StripPrefabName(type) != type;
    }

    public static string StripPrefabName(string type)
    {
        if (string.IsNullOrEmpty(type)) return type;
        foreach (string prefix in s_typePrefixes)
        {
            if (type.StartsWith(prefix)) return type.Substring(prefix.Length);
        }
        return type;
    }

    public static bool IsTypeClaimable(string type)
    {
        // False when CoreData is missing or the type has no tiered building data.
        TieredBuildingData data = GameManager.CoreData != null ? GameManager.CoreData.GetTieredBuildingData(type) : null;
        return data != null && data.is_claimable;
    }

    // ---- formatting ----
    public static string FormatAmountText(long amount)
    {
        // "#,0" with the invariant culture groups thousands with commas and drops decimals: -1500
        // gives "-1,500".
        return amount.ToString("#,0", CultureInfo.InvariantCulture);
    }

    public static string FormatAmountText(int amount, bool showSign)
    {
        string text = FormatAmountText((long)amount);
        // The "+" is added only to positive amounts; zero shows "0" and negatives keep their
        // minus.
        return showSign && amount > 0 ? "+" + text : text;
    }

    public static string FormatAmountPercentText(int percent, bool showSign)
    {
        return FormatAmountText(percent, showSign) + "%";
    }

    public static string FormatShortAmountText(long amount)
    {
        return FormatShortAmountText(amount, 3);
    }

    // 1234 → "1.23K" with at most maxDigits significant digits.
    public static string FormatShortAmountText(long amount, int maxDigits)
    {
        string[] suffixes = { "", "K", "M", "B" };
        double value = Math.Abs((double)amount);
        int index = 0;
        // Divides by 1000 per step up to "B", so very large values stay in billions:
        // 5,000,000,000,000 gives "5000B".
        while (value >= 1000.0 && index < suffixes.Length - 1)
        {
            value /= 1000.0;
            index++;
        }
        // Magnitudes under 1000 get no suffix and no digit grouping: 999 gives "999".
        if (index == 0) return amount.ToString(CultureInfo.InvariantCulture);
        int intDigits = value >= 100 ? 3 : value >= 10 ? 2 : 1;
        // The decimals are what maxDigits leaves after the integer digits: 45,678 gives 45.678
        // with 2 integer digits and so 1 decimal.
        int decimals = Math.Max(0, maxDigits - intDigits);
        double factor = Math.Pow(10, decimals);
        // Flooring truncates rather than rounds: 45.678 becomes 45.6, and 1999 gives "1.99K", not
        // "2K".
        value = Math.Floor(value * factor) / factor;
        // The '#' placeholders drop trailing zeros, so 1000 gives "1K". The sign is taken from
        // amount, because value is its absolute size.
        return (amount < 0 ? "-" : "") + value.ToString("0." + new string('#', Math.Max(1, decimals)), CultureInfo.InvariantCulture) + suffixes[index];
    }

    // The largest units of a duration: "1d 4h", "5m 30s", "12s".
    public static string FormatShortTimerTextS(double seconds, int parts = 2)
    {
        // Fractions round up, so 0.2 s shows "1s"; negative input clamps to "0s".
        long total = (long)Math.Ceiling(Math.Max(0.0, seconds));
        long[] sizes = { 86400, 3600, 60, 1 };
        string[] units = { "d", "h", "m", "s" };
        List<string> result = new List<string>();
        for (int i = 0; i < sizes.Length && result.Count < parts; ++i)
        {
            long count = total / sizes[i];
            total %= sizes[i];
            // Leading zero units are skipped, but once a unit is shown, later ones count even at
            // zero. Seconds are added whenever the loop reaches them. With parts 2: 90,061 s gives
            // "1d 1h", 3600 gives "1h 0m", and 0 gives "0s".
            if (count > 0 || result.Count > 0 || i == sizes.Length - 1)
            {
                result.Add(count + units[i]);
            }
        }
        return string.Join(" ", result.ToArray());
    }

    public static string FormatShortTimerTextMS(double milliseconds, int parts = 2)
    {
        return FormatShortTimerTextS(milliseconds / 1000.0, parts);
    }

    // "h:mm:ss" for a countdown.
    public static string FormatTimerTextMS(double milliseconds)
    {
        // Hours are not wrapped into days: 90,061,000 ms gives "25:01:01".
        long total = (long)Math.Ceiling(Math.Max(0.0, milliseconds) / 1000.0);
        return string.Format("{0}:{1:00}:{2:00}", total / 3600, (total / 60) % 60, total % 60);
    }

    public static string EncodeTextWithColor(string text, string hexColor)
    {
        return "[" + hexColor + "]" + text + "[-]";
    }

    public static string SanitizePlayerInput(string text)
    {
        if (text == null) return string.Empty;
        // Brackets become parentheses, so typed text cannot form the [color]…[-] markup that
        // EncodeTextWithColor writes. Newlines become spaces, then the ends are trimmed.
        return text.Replace("[", "(").Replace("]", ")").Replace("\n", " ").Trim();
    }

    public static string CreateShopTitleName(string key)
    {
        return StringTables.Store[key];
    }

    // "2014-05-01 12:00:00" (UTC) → server-clock milliseconds.
    public static long ParseTimeToSyncMS(string time)
    {
        DateTime parsed;
        // A string without a zone is read as UTC and kept in UTC, so the subtraction counts
        // milliseconds from the Unix epoch. Empty or unparsable text gives 0.
        if (string.IsNullOrEmpty(time) || !DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
        {
            return 0;
        }
        return (long)(parsed - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }

    // ---- names and sprites ----
    public static string GetResourceSpriteName(ResourceMeter.Resource resource)
    {
        return "icon_" + resource.ToString().ToLower();
    }

    public static uint GetResourceQuantity(ResourceMeter.Resource resource)
    {
        PlayerData player = GameManager.CurrentPlayer;
        if (player == null) return 0;
        switch (resource)
        {
            case ResourceMeter.Resource.Gems: return player.gems;
            case ResourceMeter.Resource.Gold: return player.gold;
            case ResourceMeter.Resource.Stone: return player.stone;
            case ResourceMeter.Resource.Mana: return player.mana;
            case ResourceMeter.Resource.Dreadstones: return player.dreadstones;
            case ResourceMeter.Resource.Battle: return player.combat_points_deductable;
            case ResourceMeter.Resource.ELORating: return player.elo_rating;
            case ResourceMeter.Resource.PowerRating: return player.power_rating;
        }
        // Resources without a case here, and a missing player, give 0.
        return 0;
    }

    public static string GetCreatureSpriteName(string creature)
    {
        return GetCreatureSpriteName(creature, false);
    }

    public static string GetCreatureSpriteName(string creature, bool useIconImage)
    {
        // Prefixes are stripped first, so "pve_x" with the default portrait gives "portrait_x".
        return (useIconImage ? "icon_" : "portrait_") + StripPrefabName(creature);
    }

    public static string GetCreatureSpriteName(string creature, CreatureSpriteType type)
    {
        return type == CreatureSpriteType.Deployable ? "deploy_" + StripPrefabName(creature) : GetCreatureSpriteName(creature, false);
    }

    public static string GetSpellSpriteName(string spell, SpellSpriteType type)
    {
        string name = StripPrefabName(spell);
        switch (type)
        {
            case SpellSpriteType.Deployable: return "deploy_spell_" + name;
            case SpellSpriteType.VictorySmall: return "victory_spell_" + name;
        }
        return "spell_" + name;
    }

    public static string GetSpellDisplayName(string spell)
    {
        return StringTables.Ui[StripPrefabName(spell).ToUpper()];
    }

    public static int GetSpellDisplayTier(string spell)
    {
        // Tiers are stored from 0 and shown from 1; with no player loaded, this shows 1.
        return GameManager.CurrentPlayer != null ? GameManager.CurrentPlayer.GetSpellTier(spell) + 1 : 1;
    }

    // The level shown for a building: claimable rooms count their claim as level 0.
    public static int NumericTier(string type, int tier)
    {
        // A claimable type at tier 2 shows 2, while any other type shows 3.
        return IsTypeClaimable(type) ? tier : tier + 1;
    }

    public static string GetBuildingName(string type, int tier, string unclaimedKey)
    {
        string name = StringTables.Building[StripPrefabName(type).ToUpper()];
        // Only claimable types at tier 0 or below get the unclaimed text, which is built from
        // unclaimedKey with the building name as its argument.
        if (tier <= 0 && IsTypeClaimable(type))
        {
            return StringTables.Ui[unclaimedKey, name];
        }
        return name;
    }

    public static string GetAchievementDisplayName(string key)
    {
        return StringTables.Ui["ACHIEVEMENT_" + key.ToUpper()];
    }

    public static string GetChallengeDisplayName(string challengeName)
    {
        return StringTables.Challenges[challengeName.ToUpper()];
    }

    // The bonus a boost gives, as shown beside the bonus's icon: "+50%" of combat points.
    public static string GetBoostDisplayValue(BoostBonusIcon icon, uint boostId)
    {
        Boost boost = GameManager.CoreData != null && GameManager.CoreData.Boosts != null ? GameManager.CoreData.GetBoost(boostId) : null;
        // Only the CombatPoints icon gets a value; other icons, or an unknown boost, give "".
        return boost != null && icon == BoostBonusIcon.CombatPoints ? FormatAmountPercentText((int)boost.combat_points_percent, true) : string.Empty;
    }

    public static void SetupGuildIcon(uint guildIcon, UISprite icon, UISprite banner)
    {
        // The low byte picks the icon and the next byte the banner: 0x0305 gives "guild_icon_5"
        // and "guild_banner_3".
        if (icon != null) icon.spriteName = "guild_icon_" + (guildIcon & 0xFF);
        if (banner != null) banner.spriteName = "guild_banner_" + ((guildIcon >> 8) & 0xFF);
    }

    // ---- rules ----
    public static int CalculateStars(uint damagePercent, bool destroyedHeart)
    {
        // Each star is awarded on its own: 100% damage without the heart gives 2, and the heart at
        // 30% gives 1.
        int stars = 0;
        if (damagePercent >= 50) stars++;
        if (destroyedHeart) stars++;
        if (damagePercent >= 100) stars++;
        return stars;
    }

    public static uint GetWinStreakBonus(uint winCount)
    {
        uint bonus = 0;
        if (GameManager.CoreData == null) return 0;
        foreach (CoreData.WinStreakRaidBonus entry in GameManager.CoreData.win_streak_raid_bonuses)
        {
            // Takes the highest bonus among the reached thresholds whatever the list order; none
            // reached gives 0.
            if (winCount >= entry.streak) bonus = Math.Max(bonus, entry.bonus_percent);
        }
        return bonus;
    }

    public static uint GetModifiedDripRate(ResourceDrip drip)
    {
        if (drip == null) return 0;
        // Integer division truncates: 250 per hour with a 30% boost gives 250 × 130 / 100 = 325.
        return (uint)(drip.rate_per_hour * (100 + drip.boost_percent) / 100);
    }

    public static T FindBehaviorOfType<T>(List<BehaviorBase> behaviors) where T : BehaviorBase
    {
        if (behaviors == null) return null;
        foreach (BehaviorBase behavior in behaviors)
        {
            // Returns the first behaviour in list order that is a T or derives from it.
            T found = behavior as T;
            if (found != null) return found;
        }
        return null;
    }

    public static uint GetReviveImmortalGemCost()
    {
        return GameManager.CoreData != null ? GameManager.CoreData.capture_immortal_gem_cost : 0u;
    }

    public static bool ShouldShowRushCancelTimer(uint gemCost)
    {
        // All three must hold: CoreData is loaded, the cost reaches the configured minimum, and
        // the player's gem-notification setting is on.
        return GameManager.CoreData != null && gemCost >= GameManager.CoreData.rush_timer_min_gems && GameSettingsWindow.GemNotifications;
    }

    public static bool IsChallengeComplete(ChallengeData challenge)
    {
        return challenge != null && GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.completed_challenges.Contains(challenge.challenge_name);
    }

    public static void RequestChallenge(string challengeName)
    {
        if (GameManager.CoreData != null && GameManager.CoreData.Challenges != null)
        {
            // Find gives null when no challenge matches, which sets ChallengeData to null. The
            // request below is sent either way.
            GameManager.ChallengeData = GameManager.CoreData.Challenges.challenges.Find(c => c.challenge_name == challengeName);
        }
        ChallengePlayerDataRequest request = new ChallengePlayerDataRequest();
        request.challenge_name = challengeName;
        ClientNet.SendMessageToUEP(MessageType.MsgType_ChallengePlayerDataRequest, request, ClientNet.Compression.None);
    }

    public static bool CanClaimFriendsTribute(long now)
    {
        return NextFriendTributeClaimTime(now) == 0;
    }

    // Time left until the daily friend tribute can be claimed again; 0 when it can be claimed now.
    public static ulong NextFriendTributeClaimTime(long now)
    {
        if (GameManager.CurrentPlayer == null) return 0;
        // A claim at 1,000,000 with now at 50,000,000 gives next 87,400,000, so 37,400,000 ms
        // remain. With no player this is 0, so CanClaimFriendsTribute is true.
        long next = GameManager.CurrentPlayer.last_daily_login_claimed_timestamp_ms + c_FRIEND_TRIBUTE_INTERVAL_MS;
        return next > now ? (ulong)(next - now) : 0ul;
    }

    public static Creature.TeamType GetOppositeTeam(Creature.TeamType team)
    {
        return team == Creature.TeamType.Defensive ? Creature.TeamType.Offensive : Creature.TeamType.Defensive;
    }

    public static IntVector2 GetTileFromMovementGrid(IntVector3 position)
    {
        // Uses x and z; the height y plays no part in the tile.
        return new IntVector2(FloorDiv(position.x, c_MOVEMENT_UNITS_PER_TILE), FloorDiv(position.z, c_MOVEMENT_UNITS_PER_TILE));
    }

    private static int FloorDiv(int a, int b)
    {
        // Rounds toward negative infinity, unlike C# division: -1 / 100 is 0, but FloorDiv gives
        // -1, so positions just below zero land in tile -1.
        return (a >= 0) ? a / b : -((-a + b - 1) / b);
    }

    // Earliest time in [0,1024] (1024 = the whole move) when b, moving by bDelta relative to a moving by aDelta, touches a.
    public static bool SweptBoundsIntersection(IntBounds a, IntVector2 aDelta, IntBounds b, IntVector2 bDelta, out int collisionTime)
    {
        const int c_TIME_SCALE = 1024;
        // Works in a's frame: a is held still and b moves by the difference of the two deltas.
        IntVector2 v = bDelta - aDelta;
        long tEnter = 0, tExit = c_TIME_SCALE;
        int[] aMin = { a.min.x, a.min.y }, aMax = { a.max.x, a.max.y };
        int[] bMin = { b.min.x, b.min.y }, bMax = { b.max.x, b.max.y };
        int[] vel = { v.x, v.y };
        collisionTime = int.MaxValue;
        for (int axis = 0; axis < 2; ++axis)
        {
            if (vel[axis] == 0)
            {
                // With no motion on an axis, the boxes must already overlap on it; touching edges
                // count as apart.
                if (bMax[axis] <= aMin[axis] || bMin[axis] >= aMax[axis]) return false;
                continue;
            }
            // These are the times b's near edge reaches a and its far edge leaves, scaled by 1024.
            // With a spanning 100–200, b spanning 0–50 and v 200: t0 = 50 × 1024 / 200 = 256 and
            // t1 = 1024.
            long t0 = (long)(aMin[axis] - bMax[axis]) * c_TIME_SCALE / vel[axis];
            long t1 = (long)(aMax[axis] - bMin[axis]) * c_TIME_SCALE / vel[axis];
            if (t0 > t1) { long tmp = t0; t0 = t1; t1 = tmp; }
            tEnter = Math.Max(tEnter, t0);
            // The axes are intersected; a start-overlap clamps entry to 0, and an exit before
            // entry means no contact within this move.
            tExit = Math.Min(tExit, t1);
            if (tEnter > tExit) return false;
        }
        // Set only on a hit; every false return leaves int.MaxValue.
        collisionTime = (int)tEnter;
        return true;
    }

    public static ulong JenkinsHash(byte[] data, uint start, uint seed)
    {
        uint hash = seed;
        // This is the Jenkins one-at-a-time mix over bytes from start onward, seeded with seed.
        // The 32-bit result is widened, so the high bits of the ulong are zero.
        for (long i = start; i < data.Length; ++i)
        {
            hash += data[i];
            hash += hash << 10;
            hash ^= hash >> 6;
        }
        hash += hash << 3;
        hash ^= hash >> 11;
        hash += hash << 15;
        return hash;
    }

    public static bool IsLargeScreen()
    {
        return Screen.height >= 1200 || Screen.width >= 1900;
    }

    // No Playhaven SDK in this port: the placement request is only logged.
    public static void PlayhavenRequest_ShopOpen(PlayerData player)
    {
        Debug.Log("Playhaven placement: shop_open" + (player != null ? " (level " + player.Level + ")" : string.Empty));
    }

    // ---- prompts ----
    // True when the player lacks the gems: the gem prompt is then shown instead of the purchase.
    public static bool NotifyPurchaseMoreGems(uint gemCost)
    {
        // A missing player also triggers the prompt and returns true.
        if (GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.gems >= gemCost) return false;
        DialogWindow.ShowGemsPrompt();
        return true;
    }

    // True when the player lacks the resource: a dialog offers the rest for gems and then runs onPurchased.
    public static bool NotifyPurchaseMoreResources(Currency cost, Action onPurchased)
    {
        uint have = GetResourceQuantity(cost.currencyType);
        if (have >= cost.amount) return false;
        uint missing = cost.amount - have;
        // A gem cost pays for gems one to one; any other resource is priced by
        // CoreData.GetResourceCost. Needing 500 gold with 200 held leaves 300 missing.
        uint gemCost = cost.currencyType == ResourceMeter.Resource.Gems ? missing : GameManager.CoreData.GetResourceCost(missing);
        DialogWindow.DialogResourceButtonParams buy = new DialogWindow.DialogResourceButtonParams(ResourceMeter.Resource.Gems, (int)gemCost, () =>
        {
            // The gems are checked again on click, and lacking them switches to the gem prompt
            // without buying anything.
            if (NotifyPurchaseMoreGems(gemCost)) return;
            // Other resource types send no message, but the local deduction and addition below
            // still happen.
            if (cost.currencyType == ResourceMeter.Resource.Gold || cost.currencyType == ResourceMeter.Resource.Stone)
            {
                PurchaseResources message = new PurchaseResources();
                message.resource_type = cost.currencyType == ResourceMeter.Resource.Gold ? DungeonCubeResourceType.DCRT_GOLD : DungeonCubeResourceType.DCRT_STONE;
                message.amount = missing;
                ClientNet.SendMessageToUEP(MessageType.MsgType_PurchaseResources, message, ClientNet.Compression.None);
            }
            // The local totals change right after sending, without waiting for an answer.
            GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gems, gemCost, "purchase_resources");
            GameManager.CurrentPlayer.AddResource(cost.currencyType, missing, "purchase_resources");
            if (onPurchased != null) onPurchased();
        }, DialogWindow.YesButtonColor);
        DialogWindow.ShowModal(StringTables.Ui["DIALOG_NOT_ENOUGH_RESOURCES_TITLE"],
            StringTables.Ui["DIALOG_NOT_ENOUGH_RESOURCES_TEXT", FormatAmountText((long)missing), StringTables.Ui[cost.currencyType.ToString().ToUpper()]],
            buy, true, null, false);
        return true;
    }

    public static void NotifyCancelJob(Action onConfirm, CanceledJobType type)
    {
        // Keys come from the enum name: BUILD_TRAP gives "DIALOG_CANCEL_BUILD_TRAP_TITLE". The No
        // button does nothing.
        DialogWindow.ShowModal(StringTables.Ui["DIALOG_CANCEL_" + type + "_TITLE"], StringTables.Ui["DIALOG_CANCEL_" + type + "_TEXT"],
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], onConfirm, DialogWindow.YesButtonColor),
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_NO"], null, DialogWindow.NoButtonColor), false);
    }

    // Warns when the refund of a cancelled building would not fit in storage, else cancels at once.
    public static void NotifyRefundExceedsCapacity(Action cancel, Building building)
    {
        PlayerData player = GameManager.CurrentPlayer;
        Currency cost = building.Cost;
        // Integer percent, truncated: a cost of 1000 at 50% refunds 500, and without CoreData the
        // refund is 0.
        uint refund = GameManager.CoreData != null ? cost.amount * GameManager.CoreData.cancel_building_refund_percent / 100 : 0;
        // Only gold and stone are checked against their caps, so other currencies, or no player,
        // cancel at once.
        bool exceeds = player != null &&
            ((cost.currencyType == ResourceMeter.Resource.Gold && player.gold + refund > player.MaxGold) ||
             (cost.currencyType == ResourceMeter.Resource.Stone && player.stone + refund > player.MaxStone));
        if (!exceeds)
        {
            cancel();
            return;
        }
        DialogWindow.ShowModal(StringTables.Ui["DIALOG_REFUND_EXCEEDS_CAPACITY_TITLE"], StringTables.Ui["DIALOG_REFUND_EXCEEDS_CAPACITY_TEXT"],
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], cancel, DialogWindow.YesButtonColor),
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_NO"], null, DialogWindow.NoButtonColor), false);
    }

    // A PvP raid while the player's guild plays a guild tournament (qualifier or tournament running) asks first, since its
    // result counts for the guild.
    public static void CheckNotifyTournamentStatus(Action startRaid)
    {
        // Without guild data or outside a guild there is no status, so the raid starts straight
        // away.
        GuildTournamentData.Status status = GameManager.GuildData != null && GameManager.GuildData.IsInGuild() ? GameManager.GuildData.tournamentStatus : null;
        if (status == null || (status.state != TournamentState.TOURNAMENT_STATE_QUALIFIER && status.state != TournamentState.TOURNAMENT_STATE_RUNNING))
        {
            startRaid();
            return;
        }
        DialogWindow.ShowModal(StringTables.Tournament["DIALOG_TOURNAMENT_RAID_TITLE"], StringTables.Tournament["DIALOG_TOURNAMENT_RAID_TEXT"],
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"], startRaid, DialogWindow.YesButtonColor),
            new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_NO"], null, DialogWindow.NoButtonColor), false);
    }

    // ---- grids and layout ----
    public static void DestroyAllChildren(Transform parent)
    {
        List<GameObject> children = new List<GameObject>();
        // Children are collected first, so the enumeration over parent is not changed while it
        // runs.
        foreach (Transform child in parent) children.Add(child.gameObject);
        foreach (GameObject child in children)
        {
            // Unity defers Destroy to the end of the frame, so detaching first removes the child
            // from parent at once.
            child.transform.parent = null;
            UnityEngine.Object.Destroy(child);
        }
    }

    // One item per data entry under parent: existing items are reused, missing ones cloned from prefab, extra ones hidden.
    public static void PopulateGrid<TData, TItem>(Transform parent, TItem prefab, IList<TData> data, Action<TItem, TData, int> init) where TItem : Component
    {
        List<TItem> items = new List<TItem>();
        foreach (Transform child in parent)
        {
            TItem item = child.GetComponent<TItem>();
            // The prefab may itself sit under parent as the template; it is never reused or
            // hidden.
            if (item != null && item != prefab) items.Add(item);
        }
        FillItems(parent, new TItem[] { prefab }, items, data, init);
    }

    // Like PopulateGrid, for a grid holding several item types: only the items of type TItem are reused.
    public static void PopulateMixedGrid<TData, TItem>(Transform parent, TItem prefab, IList<TData> data, Action<TItem, TData, int> init) where TItem : Component
    {
        // PopulateGrid already skips children that have no TItem component, so the same call
        // serves mixed grids.
        PopulateGrid(parent, prefab, data, init);
    }

    // Entries alternate between the templates (left, right, left ...); the grid is rebuilt each time.
    public static void PopulateAlternatingGrid<TData, TItem>(Transform parent, TItem[] templates, IList<TData> data, Action<TItem, TData, int> init) where TItem : Component
    {
        List<GameObject> old = new List<GameObject>();
        foreach (Transform child in parent)
        {
            TItem item = child.GetComponent<TItem>();
            // Templates are kept and every other TItem child is destroyed, so all entries are
            // cloned afresh. With two templates, entries 0, 2 and 4 use the first.
            if (item != null && Array.IndexOf(templates, item) < 0) old.Add(child.gameObject);
        }
        foreach (GameObject go in old)
        {
            go.transform.parent = null;
            UnityEngine.Object.Destroy(go);
        }
        FillItems(parent, templates, new List<TItem>(), data, init);
    }

    private static void FillItems<TData, TItem>(Transform parent, TItem[] templates, List<TItem> items, IList<TData> data, Action<TItem, TData, int> init) where TItem : Component
    {
        // Null data counts as empty, which hides every reused item.
        int count = data != null ? data.Count : 0;
        for (int i = 0; i < count; ++i)
        {
            TItem item;
            if (i < items.Count)
            {
                item = items[i];
            }
            else
            {
                TItem template = templates[i % templates.Length];
                // Templates are picked by index modulo their count, so PopulateGrid's single
                // prefab supplies every clone.
                item = (TItem)UnityEngine.Object.Instantiate(template);
                item.transform.parent = parent;
                // The template's local scale is restored after parenting, and the clone is named
                // after the template plus its index, e.g. "Item3".
                item.transform.localScale = template.transform.localScale;
                item.gameObject.name = template.gameObject.name + i;
            }
            // A reused item may have been hidden by an earlier call with fewer entries, so it is
            // shown again before init runs.
            item.gameObject.SetActive(true);
            if (init != null) init(item, data[i], i);
        }
        for (int i = count; i < items.Count; ++i)
        {
            // Extra items are hidden rather than destroyed, so a later call can reuse them.
            items[i].gameObject.SetActive(false);
        }
    }

    // Shifts the grid so that its first count cells sit centred on the grid's origin.
    public static void CenterGridHorizontally(UIGrid grid, int count)
    {
        if (grid == null || count <= 0) return;
        Vector3 pos = grid.transform.localPosition;
        // A cell width of 100 with count 3 gives x = -100, putting the cells at -100, 0 and 100; y
        // and z are kept.
        pos.x = -grid.cellWidth * (count - 1) * 0.5f;
        grid.transform.localPosition = pos;
    }

    // Moves root sideways so the given item is horizontally centred.
    public static void CenterHorizontallyOnRow(Transform root, Component item)
    {
        if (root == null || item == null) return;
        // This is the item's position in root's own space; subtracting its x moves root by that
        // much, e.g. an item at x 40 moves root 40 to the left.
        Vector3 offset = root.InverseTransformPoint(item.transform.position);
        Vector3 pos = root.localPosition;
        pos.x -= offset.x;
        root.localPosition = pos;
    }

    // Scales target uniformly so that its widget fits inside size, keeping its aspect ratio.
    public static void FitKeepingRatio(Transform target, Vector3 size, bool allowGrow = false)
    {
        if (target == null) return;
        Vector3 scale = target.localScale;
        if (scale.x <= 0f || scale.y <= 0f) return;
        // The tighter dimension decides: scale (200, 100) in size (100, 100) gives min(0.5, 1) =
        // 0.5, so (100, 50). The target only shrinks unless allowGrow is set, and z is kept.
        float ratio = Mathf.Min(size.x / scale.x, size.y / scale.y);
        if (ratio < 1f || allowGrow)
        {
            target.localScale = new Vector3(scale.x * ratio, scale.y * ratio, scale.z);
        }
    }
}
