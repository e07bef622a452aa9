/*
 * Checks the game's requests and the server's replies as they reach ClientNet's handlers: guilds,
 * dreadstone conversion, e-mail sign-up, matchmaking, campaign raids, digging and the tournament
 * news. Each test boots through Start, which runs Scene.Start and one sync, then acts and waits a
 * few frames for the reply. It then calls Resync, which enters a build-mode SyncState so the
 * server's stored player is reloaded, to show that the server kept the same values. Handlers
 * subscribed to GuildController's static events are removed again inside each test, and Dispose
 * resets the statics that raids and guild replies set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dkprotocol;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The game's messages to the game-server stand-in and the replies ClientNet hands to their handlers: guilds (G1),
// dreadstone conversion (S5), e-mail sign-up (F4), matches (R2), tournament news at login (G6). The stored player
// stays in step: a sync after the change brings the same values back.
public class ServerTests : IDisposable
{
  // What a raid or a guild reply leaves in the game's statics goes with the test (the next scene starts at home).
  public void Dispose()
  {
    // Runs after every test, so raid and guild statics set by one test do not reach the next
    // scene.
    GameManager.CombatManager = null;
    GameManager.CombatType = default(CombatType);
    GameManager.PvpPlayer = null;
    GameManager.PvpDungeonData = null;
    GameManager.AttackRaid = null;
    GameManager.DefenseRaid = null;
    GameManager.GuildData = null;
  }

  static void Frames()
  {
    // 0.2 s of frames is the span each test gives a request and its reply.
    Engine.Run(0.2f);
  }

  // The scene after the login, its player synced once: the login news (a tournament reward) are paid on the server
  // at login, and on the client only when the reward pop-up runs.
  static void Start()
  {
    // The sync after the login makes CurrentPlayer hold what the server stored, including the
    // login news already paid there.
    Scene.Start();
    Resync();
  }

  static PlayerData Resync()
  {
    // Entering a build-mode sync makes the client load the player again from the server.
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    Frames();
    return GameManager.CurrentPlayer;
  }

  static GameObject Inactive(string name)
  {
    // Created inactive, so a component added to it can have its fields wired before Unity runs its
    // Awake and OnEnable on activation.
    GameObject go = new GameObject(name);
    go.SetActive(false);
    return go;
  }

  static T Part<T>(GameObject parent, string name) where T : Component
  {
    GameObject go = new GameObject(name);
    // Passing false to SetParent keeps the child's local position rather than its world position.
    go.transform.SetParent(parent.transform, false);
    return go.AddComponent<T>();
  }

  [Fact]
  public void GuildSearchFindsTheGuildAndJoinAndQuitChangeThePlayersGuild()
  {
    Start();
    List<GuildSearchData> found = null;
    // The handler is subscribed only for the search and removed once the reply has arrived; the
    // event is static and would outlive the test.
    Action<GuildSearchResponse.ResponseStatus, List<GuildSearchData>> onFound = (status, results) => found = results;
    GuildController.GuildSearchResultReceived += onFound;
    // The padded, lower-case query still finds "Night Legion".
    GuildController.SendGuildSearchRequest(" legion ");
    Frames();
    GuildController.GuildSearchResultReceived -= onFound;

    Assert.Single(found);
    Assert.Equal("Night Legion", found[0].guildName);
    Assert.Equal(2u, found[0].memberCount);

    GuildController.SendJoinGuildRequest(found[0].guildId);
    Frames();
    Assert.True(GameManager.GuildData.IsInGuild());
    // Joining a guild of two members gives a size of three, counting this player.
    Assert.Equal(3, GameManager.GuildData.GetGuildSize());
    Assert.Equal(GameManager.CurrentPlayer.id, GameManager.GuildData.thisPlayer.playerId);
    // The guild name comes back through a sync too, so the server stored the join.
    Assert.Equal("Night Legion", Resync().guild_name);

    GuildController.SendGuildPlayerQuitRequest();
    Frames();
    Assert.False(GameManager.GuildData.IsInGuild());
    Assert.Equal(string.Empty, Resync().guild_name);
  }

  [Fact]
  public void AnInvitationOnlyGuildRefusesTheJoin()
  {
    Start();
    JoinGuildResponse response = null;
    Action<JoinGuildResponse> onJoin = r => response = r;
    GuildController.GuildJoinResponseReceived += onJoin;
    // Guild 2 takes members by invitation only, so the reply's status is not OK and the player
    // stays without a guild.
    GuildController.SendJoinGuildRequest(2);
    Frames();
    GuildController.GuildJoinResponseReceived -= onJoin;

    Assert.NotEqual(JoinGuildResponse.ResponseStatus.OK, response.status);
    Assert.Equal(string.Empty, Resync().guild_name);
  }

  [Fact]
  public void CreatingAGuildCostsItsGemsOnceAndChatReachesTheGuild()
  {
    Start();
    uint gems = GameManager.CurrentPlayer.gems;
    // Creates an invitation-only guild and leaves the player as its leader.
    GuildController.SendCreateGuildRequest("Dread Pact", 2, GuildRecord.GuildRecruitingStatus.InvitationOnly);
    Frames();
    Assert.Equal("Dread Pact", GameManager.GuildData.guildName);
    Assert.Equal(GuildPlayerRecord.GuildPlayerRank.RANK_LEADER, GameManager.GuildData.thisPlayer.rank);
    // The creation cost from CoreData is taken from the client's gems.
    Assert.Equal(gems - GameManager.CoreData.guild_creation_gem_cost, GameManager.CurrentPlayer.gems);

    GuildChatResponse chat = null;
    Action<GuildChatResponse> onChat = r => chat = r;
    GuildController.GuildChatResponseReceived += onChat;
    GuildController.SendGuildChatRequest("hello minions");
    Frames();
    GuildController.GuildChatResponseReceived -= onChat;
    // The newest message in the reply is the one just sent.
    Assert.Equal("hello minions", chat.messages[chat.messages.Count - 1].message);

    PlayerData synced = Resync();
    // After a sync the gems show a single charge, so the server did not charge again.
    Assert.Equal(gems - GameManager.CoreData.guild_creation_gem_cost, synced.gems);
    Assert.Equal("Dread Pact", synced.guild_name);
  }

  [Fact]
  public void ConvertedDreadstonesBecomeGemsAndStaySo()
  {
    Start();
    PlayerData player = GameManager.CurrentPlayer;
    uint stones = player.dreadstones, gems = player.gems;

    GameObject go = Inactive("ConvertDreadstoneWindowTest");
    ConvertDreadstoneWindow window = go.AddComponent<ConvertDreadstoneWindow>();
    window.ConvertButton = Part<UIButton>(go, "ConvertButton");
    window.IncreaseButton = Part<UIButton>(go, "IncreaseButton");
    window.DecreaseButton = Part<UIButton>(go, "DecreaseButton");
    window.DreadstoneLabel = Part<UILabel>(go, "DreadstoneLabel");
    window.GemLabel = Part<UILabel>(go, "GemLabel");
    // The window is registered with the menu controller only when no conversion window is set
    // there yet.
    if (MenuUIController.Instance.DreadstoneConversionWindow == null) MenuUIController.Instance.DreadstoneConversionWindow = go;
    go.SetActive(true);

    // Three increase clicks and a release select three dreadstones before converting.
    for (int i = 0; i < 3; ++i) window.OnIncreaseClicked();
    window.OnIncreaseReleased();
    Frames();
    window.OnConvertClicked();
    Frames();
    // Three dreadstones become three gems, one for one.
    Assert.Equal(stones - 3, player.dreadstones);
    Assert.Equal(gems + 3, player.gems);

    PlayerData synced = Resync();
    Assert.Equal(stones - 3, synced.dreadstones);
    Assert.Equal(gems + 3, synced.gems);
  }

  [Fact]
  public void EmailSignUpIsAnsweredOkAndGrantsTheGemsOnce()
  {
    Start();
    uint gems = GameManager.CurrentPlayer.gems;
    GameObject go = Inactive("EmailDialogWindowTest");
    EmailDialogWindow window = go.AddComponent<EmailDialogWindow>();
    window.TitleLabel = Part<UILabel>(go, "TitleLabel");
    window.ErrorLabel = Part<UILabel>(go, "ErrorLabel");
    window.EmailInput = Part<UIInput>(go, "EmailInput");
    go.SetActive(true);
    Frames();

    window.EmailInput.text = "keeper@example.com";
    // SendMessage calls the window's SubmitClicked method by its name.
    go.SendMessage("SubmitClicked");
    Frames();
    // An OK reply closes the dialog and pays the CoreData sign-up reward.
    Assert.False(go.activeSelf);
    Assert.Equal(gems + GameManager.CoreData.email_sign_up_gem_reward_amount, GameManager.CurrentPlayer.gems);

    // A second submit after reopening does not pay again: the synced gems still show one reward.
    go.SetActive(true);
    go.SendMessage("SubmitClicked");
    Frames();
    Assert.Equal(gems + GameManager.CoreData.email_sign_up_gem_reward_amount, Resync().gems);
  }

  [Fact]
  public void APvpRaidRequestIsAnsweredWithTheOpponentAndEntersTheRaid()
  {
    Start();
    uint gold = GameManager.CurrentPlayer.gold;
    // The cost is read before the raid starts, from the player's own dungeon.
    uint cost = GameManager.DungeonData.GetMatchmakingGoldCost();
    RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID));
    Frames();

    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    Assert.Equal(CombatType.CT_PVP, GameManager.CombatType);
    Assert.Equal("Murkdeep", GameManager.PvpPlayer.dungeon_name);
    Assert.Same(GameManager.PvpPlayer.Dungeon, GameManager.PvpDungeonData);
    Assert.Same(GameManager.CurrentPlayer.Dungeon, GameManager.DungeonData);   // the own dungeon: its heart sets the cost
    // The matchmaking gold is taken once, and the server stores the same balance.
    Assert.Equal(gold - cost, GameManager.CurrentPlayer.gold);
    Assert.Equal(gold - cost, Resync().gold);
  }

  [Fact]
  public void ACampaignRaidIsAnsweredWithItsLootAndTheCombatResultIsRecorded()
  {
    Start();
    // A PvE attack on raid_goblin_camp is answered with that raid's data.
    RaidSelectUtils.StartRaid(new SelectedRaid("raid_goblin_camp", RaidType.RAID_ATTACK, SelectedRaid.RaidMode.PVE_RAID));
    Frames();
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    Assert.Equal(CombatType.CT_PVE_ATTACK, GameManager.CombatType);
    Assert.Equal("raid_goblin_camp", GameManager.AttackRaid.dungeon_name);
    // The gold offered as the raid's reward is the opponent's gold.
    Assert.Equal(GameManager.PvpPlayer.gold, GameManager.AttackRaid.gold_reward);

    CombatManager combat = GameManager.CombatManager = new CombatManager();
    bool results = false;
    // A new manager is subscribed to before the combat end is sent, so the flag shows that the
    // results reply reached it.
    combat.OnCombatResults += () => results = true;
    combat.SendCombatEnd();
    Frames();
    Assert.True(results);
    // The synced player lists this raid as a completed attack.
    Assert.Contains(Resync().completed_pve_raids, r => r.raid_name == "raid_goblin_camp" && r.type == RaidType.RAID_ATTACK);
  }

  [Fact]
  public void ADugOutRockAndItsBuriedGoldAreTheServersToo()
  {
    Start();
    uint gold = GameManager.CurrentPlayer.gold;
    // Touching rock tile (1, 4) digs it out; two seconds is time enough for the dig and its gold.
    Host.Execute("touch 1 4");
    Host.Execute("wait 2");
    Assert.Equal(gold + 150, GameManager.CurrentPlayer.gold);

    PlayerData synced = Resync();
    Assert.Equal(gold + 150, synced.gold);
    // After a sync the tile is floor and no dig tags remain, so the server applied the dig too.
    Assert.Equal(DungeonTileType.DTT_FLOOR, synced.Dungeon.rocks[1, 4]);
    Assert.Empty(synced.Dungeon.dig_tags);
  }

  [Fact]
  public void TournamentStatusAndRewardInThePlayersDataReachTheTournamentHandlersAtLogin()
  {
    try
    {
      // The tournament block is written into the copied player data before login, so the login
      // itself delivers it.
      JObject player = Scene.StartWithPlayer(json => json["tournament"] = JObject.Parse("{ status: { state: 4, tournament_id: 7, bracket_id: 1, end_time: 1 }, reward: { gems: 40, dreadstones: 2 } }"));
      Assert.Equal(7u, GameManager.GuildTournamentData.LastStatus.tournamentId);
      Assert.Equal(TournamentState.TOURNAMENT_STATE_RUNNING, GameManager.GuildTournamentData.LastStatus.state);
      Assert.Equal(40u, GameManager.GuildTournamentData.LastGemReward);
      // The 40-gem reward was already paid on the server at login; the synced gems are the stored
      // value plus 40.
      Assert.Equal((uint)player["gems"] + 40, Resync().gems);
    }
    finally
    {
      // Reset runs even after a failed assertion, so the tournament data does not reach later
      // tests.
      GameManager.GuildTournamentData.Reset();
    }
  }
}
