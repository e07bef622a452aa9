/*
 * Lazily parses one JSON text asset into a static JObject. Static helpers read it for the raid
 * progression, raid summaries and resource reductions, and the singleton's SingletonAwake builds
 * the dig-sequence table from it. Dig queries take a sequence ID and fall back to defaults when it
 * is not in the table. Hints run as a queue: QueueHint filters out seen or pending hints,
 * StartHintSequenceQueue shows the head and marks it seen in PlayerPrefs, and Update clears it
 * after HintDisplayTimeS and shows the next.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The tutorial: the scripted first raids and dig lessons (from the text asset "tutorial/tutorial_data") and the one-time
// hints, queued and shown one at a time in the centre of the screen.
public class TutorialController : MonoSingleton<TutorialController>
{
    public enum EndTutorialSequenceType { NORMAL, SKIPPED }
    public enum GuildWindowHintType { TROOP_WITHDRAWAL, TROOP_DONATION }

    private class DigSequence
    {
        public TutorialType Type;
        public IntVector2[] Tiles = new IntVector2[0];
        /// <summary>
        /// -1 means no override; TryGetDigTimeOverride treats any negative value as absent.
        /// </summary>
        public int DigTimeOverrideS = -1;
    }

    public float HintDisplayTimeS = 4f;

    /// <summary>
    /// Static, so the parsed asset is loaded once on first use and shared by the static helpers and
    /// the instance.
    /// </summary>
    private static JObject s_data;
    private static TutorialRaidProgression s_raidProgression;
    private readonly Queue<string> m_hintQueue = new Queue<string>();
    private readonly Dictionary<TutorialSequenceID, DigSequence> m_digSequences = new Dictionary<TutorialSequenceID, DigSequence>();
    private TutorialSequenceID m_currentSequence = TutorialSequenceID.TUTORIAL_NONE;
    private string m_activeHint;
    /// <summary>
    /// Seconds the active hint has left on screen; Update counts it down.
    /// </summary>
    private float m_hintTimeLeft;

    public bool InAnyTutorial { get { return m_currentSequence != TutorialSequenceID.TUTORIAL_NONE; } }
    public bool InHint { get { return m_activeHint != null; } }
    public bool ScoutingTutorialDungeon { get; private set; }

    private static JObject Data
    {
        get
        {
            if (s_data == null)
            {
                TextAsset asset = Resources.Load("tutorial/tutorial_data") as TextAsset;
                // A missing asset gives an empty object, so every lookup below finds null and
                // returns its default.
                s_data = asset != null ? JObject.Parse(asset.text) : new JObject();
            }
            return s_data;
        }
    }

    protected override void SingletonAwake()
    {
        // Runs once, when Instance first resolves. Each key must be a TutorialSequenceID name, or
        // Enum.Parse throws. Each value needs "type" and "tiles", with "dig_time_override_s"
        // optional.
        JObject sequences = Data["dig_sequences"] as JObject;
        if (sequences == null) return;
        foreach (KeyValuePair<string, JToken> kvp in sequences)
        {
            DigSequence sequence = new DigSequence();
            sequence.Type = kvp.Value["type"].ToObject<TutorialType>();
            List<IntVector2> tiles = new List<IntVector2>();
            // Each tile is a two-number array, so [[3,4],[5,4]] becomes the tiles (3,4) and (5,4).
            foreach (JToken tile in kvp.Value["tiles"]) tiles.Add(new IntVector2((int)tile[0], (int)tile[1]));
            sequence.Tiles = tiles.ToArray();
            if (kvp.Value["dig_time_override_s"] != null) sequence.DigTimeOverrideS = (int)kvp.Value["dig_time_override_s"];
            m_digSequences[(TutorialSequenceID)System.Enum.Parse(typeof(TutorialSequenceID), kvp.Key)] = sequence;
        }
    }

    // ---- tutorial raids ----
    public static TutorialRaidProgression GetTutorialRaidProgression()
    {
        // Built once and cached. If "raid_progression" is absent, the list is empty.
        if (s_raidProgression == null)
        {
            s_raidProgression = new TutorialRaidProgression();
            s_raidProgression.raid_progression = Data["raid_progression"] != null ? Data["raid_progression"].ToObject<List<PVERaid>>() : new List<PVERaid>();
        }
        return s_raidProgression;
    }

    private static JToken FindSummary(string listName, string raidName)
    {
        JArray list = Data[listName] as JArray;
        if (list == null) return null;
        foreach (JToken entry in list)
        {
            // The first entry whose name matches exactly (case-sensitive) is returned.
            if ((string)entry["name"] == raidName) return entry;
        }
        return null;
    }

    public static DefenseRaidSummary GetTutorialDefenseRaidSummary(string raidName)
    {
        JToken entry = FindSummary("defense_raid_summaries", raidName);
        return entry != null ? new DefenseRaidSummary(raidName, (uint)entry["gold"], (uint)entry["stone"]) : null;
    }

    public static PVEAttackRaidSummary GetTutorialAttackRaidSummary(string raidName)
    {
        JToken entry = FindSummary("attack_raid_summaries", raidName);
        return entry != null ? new PVEAttackRaidSummary(raidName, (uint)entry["gold"], (uint)entry["stone"], (string)entry["immortal"]) : null;
    }

    // A tutorial raid is played like any PvE raid of its kind; an attack one scouts the tutorial dungeon.
    public static void StartTutorialRaid(string raidName, RaidType type)
    {
        // Resolving Instance may create the singleton. Any raid type other than RAID_DEFEND sets
        // the flag, and it is set before the raid starts.
        Instance.ScoutingTutorialDungeon = type != RaidType.RAID_DEFEND;
        RaidSelectUtils.StartRaid(new SelectedRaid(raidName, type, SelectedRaid.RaidMode.PVE_RAID));
    }

    // Part of the resource that the tutorial holds back from the meter (it is granted by a later step).
    public static uint GetResourceTutorialReduction(ResourceMeter.Resource resource)
    {
        // Outside the main tutorial, or when the resource has no entry, nothing is held back.
        // Entries are keyed by the resource's enum name.
        if (!DkUtil.InMainTutorial) return 0;
        JObject reductions = Data["resource_reductions"] as JObject;
        JToken value = reductions != null ? reductions[resource.ToString()] : null;
        return value != null ? (uint)value : 0u;
    }

    // ---- dig lessons ----
    public TutorialType GetTutorialType(TutorialSequenceID sequence)
    {
        DigSequence dig;
        // Unknown sequences default to DigTiles with an empty tile list, so IsDiggable and
        // IsFillable both return false for them.
        return m_digSequences.TryGetValue(sequence, out dig) ? dig.Type : TutorialType.DigTiles;
    }

    public IntVector2[] GetDiggableTiles(TutorialSequenceID sequence)
    {
        DigSequence dig;
        return m_digSequences.TryGetValue(sequence, out dig) ? dig.Tiles : new IntVector2[0];
    }

    public bool IsDiggable(TutorialSequenceID sequence, IntVector2 tile)
    {
        TutorialType type = GetTutorialType(sequence);
        // For example, in a DigTiles sequence with tiles (3,4) and (5,4), (3,4) is diggable and
        // (4,4) is not. In a FillTiles sequence the same tiles are fillable instead. Array.IndexOf
        // compares using IntVector2's equality.
        return type != TutorialType.FillTiles && System.Array.IndexOf(GetDiggableTiles(sequence), tile) >= 0;
    }

    public bool IsFillable(TutorialSequenceID sequence, IntVector2 tile)
    {
        return GetTutorialType(sequence) == TutorialType.FillTiles && System.Array.IndexOf(GetDiggableTiles(sequence), tile) >= 0;
    }

    public bool TryGetDigTimeOverride(out int seconds)
    {
        DigSequence dig;
        seconds = 0;
        // Reads the current sequence rather than a parameter. With TUTORIAL_NONE, or no override,
        // it returns false with seconds at 0.
        if (!m_digSequences.TryGetValue(m_currentSequence, out dig) || dig.DigTimeOverrideS < 0) return false;
        seconds = dig.DigTimeOverrideS;
        return true;
    }

    public void EndCurrentTutorialSequence(EndTutorialSequenceType type)
    {
        // NORMAL and SKIPPED are treated alike here.
        m_currentSequence = TutorialSequenceID.TUTORIAL_NONE;
    }

    // ---- hints ----
    // Queues a hint the player has not seen yet; it shows at once unless another hint is showing.
    private bool QueueHint(string hint)
    {
        string key = "hint_seen_" + hint;
        // Skips a hint already marked seen in PlayerPrefs (which survives restarts), one already
        // waiting, or the one on screen now. The false result is returned to callers such as
        // StartAlreadyCompletedRaidHintSequence.
        if (PlayerPrefs.GetInt(key, 0) != 0 || m_hintQueue.Contains(hint) || m_activeHint == hint) return false;
        m_hintQueue.Enqueue(hint);
        StartHintSequenceQueue();
        return true;
    }

    public void StartHintSequenceQueue()
    {
        // Only one hint shows at a time. A call while one is showing does nothing, and Update
        // calls again when it ends.
        if (m_activeHint != null || m_hintQueue.Count == 0) return;
        m_activeHint = m_hintQueue.Dequeue();
        m_hintTimeLeft = HintDisplayTimeS;
        // A hint is marked seen when shown, not when queued, so one still waiting when the game
        // closes can be queued again next session.
        PlayerPrefs.SetInt("hint_seen_" + m_activeHint, 1);
        // The text comes from the tutorial table under "HINT_" plus the name, such as "HINT_DIG".
        // A missing key shows the key itself.
        CenterScreenMessage.QueueCenterMessage(StringTables.Tutorial.GetValue("HINT_" + m_activeHint), false);
    }

    private void Update()
    {
        if (m_activeHint == null) return;
        // For example, with a 4 s display time the hint clears on the first frame after the summed
        // deltaTime reaches 4 s, and the next queued hint shows in that same frame.
        m_hintTimeLeft -= Time.deltaTime;
        if (m_hintTimeLeft > 0f) return;
        m_activeHint = null;
        StartHintSequenceQueue();
    }

    public static void StartDigHintSequence(DungeonCube cube)
    {
        // Flat cubes get the FILL hint; all others get DIG.
        Instance.QueueHint(cube.IsFlat ? "FILL" : "DIG");
    }

    public void StartFillHintSequence() { QueueHint("FILL"); }
    public void StartResupplyHintSequence() { QueueHint("RESUPPLY"); }
    public void StartWinStreakBonustHintSequence() { QueueHint("WIN_STREAK_BONUS"); }
    public void StartDailyAttackBonusHintSequence() { QueueHint("DAILY_ATTACK_BONUS"); }
    public bool StartAlreadyCompletedRaidHintSequence() { return QueueHint("ALREADY_COMPLETED_RAID"); }
    public void StartOpenChallengeWindowHintSequence() { QueueHint("OPEN_CHALLENGE_WINDOW"); }
    /// <summary>
    /// The enum name is appended, giving GUILD_TROOP_WITHDRAWAL or GUILD_TROOP_DONATION.
    /// </summary>
    public void StartGuildWindowHintSequence(GuildWindowHintType type) { QueueHint("GUILD_" + type); }
    public void ShowExceptionTutorial() { QueueHint("EXCEPTION"); }
}
