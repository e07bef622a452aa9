using dkprotocol;
using UnityEngine;
using Xunit;

// G1–G6: the guild window, friends and tribute, troop withdrawal, the creature grid, achievements and tournaments,
// run through the program's own scene and typed commands; then the rules they rest on.
public class GuildTests
{
  const string c_window = "UI Root/GuildWindow";
  const string c_dialog = "UI Root/DialogWindow/Window";
  const string c_withdraw = "UI Root/WithdrawTroopsWindow";
  const string c_skeleton = c_withdraw + "/CreatureGrid/MinionGrid/Grid/GuildCreatureGridButton0";
  const string c_friends = c_window + "/FriendsView";
  const string c_friendGrid = c_friends + "/FriendsListPanel/FriendsContainer/FriendsGrid";

  /// <summary>
  /// Looked up on each use because every test starts a new scene; a cached controller would belong
  /// to a scene already gone.
  /// </summary>
  static BuildUIController Ui { get { return (BuildUIController)Object.FindObjectOfType(typeof(BuildUIController)); } }

  static void OpenGuildWindow()
  {
    Host.Execute("tap UI Root/HUD/GuildButton");
    Engine.Run(0.5f);
  }

  static void JoinNightLegion()
  {
    OpenGuildWindow();
    Host.Execute("tap " + c_window + "/SearchView/ResultGrid/GuildListItem0");
    Engine.Run(0.5f);
  }

  // The platform sign-in lasts for the process (the device's), so a later test finds it signed in already.
  static void ShowPlatformFriends()
  {
    Host.Execute("tap " + c_window + "/FriendsButton");
    // The social button shows only while not signed in; when it is absent an earlier test has
    // signed in already, so re-authentication is called directly.
    if (GameObject.Find(c_friends + "/PlatformSocialButton") != null) Host.Execute("tap " + c_friends + "/PlatformSocialButton");
    else MonoSingleton<SocialController>.Instance.ReauthenticateAndroidPlatformServices();
    Engine.Run(0.5f);
    // The second tap on the friends button shows the view again after the sign-in, so the friend
    // grid paths used by callers exist.
    Host.Execute("tap " + c_window + "/FriendsButton");
  }

  static void CreateGuild(string name)
  {
    OpenGuildWindow();
    Host.Execute("tap " + c_window + "/SearchView/CreateGuildButton");
    GameObject.Find(c_window + "/CreateDialog/NameInput").GetComponent<UIInput>().text = name;
    Host.Execute("tap " + c_window + "/CreateDialog/CreateButton");
    Engine.Run(0.5f);
  }

  // G1: with no guild the search view lists the stand-in's guilds; joining one fills the roster and the other views; leaving sends the quit.
  [Fact]
  public void G1_SearchJoinBrowseTheViewsAndLeave()
  {
    Scene.Start();
    OpenGuildWindow();
    Assert.Equal("Night Legion", Scene.Label(c_window + "/SearchView/ResultGrid/GuildListItem0/Title"));
    Assert.Null(GameObject.Find(c_window + "/SelectorButtons/SETTINGSSelector"));

    Host.Execute("tap " + c_window + "/SelectorButtons/CHATSelector");
    Assert.Equal(StringTables.Guild["BUTTON_TAPPED_NOT_IN_GUILD"], Scene.Label(c_dialog + "/TextLabel"));
    Host.Execute("tap " + c_dialog + "/YesButton");
    Host.Execute("tap " + c_window + "/SearchView/ResultGrid/GuildListItem1");   // invitation only
    Assert.Equal(StringTables.Guild["DIALOG_GUILD_CLOSED"], Scene.Label(c_dialog + "/TextLabel"));
    Host.Execute("tap " + c_dialog + "/YesButton");
    Assert.False(GameManager.GuildData.IsInGuild());

    Host.Execute("tap " + c_window + "/SearchView/ResultGrid/GuildListItem0");
    Engine.Run(0.5f);
    Assert.Equal("Night Legion", GameManager.GuildData.guildName);
    Host.Execute("tap " + c_window + "/SelectorButtons/ROSTERSelector");
    Assert.Equal("Murkdeep", Scene.Label(c_window + "/RosterView/MemberGrid/GuildListItem0/Title"));
    Assert.Equal(StringTables.Guild["RANK_" + GuildPlayerRecord.GuildPlayerRank.RANK_LEADER], Scene.Label(c_window + "/RosterView/MemberGrid/GuildListItem0/Detail"));
    Host.Execute("tap " + c_window + "/SelectorButtons/ACHIEVEMENTSSelector");
    Assert.Equal(StringTables.Guild["ACHIEVEMENTS_EARNED", 1, 2], Scene.Label(c_window + "/AchievementsView/EarnedLabel"));
    Assert.Null(GameObject.Find(c_window + "/RosterView"));

    Host.Execute("tap " + c_window + "/SelectorButtons/ROSTERSelector");
    Host.Execute("tap " + c_window + "/RosterView/LeaveButton");
    Assert.Equal(StringTables.Guild.GetValue("LEAVE_GUILD_DIALOG_TEXT", "Night Legion"), Scene.Label(c_dialog + "/TextLabel"));
    Host.Execute("tap " + c_dialog + "/YesButton");
    Engine.Run(0.5f);
    Assert.False(GameManager.GuildData.IsInGuild());
    Assert.NotNull(GameObject.Find(c_window + "/SearchView"));
  }

  // G1: two gold donations sent before the first reply: the player pays all the gold the guild received.
  [Fact]
  public void G1_TwoDonationsBeforeTheFirstReplyAreBothPaid()
  {
    Scene.Start();
    JoinNightLegion();
    Host.Execute("tap " + c_window + "/SelectorButtons/ROSTERSelector");
    Host.Execute("tap " + c_window + "/RosterView/PerksButton");
    // Snapshots taken before both taps, so the difference covers both donations together.
    uint gold = GameManager.CurrentPlayer.gold, donated = GameManager.GuildData.goldDonated;
    Host.Execute("tap " + c_window + "/PerksView/DonateButton");
    Host.Execute("tap " + c_window + "/PerksView/DonateButton");
    // No run between the two taps, so the second donation is sent before the first reply is
    // handled; one run then takes both replies.
    Engine.Run(0.5f);
    Assert.Equal(gold, GameManager.GuildData.goldDonated - donated);   // 1000, then the 200 left
    Assert.Equal(0u, GameManager.CurrentPlayer.gold);
  }

  // G1: a guild is created only with a name of allowed length; its leader gets the settings view.
  [Fact]
  public void G1_CreateChecksTheNameAndTheLeaderSeesSettings()
  {
    Scene.Start();
    uint gems = GameManager.CurrentPlayer.gems;
    CreateGuild("ab");
    // "ab" has 2 characters, below the minimum of 3; the dialog stays open, so its input is filled
    // again below.
    Assert.Equal(StringTables.Guild["CREATE_NAME_LENGTH", 3, 32], Scene.Label(c_window + "/CreateDialog/ErrorLabel"));
    Assert.False(GameManager.GuildData.IsInGuild());

    GameObject.Find(c_window + "/CreateDialog/NameInput").GetComponent<UIInput>().text = "Deep Ones";
    Host.Execute("tap " + c_window + "/CreateDialog/CreateButton");
    Engine.Run(0.5f);
    Assert.Equal("Deep Ones", GameManager.GuildData.guildName);
    // The gems snapshot precedes the refused try, so this shows only the successful creation was
    // charged.
    Assert.Equal(gems - GameManager.CoreData.guild_creation_gem_cost, GameManager.CurrentPlayer.gems);
    Host.Execute("tap " + c_window + "/SelectorButtons/SETTINGSSelector");
    Assert.Equal("Deep Ones", Scene.Label(c_window + "/SettingsView/GuildName"));
  }

  // G1: with the GUILDS switch off the window shows the maintenance text and no views.
  [Fact]
  public void G1_MaintenanceTextWhenGuildsAreSwitchedOff()
  {
    Scene.Start();
    // Set after the scene starts but before the window opens; the window reads the switch when it
    // opens.
    LoginController.CompletedManifest.server_switches[ManifestData.SystemSwitchType.GUILDS] = ManifestData.SystemSwitchStatus.MAINTENANCE;
    OpenGuildWindow();
    Assert.Equal(StringTables.Guild["DIALOG_MAITENANCE"], Scene.Label(c_window + "/CenterTextLabel"));
    Assert.Null(GameObject.Find(c_window + "/SelectorButtons/SEARCHSelector"));
    Assert.Null(GameObject.Find(c_window + "/SearchView"));
  }

  // G2: after signing in to the platform its friends are listed; a leader invites one; the tribute is claimed once, then counts down.
  // One friend who plays earns the tier from 0 friends (2 gems), not the next one (5 friends).
  [Fact]
  public void G2_FriendsInviteAndTheDailyTribute()
  {
    Scene.Start();
    CreateGuild("Deep Ones");
    ShowPlatformFriends();
    // Friend items are named by the ThirdParty value followed by the index within it.
    string friend = c_friendGrid + "/" + (int)GuildInviteRequest.ThirdParty.PLAY + "0";
    Assert.Equal("Ilse Varga", Scene.Label(friend + "/DisplayName"));

    Host.Execute("tap " + friend);
    Host.Execute("tap " + friend + "/InviteButton");
    Engine.Run(0.5f);
    Assert.Equal(StringTables.Guild["REQUEST_PENDING_LABEL"], Scene.Label(c_dialog + "/TextLabel"));
    Host.Execute("tap " + c_dialog + "/YesButton");

    PlayerData player = GameManager.CurrentPlayer;
    uint gems = player.gems;
    // The more-friends bonus comes on top of the 2 gems because the friend count is now above
    // highest_friend_count (see the tribute timing test).
    uint tribute = 2 + GameManager.CoreData.more_friends_reward.gems;
    Host.Execute("tap " + c_friends + "/TributePanel/TributeClaimButton");
    Assert.Equal(gems + tribute, player.gems);
    Host.Execute("tap " + c_friends + "/TributePanel/TributeClaimButton");   // disabled now: nothing more
    Assert.Equal(gems + tribute, player.gems);
    // Right after a claim the countdown shows a full day.
    Assert.Equal("24:00:00", Scene.Label(c_friends + "/TributePanel/TributeClaimButton/Label"));
  }

  // G2: a visit shows the friend's dungeon in place of home, without the HUD and the guild window, to look at only; the
  // back key goes home. A test of a friend no player is linked to is refused.
  [Fact]
  public void G2_VisitAFriendsDungeonAndGoHome()
  {
    Scene.Start();
    OpenGuildWindow();
    ShowPlatformFriends();
    string friend = c_friendGrid + "/" + (int)GuildInviteRequest.ThirdParty.PLAY + "0";
    Host.Execute("tap " + friend);
    Host.Execute("tap " + friend + "/VisitButton");
    Engine.Run(0.5f);
    Assert.NotNull(GameObject.Find("Dungeon/Buildings/dungeon_heart 2 2"));
    // The home guild lair is missing because the friend's dungeon replaced home; its return after
    // the back key shows home reloaded.
    Assert.Null(GameObject.Find("Dungeon/Buildings/guild_lair 4 5"));
    Assert.Null(GameObject.Find("UI Root/HUD") ?? GameObject.Find(c_window));
    // Touching the heart at 2 2 opens no unit info: the visit is view-only.
    Host.Execute("touch 2 2");
    Assert.Null(GameObject.Find("UI Root/UnitInfo"));

    BackKeyController.GoBack();
    Engine.Run(0.5f);
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
    Assert.NotNull(GameObject.Find("Dungeon/Buildings/guild_lair 4 5"));
    Assert.NotNull(GameObject.Find("UI Root/HUD"));

    // No player is linked to this id, so the test raid is refused and the game stays in build
    // mode.
    RaidSelectUtils.StartRaid(new SelectedRaid(null, null, SelectedRaid.RaidMode.TEST_FRIEND), false, 0, "100007385", GuildInviteRequest.ThirdParty.FACEBOOK);
    Engine.Run(0.5f);
    Assert.Equal(StringTables.Guild["DIALOG_USER_NOT_LINKED"], Scene.Label(c_dialog + "/TextLabel"));
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
  }

  // G3: withdrawn creatures leave the guild's deposit for the lair and start the cooldown; a rush spends gems after the confirm.
  [Fact]
  public void G3_WithdrawStartsTheCooldownAndARushEndsIt()
  {
    Scene.Start();
    JoinNightLegion();
    Host.Execute("tap " + c_window + "/CloseButton");
    Host.Execute("touch 4 5");
    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/WithdrawTroops/WithdrawTroopsButton");
    Engine.Run(0.5f);
    // The count is passed as a string to match the label's format.
    Assert.Equal(StringTables.Guild["CREATURES_LEFT", "8"], Scene.Label(c_skeleton + "/InDungeonText"));
    Host.Execute("tap " + c_skeleton + "/Button");
    Host.Execute("tap " + c_skeleton + "/Button");
    // 2 creatures queued against a capacity of 4.
    Assert.Equal(StringTables.Guild["TROOP_WITHDRAW_PROMPT", 2, 4], Scene.Label(c_withdraw + "/CapacityPrompt"));
    // Snapshot before confirming, so the +2 counts only this withdrawal.
    uint spawned = GameManager.CreatureManager.GetTotalGuildSpawnedPopulation();
    Host.Execute("tap " + c_withdraw + "/ActionButton");
    Engine.Run(0.5f);
    Assert.Equal(spawned + 2, GameManager.CreatureManager.GetTotalGuildSpawnedPopulation());
    Assert.False(GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.HasElapsed);

    uint gems = GameManager.CurrentPlayer.gems;
    Host.Execute("tap " + c_withdraw + "/CoolDownOverlay/CoolDownParent/RushButton");
    Assert.NotNull(GameObject.Find(c_withdraw + "/CoolDownOverlay/RushTimeParent"));
    // The gems are taken only once the rush timer has run out, so the check waits the full
    // rush_timer_s plus a margin.
    Engine.Run(GameManager.CoreData.rush_timer_s + 0.5f);
    Assert.Equal(gems - GameManager.CoreData.guild_variables.withdrawal_accelerate_cost, GameManager.CurrentPlayer.gems);
    Assert.True(GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.HasElapsed);
    Assert.Null(GameObject.Find(c_withdraw + "/CoolDownOverlay"));
  }

  static PlayerData Resync()
  {
    // A new sync replaces CurrentPlayer with the server's copy, so callers must use the returned
    // object; earlier references still hold the old data.
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    Engine.Run(0.2f);
    return GameManager.CurrentPlayer;
  }

  // G4: holding a creature button summons again and again, faster while held; each summon is paid and goes to the
  // server, and the heart's four portals summon the creatures for the army (a fifth waits); the server keeps both.
  // The immortal is not summoned for gold; one that can't be afforded, or whose home building is missing, is refused.
  [Fact]
  public void G4_HoldToSummonSpeedsUpAndRefusesWhatCantBeAfforded()
  {
    Scene.Start();
    const string grid = "UI Root/SummonWindow/CreatureGrid/MinionGrid/Grid/", button = grid + "CreatureGridButton0";
    PlayerData player = GameManager.CurrentPlayer;
    Host.Execute("tap UI Root/HUD/SummonButton");
    // The grid follows this order, so button 0 is the skeleton throughout.
    Assert.Equal(new[] { "skeleton", "goblin" }, Ui.SummonWindow.GetComponent<SummonWindow>().CreatureGrid.Buttons.ConvertAll(b => b.Creature));
    Assert.Equal("100", Scene.Label(button + "/CostDisplay/Label"));
    uint count = player.army.GetCount("skeleton", ArmyType.ARMY_HOME), gold = player.gold;

    // first summon after the 0.1 s press delay, then every 0.5 s shortened by 1.2 each time: 4 within 1.5 s, not 3;
    // the file's running summon holds a portal, so three more start and the fourth waits
    Host.Execute("hold " + button + "/Button 1.5");
    // 4 summons at 100 gold each.
    Assert.Equal(gold - 400, player.gold);
    Assert.Equal(4, player.portals.FindAll(p => p.creature_type == "skeleton").Count);
    Assert.Equal(new[] { "skeleton" }, player.summon_queue);
    player = Resync();
    Assert.Equal(gold - 400, player.gold);
    // After the resync the server reports the same 4 portals and the one queued summon.
    Assert.Equal(4, player.portals.Count);
    Assert.Single(player.summon_queue);

    // the portals' 30 s run out: their creatures join the army, and the waiting one takes the first free portal
    Host.Execute("wait 31");
    Assert.Equal(count + 4, player.army.GetCount("skeleton", ArmyType.ARMY_HOME));
    Assert.Empty(player.summon_queue);
    Assert.Equal(count + 4, Resync().army.GetCount("skeleton", ArmyType.ARMY_HOME));

    Host.Execute("tap UI Root/HUD/SummonButton");
    Host.Execute("tap " + grid + "CreatureGridButton1/Button");      // the goblin's guard post is missing
    Engine.Run(0.5f);
    string requirement = StringTables.Ui["CREATURE_REQUIRES_BUILDING", "Guard Post"];
    Assert.Equal(requirement, Scene.Label(grid + "CreatureGridButton1/RequirementText"));
    Assert.Equal(requirement, Scene.Label("UI Root/CenterScreenMessage/MessageLabel"));
    // The refused summon charged nothing: gold is still 400 below the start.
    Assert.Equal(gold - 400, GameManager.CurrentPlayer.gold);

    // Leaves 50 gold, below the skeleton's cost of 100.
    GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Gold, GameManager.CurrentPlayer.gold - 50, "test");
    Host.Execute("tap " + button + "/Button");
    Engine.Run(0.5f);
    Assert.Equal(50u, GameManager.CurrentPlayer.gold);
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_RESOURCES_TITLE"], Scene.Label(c_dialog + "/TitleLabel"));
  }

  // G5: achievements unlocked come up one after another; a rank hidden from the window is skipped. The menu's
  // achievements window lists those the window shows with the player's visible ranks, and goes on back.
  [Fact]
  public void G5_UnlockedAchievementsPopUpInTurn()
  {
    Scene.Start();
    Engine.Run(0.5f);
    Assert.Equal(StringTables.Ui["ACHIEVEMENT_DIG_MASTER"], Scene.Label("UI Root/AchievementUnlockedWindow/Window/AchievementName"));
    Assert.Equal("5", Scene.Label("UI Root/AchievementUnlockedWindow/Window/Reward/RewardAmount"));
    Engine.Run(3f);
    Assert.Equal(StringTables.Ui["ACHIEVEMENT_FIRST_BLOOD"], Scene.Label("UI Root/AchievementUnlockedWindow/Window/AchievementName"));
    Engine.Run(3f);
    Assert.Null(GameObject.Find("UI Root/AchievementUnlockedWindow/Window"));

    Host.Execute("tap UI Root/HUD/MenuBar/CollapseButton");
    Host.Execute("tap UI Root/HUD/MenuBar/Grid/AchievementsButton");
    const string window = "UI Root/AchievementsWindow/";
    Assert.Equal(StringTables.Ui["ACHIEVEMENT_DIG_MASTER"], Scene.Label(window + "Grid/AchievementListItem0/Title"));
    Assert.Equal("1/2", Scene.Label(window + "Grid/AchievementListItem0/Value"));     // rank 2 reached, but hidden
    Assert.Equal(StringTables.Ui["ACHIEVEMENT_FIRST_BLOOD"], Scene.Label(window + "Grid/AchievementListItem1/Title"));
    Assert.Null(GameObject.Find(window + "Grid/AchievementListItem2"));                // the secret keeper is left out
    // 2 of 3 visible ranks; the total of 3 matches GetTotalNumVisibleAchievementRanks below.
    Assert.Equal(StringTables.Ui["ACHIEVEMENTS_RANKS_EARNED", 2, 3], Scene.Label(window + "EarnedLabel"));
    Host.Execute("back");
    Assert.Null(GameObject.Find("UI Root/AchievementsWindow"));
  }

  // G6: the login's tournament news (here for a member of Night Legion, with a winner reward in the player's data): the
  // qualified splash, then the winner splash marking the player's guild, then the reward, granted once.
  [Fact]
  public void G6_SplashesInTurnAndTheRewardOnce()
  {
    // Cleared so no stored tournament id or earlier device state carries over; this is also why
    // the what's-new window comes first.
    PlayerPrefs.DeleteAll();
    Scene.StartWithPlayer(json =>
    {
      json["tournament"]["reward"] = new Newtonsoft.Json.Linq.JObject { { "gems", 100 }, { "dreadstones", 10 } };
      // Puts the player in Night Legion, whose results entry is then marked as the player's guild.
      json["guild_id"] = 1;
    });
    PlayerData player = GameManager.CurrentPlayer;
    uint gems = player.gems;
    Host.Execute("tap WhatsNewWindow/WindowRoot/BackButton");            // a new device's what's new comes first
    Host.Execute("tap UI Root/ReplayDialogWindow/Window/CloseButton");   // the pop-up queued before the news
    Assert.Equal(StringTables.Tournament["GUILD_TOURNAMENT_QUALIFIED_MESSAGE_QUALIFIED_ELITE"], Scene.Label("UI Root/TournamentQualifiedSplash/Splash/Elite/Message"));
    Assert.Null(GameObject.Find("UI Root/TournamentWinnerPanel"));

    Host.Execute("tap UI Root/TournamentQualifiedSplash/Splash/BackButton");
    Assert.Equal("1. Night Legion", Scene.Label("UI Root/TournamentWinnerPanel/TournamentWinnerSplash/GuildTournament/EntryGrid/GuildListItem0/Title"));
    Assert.Equal(StringTables.Tournament["GUILD_TOURNAMENT_RESULTS_YOUR_GUILD"], Scene.Label("UI Root/TournamentWinnerPanel/TournamentWinnerSplash/GuildTournament/EntryGrid/GuildListItem0/Value"));
    // Entries for other guilds carry no marker.
    Assert.Equal("", Scene.Label("UI Root/TournamentWinnerPanel/TournamentWinnerSplash/GuildTournament/EntryGrid/GuildListItem1/Value"));
    Host.Execute("tap UI Root/TournamentWinnerPanel/TournamentWinnerSplash/ReturnToDungeonButton");
    Assert.Equal(StringTables.Ui["DIALOG_TOURNAMENT_WINNER_TEXT", "100", "10"], Scene.Label(c_dialog + "/TextLabel"));
    Host.Execute("tap " + c_dialog + "/YesButton");
    Assert.Equal(gems + 100, player.gems);

    // A fresh player request: the reward must not be granted a second time and no dialog may open.
    ClientNet.RequestPlayer(false, false);
    Engine.Run(0.5f);
    Assert.Equal(gems + 100, GameManager.CurrentPlayer.gems);
    Assert.Null(GameObject.Find(c_dialog));
    // The prefs, cleared at the start, now hold the qualified tournament's id.
    Assert.Equal(7, PlayerPrefs.GetInt("last_qualified_tournament_id", -1));
  }

  // G6: a PvP raid asks the tournament question only while the guild plays a tournament; Night Legion's qualifier has
  // ended, so its member's raid starts at once.
  [Fact]
  public void PvpRaidAsksNoTournamentQuestionOutsideATournament()
  {
    Scene.Start();
    JoinNightLegion();
    Host.Execute("tap " + c_window + "/CloseButton");
    Host.Execute("tap UI Root/HUD/RaidButton");
    Engine.Run(0.1f);
    Host.Execute("tap UI Root/RaidWindow/SelectView/Grid/PvpRaidGridButton/PvpButton");
    Engine.Run(0.2f);
    // The state is read after the raid has started, showing that no question stopped it.
    Assert.Equal(TournamentState.TOURNAMENT_STATE_QUALIFIER_ENDED, GameManager.GuildData.tournamentStatus.state);
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
  }

  // Invites: only the leader and the co-leader get the invite button; a friend who doesn't play only gets the challenge.
  [Fact]
  public void InviteButtonFollowsTheRank()
  {
    Scene.Start();
    JoinNightLegion();
    ShowPlatformFriends();
    GuildWindowFriendItem item = GameObject.Find(c_friendGrid + "/20").GetComponent<GuildWindowFriendItem>();
    // Rank 0 has no named value and sits below the other two.
    foreach (GuildPlayerRecord.GuildPlayerRank rank in new[] { (GuildPlayerRecord.GuildPlayerRank)0, GuildPlayerRecord.GuildPlayerRank.RANK_HERMANO_MAYOR, GuildPlayerRecord.GuildPlayerRank.RANK_LEADER })
    {
      GameManager.GuildData.thisPlayer.rank = rank;
      item.ShowButtons();
      // Rank 0 hides the invite; both other ranks show it.
      Assert.Equal(rank != 0, item.InviteButton.activeSelf);
      Assert.True(item.VisitButton.activeSelf && item.TestButton.activeSelf);
    }
    GuildWindowFriendItem other = GameObject.Find(c_friendGrid + "/21").GetComponent<GuildWindowFriendItem>();   // doesn't play, by the social data
    other.ShowButtons();
    Assert.False(other.InviteButton.activeSelf || other.VisitButton.activeSelf || other.TestButton.activeSelf);
    Assert.True(other.ChallengeButton.activeSelf);
  }

  // Tribute timing: claimable once a day from the last claim, counting down in between.
  [Fact]
  public void TributeIsClaimableADayAfterTheLastClaim()
  {
    Scene.Start();
    // One day in milliseconds: 24 × 3600 × 1000 = 86,400,000.
    const long day = 24L * 3600L * 1000L;
    GameManager.CurrentPlayer.last_daily_login_claimed_timestamp_ms = 1000;
    Assert.False(DkUtil.CanClaimFriendsTribute(1000 + day - 1));
    // 1 ms before the day is up, 1 ms remains.
    Assert.Equal(1ul, DkUtil.NextFriendTributeClaimTime(1000 + day - 1));
    Assert.True(DkUtil.CanClaimFriendsTribute(1000 + day));
    Assert.False(GuildWindowFriendsView.IsNewFriendBonusAvailable(0));
    GameManager.CurrentPlayer.highest_friend_count = 2;
    // The bonus needs a count above highest_friend_count: 2 equals it and is refused, 3 passes.
    Assert.False(GuildWindowFriendsView.IsNewFriendBonusAvailable(2));
    Assert.True(GuildWindowFriendsView.IsNewFriendBonusAvailable(3));
  }

  // Withdraw limits: the queue stops at the guild pop cap, and a running cooldown disables the creatures.
  [Fact]
  public void WithdrawStopsAtThePopCapAndDuringTheCooldown()
  {
    Scene.Start();
    JoinNightLegion();
    Host.Execute("tap " + c_window + "/CloseButton");
    BuildUIController.OpenWithdrawTroopsClicked();
    Engine.Run(0.5f);
    GuildCreatureGridButton button = GameObject.Find(c_skeleton).GetComponent<GuildCreatureGridButton>();
    uint room = GameManager.DungeonData.GuildPopCap - GameManager.CreatureManager.GetTotalGuildSpawnedPopulation();
    // Tapping 2 more times than there is room shows the queue stops at the pop cap.
    for (int i = 0; i < room + 2; i++) Host.Execute("tap " + c_skeleton + "/Button");
    Assert.Equal(room.ToString(), Scene.Label(c_skeleton + "/InQueueText"));
    Assert.False(button.IsEnabled());

    Host.Execute("tap " + c_skeleton + "/CancelButton");
    Assert.True(button.IsEnabled());
    // A 60,000 ms cooldown; the 60.5 s run below outlasts it.
    GameManager.CurrentPlayer.guild_minion_withdrawl_cooldown_timer.Start(60000, 100);
    Engine.Run(0.1f);
    Assert.False(button.IsEnabled());
    Assert.NotNull(GameObject.Find(c_withdraw + "/CoolDownOverlay"));
    Engine.Run(60.5f);                                              // the cooldown runs out with the dialog open
    Assert.Null(GameObject.Find(c_withdraw + "/CoolDownOverlay"));
    Assert.True(button.IsEnabled());
  }

  // Achievement data: lookups by key, by challenge and by rank; visible ranks leave out hidden ones.
  [Fact]
  public void AchievementLookupsAndVisibleRanks()
  {
    Scene.Start();
    AchievementsData data = GameManager.CoreData.Achievements;
    Assert.Equal("ach_dig", data.GetAchievement("dig_master").icon);
    Assert.Null(data.GetAchievement("no_such"));
    Assert.Equal("first_blood", data.GetAchievementForChallenge(new ChallengeData { challenge_name = "chal_first_blood" }).key);
    // Rank 2 is the last one; rank 3 returns null.
    Assert.Equal(20u, data.GetAchievementRank("dig_master", 2).gem_reward);
    Assert.Null(data.GetAchievementRank("dig_master", 3));
    Assert.Equal(2, data.GetAchievement("dig_master").NumVisibleRanks);
    Assert.Equal(0, data.GetAchievement("secret_keeper").NumVisibleRanks);
    // 2 visible ranks from dig_master, 0 from secret_keeper and 1 from first_blood make 3.
    Assert.Equal(3, data.GetTotalNumVisibleAchievementRanks());
  }

  // Bracket type: bracket 0 is the elite bracket, any other the standard one; the splashes follow it.
  [Fact]
  public void BracketZeroIsElite()
  {
    // A pure lookup, so no scene is started.
    Assert.Equal(GuildTournamentData.BracketType.ELITE, TournamentUtil.GetBracketType(0));
    Assert.Equal(GuildTournamentData.BracketType.STANDARD, TournamentUtil.GetBracketType(1));
    Assert.Equal(GuildTournamentData.BracketType.STANDARD, TournamentUtil.GetBracketType(7));
  }
}
