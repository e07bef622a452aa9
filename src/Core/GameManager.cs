/*
 * Static properties hold the current player, the server data and the controllers that register
 * themselves, such as BuildManager in its Awake. Setting CurrentPlayer raises PlayerDataSet. The
 * trophy figures come from the Elo expected score of the two players' ratings, and Update runs the
 * network pump and the back key every frame.
 */
using System;
using UnityEngine;
using dkprotocol;

// The game's hub: the current player, the server data and the controllers of the running mode, reached statically.
// The component itself pumps the network each frame and passes the device's back key to the back-key stack.
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The Elo K factor: a gain and a loss against the same opponent add up to 32 trophies, give or
    /// take rounding.
    /// </summary>
    private const float c_ELO_K = 32f;

    private static PlayerData s_currentPlayer;

    public static event Action PlayerDataSet;

    public static PlayerData CurrentPlayer
    {
        get { return s_currentPlayer; }
        set
        {
            s_currentPlayer = value;
            // Raised on every assignment, including null or the same player again.
            if (PlayerDataSet != null) PlayerDataSet();
        }
    }

    public static PlayerData PvpPlayer { get; set; }
    public static CoreData CoreData { get; set; }
    public static ShopData ShopData { get; set; }
    public static Spellbook Spellbook { get; set; }
    public static CombatType CombatType { get; set; }

    public static DungeonLayout Layout { get; set; }
    public static DungeonData DungeonData { get; set; }
    public static DungeonData PvpDungeonData { get; set; }
    public static CombatManager CombatManager { get; set; }
    public static CombatController CombatController { get; set; }
    public static CreatureManager CreatureManager { get; set; }
    public static JobManager JobManager { get; set; }
    public static TurnManager TurnManager { get; set; }
    public static BuildManager BuildManager { get; set; }
    public static BuildController BuildController { get; set; }
    public static DigController DigController { get; set; }
    public static DungeonMeshController DungeonMeshController { get; set; }
    public static ProjectileSpawnController ProjectileSpawnController { get; set; }

    public static GuildData GuildData { get; set; }
    public static GuildClientData GuildClientData { get; set; }
    public static GuildArmyData GuildArmy { get; set; }
    /// <summary>
    /// Starts non-null, unlike the other properties.
    /// </summary>
    public static GuildTournamentData GuildTournamentData { get; set; } = new GuildTournamentData();

    public static PVEDefenseRaidData DefenseRaid { get; set; }
    public static PVEAttackRaidSummary AttackRaid { get; set; }
    public static ScheduledRaidData.ScheduledRaid DailyRaid { get; set; }
    public static ChallengeData ChallengeData { get; set; }
    public static PlayerData.CompletedPVERaidRecord CompletedPveRecord { get; set; }
    public static CombatSummary ReplaySummary { get; set; }
    public static ReplayData Replay { get; set; }

    // Trophies (evil rating) won or lost against the matched player, by the Elo rule on the two ratings.
    public static uint PvpTrophyGain
    {
        // With equal ratings the score is 0.5, so the change is 16 either way. With an opponent
        // rated 400 higher the score is 1/(1+10) ≈ 0.091, so the gain is 29 and the loss is 3.
        get { return (uint)Math.Round(c_ELO_K * (1f - ExpectedPvpScore())); }
    }

    public static uint PvpTrophyLoss
    {
        get { return (uint)Math.Round(c_ELO_K * ExpectedPvpScore()); }
    }

    private static float ExpectedPvpScore()
    {
        // Without both players the score is even, giving 16 trophies each way.
        if (CurrentPlayer == null || PvpPlayer == null) return 0.5f;
        // Converted to float before subtracting so the difference keeps its sign when the opponent
        // is rated lower.
        float diff = (float)PvpPlayer.elo_rating - (float)CurrentPlayer.elo_rating;
        return 1f / (1f + Mathf.Pow(10f, diff / 400f));
    }

    public static bool IsCombatTypeTest()
    {
        return CombatType == CombatType.CT_TRIAL;
    }

    private void Update()
    {
        ClientNet.Pump();
        // GoBack's result is ignored: with no NONE-keyed callback on the stack, the key does
        // nothing.
        if (Input.GetKeyDown(KeyCode.Escape)) BackKeyController.GoBack();
    }
}
