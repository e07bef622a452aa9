using System;
using System.Collections.Generic;
using dkprotocol;
using UnityEngine;
using Xunit;

// R1-R4: choosing a raid, run through the program's own scene and typed commands: the raid select screen, the campaign
// list, the challenge window, and the schedule, clock and ambient colours they rest on.
public class RaidSelectTests
{
  /// <summary>
  /// Paths of the raid window's views. c_rows ends in a slash, so a row's name and its child path
  /// are appended to it directly.
  /// </summary>
  const string c_window = "UI Root/RaidWindow";
  const string c_select = c_window + "/SelectView";
  const string c_rows = c_window + "/CampaignView/ScrollPanel/Grid/";

  /// <summary>
  /// Turns a UTC time into the milliseconds the sync clock takes.
  /// </summary>
  static long Ms(string utc) { return DkUtil.ParseTimeToSyncMS(utc); }

  static GameObject Find(string path) { return GameObject.Find(path); }

  // The scene at a given server time (the daily raid and the events follow the clock), with the raid window opened.
  static void OpenRaidWindow(string utc, Action<Newtonsoft.Json.Linq.JObject> player = null)
  {
    if (player == null) Scene.Start(); else Scene.StartWithPlayer(player);
    // The clock is set after the login and then ticked by zero, so the raid window opened next
    // reads this time.
    SyncClock.SyncToRemote(Ms(utc));
    SyncClock.TickClock(0);
    Host.Execute("tap UI Root/HUD/RaidButton");
    Engine.Run(0.1f);
  }

  // R1: the buttons with their loot and bonus text, the daily raid counting down and expiring, the info flip, a PvP
  // start refused for too little gold, and the close.
  [Fact]
  public void RaidSelectScreenShowsItsRaidsAndRefusesPvpWithoutGold()
  {
    // The clock starts two seconds before the UTC day turns, so the later "wait 2" outlives the
    // daily raid.
    OpenRaidWindow("2026-12-10T23:59:58Z");
    Assert.Equal(BuildUIController.State.Raid, BuildUIController.CurrentState);
    string pvp = c_select + "/Grid/PvpRaidGridButton/PvpButton/PrimaryView/";
    Assert.Equal("10/20", Scene.Label(pvp + "BaseSlot/DailyLoot/Count"));
    Assert.Equal("1", Scene.Label(pvp + "WinStreak/Count"));
    Assert.Equal(StringTables.Ui["RAID_BUTTON_SKIP"] + ":\nIron Gate", Scene.Label(c_select + "/ChallengeButton/PrimaryView/Label"));
    string daily = c_select + "/Grid/EventRaidGridButton/ScheduledRaidButton/PrimaryView/";
    Assert.Equal("5", Scene.Label(daily + "Loot/GemCount"));
    Assert.Equal("100", Scene.Label(daily + "Loot/GrindCount"));
    Assert.Null(Find(c_select + "/Grid/PveRaidGridButton/CampaignButton"));

    // two seconds later the daily raid is over: the campaign button takes its place, with the loot of the raid the
    // last win opened (First Defense won: Troll Bridge)
    Host.Execute("wait 2");
    Assert.Null(Find(c_select + "/Grid/EventRaidGridButton/ScheduledRaidButton"));
    string pve = c_select + "/Grid/PveRaidGridButton/CampaignButton/PrimaryView/";
    Assert.Equal("1.5K", Scene.Label(pve + "Loot/GoldCount"));
    Assert.Equal("900", Scene.Label(pve + "Loot/StoneCount"));
    Assert.Equal("UI/raid/icon_raid_single_attack", Find(pve + "IconFit/RaidIcon").GetComponent<UIImage>().ImageName);

    Host.Execute("tap " + c_select + "/Grid/PvpRaidGridButton/PvpButton/InfoButton");
    Assert.NotNull(Find(c_select + "/Grid/PvpRaidGridButton/PvpButton/InfoView"));
    Assert.Null(Find(c_select + "/Grid/PvpRaidGridButton/PvpButton/PrimaryView"));
    Host.Execute("tap " + c_select + "/Grid/PvpRaidGridButton/PvpButton/InfoButton");
    Assert.NotNull(Find(pvp));

    PlayerData player = GameManager.CurrentPlayer;
    // This leaves the player exactly one gold short of the matchmaking cost. With 5000 gold and a
    // cost of 300, 4701 is deducted and 299 remains.
    player.DeductResource(ResourceMeter.Resource.Gold, player.gold - (GameManager.DungeonData.GetMatchmakingGoldCost() - 1), "test");
    uint gold = player.gold;
    Host.Execute("tap " + c_select + "/Grid/PvpRaidGridButton/PvpButton");
    Engine.Run(0.1f);
    Assert.Equal(StringTables.Ui["DIALOG_CANT_RAID_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    // The refusal comes before anything is spent: the gold and the build mode are unchanged.
    Assert.Equal(gold, player.gold);
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");

    Host.Execute("tap " + c_window + "/CloseButton");
    Assert.Null(Find(c_window));
    Assert.Equal(BuildUIController.State.Initial, BuildUIController.CurrentState);
  }

  // R1: the daily raid played once is retried for gems; with too few the gems prompt shows and nothing is spent.
  [Fact]
  public void TheDailyRaidsRetryAsksForGemsWhenShort()
  {
    const string daily = c_select + "/Grid/EventRaidGridButton/ScheduledRaidButton";
    OpenRaidWindow("2026-12-20T12:00:00Z");
    Host.Execute("tap " + daily);
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Engine.Run(0.2f);
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    Host.Execute("tap Dungeon/RaidUI/TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 1");
    // The first Return skips the scoreboard's reveal, and the second leaves the raid.
    Host.Execute("tap Dungeon/RaidUI/VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 1");
    Host.Execute("tap Dungeon/RaidUI/VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 1");
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);

    // An hour later the same daily raid is on but already played, so the tap offers the gem retry.
    SyncClock.SyncToRemote(Ms("2026-12-20T13:00:00Z"));
    SyncClock.TickClock(0);
    PlayerData player = GameManager.CurrentPlayer;
    // Leaves exactly three gems, fewer than the retry asks for here.
    player.DeductResource(ResourceMeter.Resource.Gems, player.gems - 3, "test");
    Host.Execute("tap UI Root/HUD/RaidButton");
    Host.Execute("tap " + daily);
    Assert.Equal(StringTables.Ui["RAID_SCHEDULED_RAID_RETRY_BUTTON"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Engine.Run(0.1f);
    Assert.Equal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], Scene.Label("UI Root/DialogWindow/Window/TitleLabel"));
    Assert.Equal(3u, player.gems);
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
  }

  // R2: a row per campaign raid (complete, loot left, opened by the win before it, with its immortal); back returns to
  // the select view; a start goes to the server stand-in, whose match puts the game into the raid.
  [Fact]
  public void CampaignListShowsTheRaidsAndStartsOne()
  {
    OpenRaidWindow("2026-12-10T12:00:00Z");
    Host.Execute("tap " + c_select + "/Grid/PveRaidGridButton/CampaignSmallButton");
    // The wait lets the campaign view open before its rows are read.
    Host.Execute("wait 2");
    Assert.NotNull(Find(c_rows + "raid_goblin_camp/CompleteLabel"));
    Assert.Equal("Goblin Camp", Scene.Label(c_rows + "raid_goblin_camp/Attack/RaidNameLabel"));
    Assert.Equal("50", Scene.Label(c_rows + "raid_first_defense/Defense/Resources/AvailablePlunder/Gold/Label"));
    Assert.Equal("0", Scene.Label(c_rows + "raid_first_defense/Defense/Resources/AvailablePlunder/Stone/Label"));
    // Troll Bridge is open because First Defense, the raid before it, has been won in this
    // player's data.
    Assert.Null(Find(c_rows + "raid_troll_bridge/Attack/LockedIcon"));
    Assert.NotNull(Find(c_rows + "raid_troll_bridge/Attack/StartRaidButton"));
    UISprite immortal = Find(c_rows + "raid_troll_bridge/Attack/ImmortalIcon").GetComponent<UISprite>();
    Assert.True(immortal.enabled && !immortal.grayscale);
    Assert.Equal("portrait_troll", immortal.spriteName);

    Host.Execute("tap " + c_window + "/BackButton");
    Assert.Null(Find(c_window + "/CampaignView"));
    Assert.NotNull(Find(c_select));
    Host.Execute("tap " + c_select + "/Grid/PveRaidGridButton/CampaignSmallButton");

    Host.Execute("tap " + c_rows + "raid_first_defense/Defense/StartRaidButton");
    Engine.Run(0.2f);
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    Assert.Equal(CombatType.CT_PVE_DEFENSE, GameManager.CombatType);
    Assert.Equal("raid_first_defense", GameManager.DefenseRaid.raid_name);
    Assert.Null(Find(c_window));
  }

  // R3: the challenge window from the raid select screen: available and completed tabs, a locked row can't be
  // requested, the selected one is requested from the server stand-in.
  [Fact]
  public void ChallengeWindowListsSelectsAndRequests()
  {
    OpenRaidWindow("2026-12-10T12:00:00Z");
    Host.Execute("tap " + c_select + "/ChallengeButton");
    Engine.Run(0.1f);
    const string w = "UI Root/ChallengeWindow/";
    Assert.Equal(BuildUIController.State.Challenge, BuildUIController.CurrentState);
    Assert.Equal("Iron Gate", Scene.Label(w + "ScrollPanel/Grid/ChallengeListItem0/NameLabel"));
    Assert.NotNull(Find(w + "ScrollPanel/Grid/ChallengeListItem0/SelectedBorder"));
    Assert.NotNull(Find(w + "ScrollPanel/Grid/ChallengeListItem1/LockedIcon"));
    Assert.Equal("Get past the spike trap to the heart.", Scene.Label(w + "InfoPanel/Content/DescriptionLabel"));

    Host.Execute("tap " + w + "CompletedTab");
    Assert.Equal("First Blood", Scene.Label(w + "ScrollPanel/Grid/ChallengeListItem0/NameLabel"));
    Assert.NotNull(Find(w + "ScrollPanel/Grid/ChallengeListItem0/CompletedIcon"));
    Assert.Null(Find(w + "SelectButton"));

    Host.Execute("tap " + w + "AvailableTab");
    Host.Execute("tap " + w + "ScrollPanel/Grid/ChallengeListItem1");
    Assert.Equal("Deep Vault", Scene.Label(w + "InfoPanel/Content/TitleLabel"));
    Assert.Null(Find(w + "SelectButton"));
    Host.Execute("tap " + w + "ScrollPanel/Grid/ChallengeListItem0");
    Host.Execute("tap " + w + "SelectButton");
    Engine.Run(0.2f);
    Assert.Equal("chal_iron_gate", GameManager.ChallengeData.challenge_name);
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    Assert.Equal("Iron Gate", GameManager.PvpPlayer.dungeon_name);
    Assert.Null(Find("UI Root/ChallengeWindow"));                       // home's windows close as the raid begins
    Assert.Null(Find("UI Root/FullscreenOverlay"));
    Assert.Equal("80", Scene.Label("Dungeon/RaidUI/HUD/ManaBar/ManaMeter/ValueLabel"));   // the challenge's own mana
    Assert.NotNull(Find("Dungeon/RaidUI/HUD/EnemyInfo/GuildIcon/EmptyGuildIcon"));       // a guildless dungeon
  }

  // R3, V4: a player with no challenge completed wins Iron Gate (played): the chest, closed by the back key during its
  // reveal, has added its gems and let the pop-up queue go on; the challenge window, first opened with its completed tab
  // hidden, shows the tab when opened again.
  [Fact]
  public void AFirstClearPaysItsChestClosedEarlyAndShowsTheCompletedTab()
  {
    // With no challenge completed, the completed tab is hidden and First Blood is the first row,
    // so Iron Gate is row 1.
    OpenRaidWindow("2026-12-10T12:00:00Z", json => json["completed_challenges"] = new Newtonsoft.Json.Linq.JArray());
    ActionQueue.Clear();                                // the login's pop-ups aside
    // d ends at the button's name; the deploy slot's index is appended to it.
    const string w = "UI Root/ChallengeWindow/", r = "Dungeon/RaidUI/", d = r + "DeployWindow/Bar/Grid/DeployButton";
    Host.Execute("tap " + c_select + "/ChallengeButton");
    Engine.Run(0.1f);
    Assert.Null(Find(w + "CompletedTab"));
    Host.Execute("tap " + w + "ScrollPanel/Grid/ChallengeListItem1");   // Iron Gate, after First Blood
    Host.Execute("tap " + w + "SelectButton");
    string fireball = "tap " + r + "HUD/Spellbook/Grid/fireball\ntouch 1 1\nwait 1.5\n";
    string play = "wait 2\ntap " + d + "0\ntouch 3 1\ntouch 1 3\ntouch 3 3\nwait 6\ntouch 3 1\ntouch 1 3\ntouch 3 3\nwait 6\n" + fireball + fireball
      + fireball + fireball + "tap " + d + "1\ntouch 1 3\nwait 20\ntap UI Root/RewardWindow/ChestParent\nwait 0.3\ntap UI Root/RewardWindow/ChestParent\nwait 2";
    // Each line is one host command, run in order. The order of taps, touches and waits is what
    // plays the challenge out to a win.
    foreach (string command in play.Split('\n')) Host.Execute(command);
    PlayerData player = GameManager.CurrentPlayer;
    // Read after two chest taps. The third tap, below, is the one that opens the chest.
    uint gems = player.gems;
    Host.Execute("tap UI Root/RewardWindow/ChestParent");
    Host.Execute("wait 0.3");
    // The back key during the reveal closes the chest. It must still pay out and let the queue go
    // on.
    Host.Execute("back");
    Assert.Null(Find("UI Root/RewardWindow"));
    Assert.Equal(gems + 25, player.gems);
    Assert.False(ActionQueue.HasPendingAction);

    Host.Execute("wait 3");
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
    Host.Execute("tap UI Root/HUD/RaidButton");
    Host.Execute("tap " + c_select + "/ChallengeButton");
    Assert.NotNull(Find(w + "CompletedTab"));
  }

  // R4: the event that is on at the clock's time, the ambient colours from Resources, and the raid icon fitted to its slot.
  [Fact]
  public void ScheduleFollowsTheClockAndTheIconIsFitted()
  {
    OpenRaidWindow("2030-01-01T00:00:00Z");
    Assert.Null(GameManager.CoreData.CurrentEvent);
    Transform fit = Find(c_select + "/Grid/PveRaidGridButton/CampaignButton/PrimaryView/IconFit").transform;
    // The fitted size is already in the scale, and no RaidSelectScale is left on the slot.
    Assert.Equal(new Vector3(0.375f, 0.375f, 0.375f), fit.localScale);
    Assert.Null(fit.GetComponent<RaidSelectScale>());

    SyncClock.SyncToRemote(Ms("2026-12-24T00:00:00Z"));
    // The event is read before any tick: syncing alone moves the clock the event follows.
    Assert.Equal("winter_festival", GameManager.CoreData.CurrentEvent.key);
    SyncClock.TickClock(0);
    // 1000L keeps the product in long. Thirty days are 2,592,000,000 ms, more than int.MaxValue
    // (2,147,483,647).
    SyncClock.TickClock(1000L * 60 * 60 * 24 * 30);
    Assert.Null(GameManager.CoreData.CurrentEvent);

    Color[] colors = PVEAmbientColorManager.GetDungeonColorSet("Goblin Camp", 0);
    Assert.Equal(2, colors.Length);
    // Components are 0..1 floats; 128/255 and 64/255 are byte values scaled down.
    Assert.Equal(new Color(1f, 128f / 255f, 64f / 255f, 1f), colors[0]);
    Assert.Single(PVEAmbientColorManager.GetDungeonColorSet("Goblin Camp", 1));
    // Past the last set, and for an unknown dungeon, the result is an empty array rather than
    // null.
    Assert.Empty(PVEAmbientColorManager.GetDungeonColorSet("Goblin Camp", 2));
    Assert.Empty(PVEAmbientColorManager.GetDungeonColorSet("Nowhere", 0));
    Assert.Equal(2.5f, PVEAmbientColorManager.GetDungeonColorDuration());
  }

  // Loot left never goes below zero; a row is open when it is the first, has been won or the one before it has been
  // won; the campaign button shows the latest open raid, and the total progress (1..100 %) once the last one is won.
  [Fact]
  public void LootLeftUnlockOrderAndProgress()
  {
    Scene.Start();
    SyncClock.SyncToRemote(Ms("2030-01-01T00:00:00Z"));
    List<PlayerData.CompletedPVERaidRecord> records = GameManager.CurrentPlayer.completed_pve_raids;
    records.Clear();
    // victory is left false, so Goblin Camp counts as lost.
    records.Add(new PlayerData.CompletedPVERaidRecord { raid_name = "raid_goblin_camp", type = RaidType.RAID_ATTACK, gold_plundered = 999, stone_plundered = 10 });
    Host.Execute("tap UI Root/HUD/RaidButton");
    string pve = c_select + "/Grid/PveRaidGridButton/CampaignButton/PrimaryView/";
    // Goblin Camp's loot left is clamped at zero. Its 800 gold less 999 plundered shows 0, and its
    // 400 stone less 10 shows 390.
    Assert.Equal("0", Scene.Label(pve + "Loot/GoldCount"));
    Assert.Equal("390", Scene.Label(pve + "Loot/StoneCount"));
    Assert.Null(Find(pve + "ImmortalIcon"));                    // Goblin Camp has no immortal

    // a raid lost keeps the next one shut; a raid won opens the next one
    Host.Execute("tap " + c_select + "/Grid/PveRaidGridButton/CampaignButton");
    Host.Execute("wait 3");
    Assert.NotNull(Find(c_rows + "raid_goblin_camp/Attack/StartRaidButton"));
    Assert.Null(Find(c_rows + "raid_first_defense/Defense/StartRaidButton"));
    Assert.Null(Find(c_rows + "raid_troll_bridge/Attack/StartRaidButton"));
    // The row writes the full number with a separator, unlike the button's short "1.5K".
    Assert.Equal("1,500", Scene.Label(c_rows + "raid_troll_bridge/Attack/Resources/AvailablePlunder/Gold/Label"));
    // The record is changed in place. The window is then closed and reopened so the button reads
    // it again.
    records[0].victory = true;
    Host.Execute("tap " + c_window + "/CloseButton");
    Host.Execute("tap UI Root/HUD/RaidButton");
    Assert.Equal("100", Scene.Label(pve + "Loot/GoldCount"));
    Assert.Equal("UI/raid/icon_raid_single_defense", Find(pve + "IconFit/RaidIcon").GetComponent<UIImage>().ImageName);

    // once the last raid is won the button shows the plundered share of all campaign loot (the immortal's price included)
    records.Add(new PlayerData.CompletedPVERaidRecord { raid_name = "raid_troll_bridge", type = RaidType.RAID_ATTACK, gold_plundered = 750, stone_plundered = 450, victory = true });
    Host.Execute("tap " + c_window + "/CloseButton");
    Host.Execute("tap UI Root/HUD/RaidButton");
    Assert.Null(Find(pve + "Loot"));
    // The campaign loot is 800+400+100+50+1500+900 = 3750, plus the immortal's gold cost, and done
    // is 2209. With a cost of 1250 the total is 5000, and 2209*100/5000 = 44.18 is floored to 44.
    uint total = 800 + 400 + 100 + 50 + 1500 + 900 + GameManager.CoreData.capture_immortal_gold_cost;
    uint done = 999 + 10 + 750 + 450;
    Assert.Equal(StringTables.Ui["RAID_PVE_TOTAL_PROGRESS", (uint)Math.Floor(done * 100.0 / total)], Scene.Label(pve + "Progress/Progress"));
  }
}
