/*
 * Drives the scoreboard that follows a raid, and the screens around it, through the running scene.
 * Each test boots the scene with Scene.Start and then works one of two ways. Some tests build the
 * window straight from a hand-made CombatSummary, planted by reflection in a CombatManager. Others
 * play a real raid, replay or challenge with Host.Execute taps and touches and then inspect the
 * window that raid opens. Time advances only through Engine.Run or the "wait" command, so each
 * assertion reads the state after a fixed span of frames. Dispose resets the statics that a raid
 * leaves set, because the next test boots a new scene in the same process.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using dkprotocol;
using UnityEngine;
using Xunit;

// V1-V4: the scoreboard after a raid, the resupply offer, the replays of the player's defences, the reward chest.
public class ScoreboardTests : System.IDisposable
{
  // what the raid's controller clears when the raid scene goes
  public void Dispose()
  {
    // xUnit calls Dispose after every test in this class; each line resets one static that
    // Scene.Boot does not reset on its own.
    GameStateMachine.GameState = null;
    GameManager.CombatManager = null;
    GameManager.PvpPlayer = null;
    GameManager.ChallengeData = null;
    GameManager.ReplaySummary = null;
    GameManager.CombatType = default(CombatType);
    // A static flag that would otherwise outlive the replay scoreboard that set it.
    ReplayScoreboardWindow.s_waitingOnReplay = false;
    // Anything queued by the raid or the login is dropped, so the next test's pop-ups start from
    // an empty queue.
    ActionQueue.Clear();
  }

  /// <summary>
  /// Reaches the private instance fields used by the tests: m_summary, m_currentState and
  /// m_creaturesDeployed.
  /// </summary>
  const BindingFlags c_private = BindingFlags.Instance | BindingFlags.NonPublic;

  /// <summary>
  /// A won PvP summary whose gold 330 and stone 165 already include a win-streak bonus of 30 gold
  /// and 15 stone. The scoreboard first shows loot without bonuses, so 300 and 150 are the expected
  /// starting values. It lists one creature kind and one spell.
  /// </summary>
  static CombatSummary Summary()
  {
    CombatSummary summary = new CombatSummary { victory = true, allow_revenge = true, gold = 330, stone = 165, damage_percent = 62, player_name = "Murkdeep", elo_delta = 12 };
    summary.resource_bonuses.Add(new CombatSummary.ResourceBonus { type = "SCOREBOARD_RESOURCE_BONUS_WIN_STREAK", gold = 30, stone = 15 });
    summary.creatures["skeleton"] = 2;
    summary.spells["fireball"] = 1;
    return summary;
  }

  // The raid's end as the raid hands it to the scoreboard: its combat manager holds the summary.
  static VictoryDefeatWindow OpenScoreboard(CombatSummary summary, CombatManager combat)
  {
    // The combat type, the summary and the manager are all in place before the window is built and
    // activated on the last two steps.
    GameManager.CombatType = CombatType.CT_PVP;
    // The summary goes into the manager's private field, because the window reads it from
    // GameManager.CombatManager and not from an argument.
    typeof(CombatManager).GetField("m_summary", c_private).SetValue(combat, summary);
    GameManager.CombatManager = combat;
    VictoryDefeatWindow window = Program.BuildVictoryDefeatWindow(GameObject.Find("UI Root"));
    window.gameObject.SetActive(true);
    return window;
  }

  /// <summary>
  /// The path is looked up below the given component's transform, not from the scene root as
  /// Scene.Label does.
  /// </summary>
  static string Text(Component root, string path)
  {
    return root.transform.Find(path).GetComponent<UILabel>().text;
  }

  static object State(VictoryDefeatWindow window)
  {
    // The private state enum is returned by its name, so tests can compare it with "Reveal",
    // "Resources" or "Static".
    return typeof(VictoryDefeatWindow).GetField("m_currentState", c_private).GetValue(window).ToString();
  }

  [Fact]
  public void V1_TheScoreboardRevealsTheRaidInTurnAndSkipJumpsToTheEnd()
  {
    // The scene must be booted first, because OpenScoreboard looks for "UI Root" by name.
    Scene.Start();
    VictoryDefeatWindow window = OpenScoreboard(Summary(), new CombatManager());
    Engine.Run(0.5f);
    // Half a second in, the window is still revealing the header.
    Assert.Equal("Reveal", State(window));
    Assert.Equal(StringTables.Ui["SCOREBOARD_HEADING_WIN_STREAK"], Text(window, "Header/Container/VictoryDefeatLabel")); // the second win in a row
    Engine.Run(1f);
    Assert.Equal("62%", Text(window, "Header/Container/DamageLabel"));
    List<TweenScale> stars = window.HeaderWidget.StarReveals;
    // At 62 percent damage only the first star has grown. That matches the thresholds tested in
    // StarsComeFromHalfDamageTheHeartAndFullDamage: 50 to 99 percent without the heart gives one
    // star.
    Assert.Equal(new[] { 1f, 0f, 0f }, stars.Select(s => s.transform.localScale.x));
    // One creature kind (skeleton) and one spell (fireball) give two active icons.
    Assert.Equal(2, window.IconWidget.Grid.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));

    // the loot shows without its bonus first, then the bonus is counted into it
    Engine.Run(1.5f);
    // Three seconds in, the reveal has moved on to the resources stage.
    Assert.Equal("Resources", State(window));
    // The meter starts at 330 minus the 30 win-streak bonus.
    Assert.Equal("300", Text(window, "Resources/TotalResources/GoldCell/GoldMeter/Value"));
    Engine.Run(3f);
    Assert.Equal(StringTables.Ui["SCOREBOARD_RESOURCE_BONUS_WIN_STREAK"], Text(window, "Resources/BonusLabel"));
    // The bonus has been counted into the total: 300 + 30 = 330.
    Assert.Equal("330", Text(window, "Resources/TotalResources/GoldCell/GoldMeter/Value"));
    // The stone meter is treated the same way: 150 + 15 = 165.
    Assert.Equal("165", Text(window, "Resources/TotalResources/StoneCell/StoneMeter/Value"));
    Assert.Equal("Static", State(window));

    // The return button is checked through the back-key stack: the callback pushed here sets the
    // flag when the tap pops it.
    bool returned = false;
    BackKeyController.PushNavigationCallback(() => returned = true);
    Host.Execute("tap UI Root/VictoryDefeatWindow/ReturnButton");
    Assert.True(returned);

    // a second scoreboard, skipped at once: the final content without the reveal
    Object.Destroy(window.gameObject);
    // A fresh summary and manager, so the second window starts from the same data as the first.
    window = OpenScoreboard(Summary(), new CombatManager());
    Engine.Run(0.5f);
    Assert.Equal("", Host.Execute("tap UI Root/VictoryDefeatWindow/Background/SkipScreen"));
    Engine.Run(0.5f);
    // Skipping jumps to Static, with the bonus already in the total and nothing left to count.
    Assert.Equal("Static", State(window));
    Assert.Equal("330", Text(window, "Resources/TotalResources/GoldCell/GoldMeter/Value"));
  }

  // V1: a defense raid lost (its heart falls) and its scoreboard skipped: no stars, as its reveal gives them (all
  // three when the waves are beaten, none when lost), not the stars of the damage and heart of an attack.
  [Fact]
  public void V1_ASkippedDefenseRaidScoreboardShowsTheStarsOfItsReveal()
  {
    Scene.Start();
    // Starts the defense raid through the build UI's own click handler instead of tapping a
    // button.
    BuildUIController.FindDefenseRaidClicked("raid_first_defense");
    Host.Execute("wait 0.5");
    // A single spell hit much larger than any heart's health destroys the heart, which ends the
    // defense as a loss.
    GameManager.Layout.GetDungeonHeart().ReceiveDamage(100000, null, DamageType.DT_SPELL, string.Empty);
    Host.Execute("wait 1");
    string board = "Dungeon/RaidUI/VictoryDefeatWindow/";
    // The summary is read from the raid's own manager, so this checks that the raid really ended
    // as lost.
    Assert.False(GameManager.CombatManager.GetCombatSummary().victory);
    Host.Execute("tap " + board + "Background/SkipScreen");
    Host.Execute("wait 2");
    // The window lives under the raid's UI, not under UI Root, so Engine.FindByPath is used here.
    VictoryDefeatWindow window = Engine.FindByPath(board).GetComponent<VictoryDefeatWindow>();
    Assert.Equal("Static", State(window));
    // A lost defense shows no stars even though the reveal was skipped.
    Assert.Equal(new[] { 0f, 0f, 0f }, window.HeaderWidget.StarReveals.Select(s => s.transform.localScale.x));
  }

  // V1: the Iron Gate challenge played and lost (one skeleton, then End): Retry starts it again with the army that is left.
  [Fact]
  public void V1_RetryAfterALostChallengeRequestsTheChallengeAgain()
  {
    Scene.Start();
    // Reaches the challenge through the HUD, the raid window and the challenge window, each
    // followed by a wait so the next window exists before it is tapped.
    Host.Execute("tap UI Root/HUD/RaidButton");
    Host.Execute("wait 1");
    Host.Execute("tap UI Root/RaidWindow/SelectView/ChallengeButton");
    Host.Execute("wait 1");
    Host.Execute("tap UI Root/ChallengeWindow/SelectButton");
    Host.Execute("wait 2");
    string raid = "Dungeon/RaidUI/", deploy = raid + "DeployWindow/Bar/Grid/DeployButton0";
    // Selecting the first deploy slot and touching tile (1, 3) places one skeleton.
    Host.Execute("tap " + deploy);
    Host.Execute("touch 1 3");
    Host.Execute("wait 1");
    // End asks for confirmation; Yes ends the challenge at once, before it can be won.
    Host.Execute("tap " + raid + "TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 1");
    VictoryDefeatWindow window = Engine.FindByPath(raid + "VictoryDefeatWindow").GetComponent<VictoryDefeatWindow>();
    Assert.False(GameManager.CombatManager.GetCombatSummary().victory);
    // The summary counts exactly the one skeleton that was deployed.
    Assert.Equal(1u, GameManager.CombatManager.GetCombatSummary().creatures["skeleton"]);
    // The retry anchor is shown only for this lost challenge; the PvP scoreboards above have none.
    Assert.True(window.RetryButtonAnchor.activeSelf);
    Assert.Equal(StringTables.Challenges["CHAL_END_SCREEN_FAILED_TITLE"], Text(window, "Header/Container/VictoryDefeatLabel"));

    Host.Execute("tap " + raid + "VictoryDefeatWindow/RetryButtonAnchor/RetryButton");
    Engine.Run(0.5f);
    // Retry goes straight back into a raid state against the same challenge dungeon; no selection
    // screen comes in between.
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    Assert.Equal("Iron Gate", GameManager.PvpPlayer.dungeon_name);
    Assert.Equal(StringTables.Ui["GENERIC_MULTIPLE_FORMAT", 5], Scene.Label(deploy + "/CountLabel"));   // the skeleton spent is gone
  }

  // V2: a PvP raid played (two skeletons, a fireball) and lost: its scoreboard shows the units' icons and the trophies
  // lost; the resupply offer shows what is missing and, short of gems, asks for gems; paid, the next raid has the whole
  // army, and home after it the server charged the same gems.
  [Fact]
  public void V2_AResupplyAfterAPlayedRaidRefillsTheArmyAndTheServerChargesTheSame()
  {
    Scene.Start();
    string raid = "Dungeon/RaidUI/", deploy = raid + "DeployWindow/Bar/Grid/DeployButton0", board = raid + "VictoryDefeatWindow/";
    // Starts a matched PvP raid directly, bypassing the raid window.
    RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID));
    Host.Execute("wait 0.5");
    Host.Execute("tap " + deploy);
    // Two skeletons at (1, 3) and (1, 4), then a fireball at (4, 4), give the scoreboard two units
    // and one spell to list.
    Host.Execute("touch 1 3");
    Host.Execute("touch 1 4");
    Host.Execute("tap " + raid + "HUD/Spellbook/Grid/fireball");
    Host.Execute("touch 4 4");
    Host.Execute("wait 2");
    Host.Execute("tap " + raid + "TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 1");
    Host.Execute("tap " + board + "Background/SkipScreen");
    Host.Execute("wait 1");
    Assert.Equal(-9, GameManager.CombatManager.GetCombatSummary().elo_delta);   // Elo 410 against 560
    Assert.Equal("-9", Scene.Label(board + "Items/Root/TrophyLabel"));
    // The first icon in the grid is the skeleton's.
    Assert.Equal("icon_skeleton", Engine.FindByPath(board + "Icons/Root/Grid/Icon0/IconView/Icon").GetComponent<UITexture>().mainTexture.name);

    PlayerData player = GameManager.CurrentPlayer;
    // The gems and the offer's cost are read before the offer opens, so later checks can compare
    // against them.
    uint gems = player.gems, cost = GameManager.CombatManager.GetResupplyData().gem_cost;
    Host.Execute("tap " + board + "SummonButtonAnchor/ResupplyButton");
    // The PvP title shows that the offer matches this raid's type.
    Assert.Equal(StringTables.Ui["RESUPPLY_PVP"], Scene.Label(board + "ResupplyWindow/Title"));
    Assert.Equal(cost.ToString(), Scene.Label(board + "ResupplyWindow/ConfirmButton/Cost/Gems/Label"));
    Assert.Equal(2, Engine.FindByPath(board + "ResupplyWindow").GetComponent<ResupplyWindow>().Grid.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf)); // mana, skeletons

    player.gems = cost - 1;                             // too few gems: the gems prompt, nothing paid
    Host.Execute("tap " + board + "ResupplyWindow/ConfirmButton");
    // With one gem too few, confirming shows a dialog instead of paying.
    Assert.True(DialogWindow.IsShowing());
    Assert.Equal(cost - 1, player.gems);
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");
    // Gems are restored, then the offer is opened again and confirmed.
    player.gems = gems;
    Host.Execute("tap " + board + "SummonButtonAnchor/ResupplyButton");
    Host.Execute("tap " + board + "ResupplyWindow/ConfirmButton");
    Host.Execute("wait 1");
    // After the resupply the next raid's deploy bar shows six skeletons: the two spent are back.
    Assert.Equal(StringTables.Ui["GENERIC_MULTIPLE_FORMAT", 6], Scene.Label(deploy + "/CountLabel"));
    Host.Execute("tap " + raid + "TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 1");
    // GameManager.CurrentPlayer is read again after returning home, so the checks see the player
    // the return left in place.
    player = GameManager.CurrentPlayer;
    Assert.True(DkUtil.IsCurrentGameState<BuildModeState>());
    // Exactly one charge of the offer's cost, gems - cost, remains after the client and server
    // have settled.
    Assert.Equal(gems - cost, player.gems);
    Assert.Equal(player.max_mana, player.mana);
    // Mana is full and all six skeletons are back in the home army, as the resupply promised.
    Assert.Equal(6u, player.army.GetCount(ArmyType.ARMY_HOME));
  }

  [Fact]
  public void V3_TheAttackedDialogLeadsToTheReplayScoreboardWhoseReplayButtonPlaysTheRecording()
  {
    // Removing the last-seen marker makes every stored defence count as unseen.
    PlayerPrefs.DeleteKey("last_seen_combat_summary_string");
    Scene.Start();
    ActionQueue.Clear();                                // the login's news aside: back home, as after a raid
    // Entering build mode again is what brings up the replay dialog; the raid-less start has no
    // other trigger.
    GameStateMachine.GameState = new BuildModeState();
    Engine.Run(0.1f);
    // The dialog lists Bogmire before Murkdeep, which is the reverse of the replay window's
    // newest-first order checked below.
    Assert.Equal(new[] { "Bogmire", "Murkdeep" }, new[] { 0, 1 }.Select(i => Scene.Label("UI Root/ReplayDialogWindow/Window/ReplaysView/Grid/ReplayDialogWindowListItem" + i + "/NameLabel")));

    // the player's spent trap puts the rearm button beside the replays button
    Assert.NotNull(GameObject.Find("UI Root/ReplayDialogWindow/Window/ReplaysView/RearmButton"));
    Host.Execute("tap UI Root/ReplayDialogWindow/Window/ReplaysView/LeftButtonPosition/ReplaysButton");
    // Opening the replays closes the dialog window.
    Assert.Null(GameObject.Find("UI Root/ReplayDialogWindow/Window"));
    Assert.Equal("Murkdeep", Scene.Label("UI Root/ReplayWindow/ScrollPanel/Grid/Scoreboard0/PlayerName"));   // the newest first
    Assert.Equal("Bogmire", Scene.Label("UI Root/ReplayWindow/ScrollPanel/Grid/Scoreboard1/PlayerName"));
    // The revenge button is on the newest defence's row.
    Assert.NotNull(GameObject.Find("UI Root/ReplayWindow/ScrollPanel/Grid/Scoreboard0/RevengeButton"));

    Host.Execute("tap UI Root/ReplayWindow/ScrollPanel/Grid/Scoreboard0/ReplayButton");
    Engine.Run(0.5f);
    Assert.IsType<PvpReplayState>(GameStateMachine.GameState);
    // The replay state is given the recording of the row that was tapped.
    Assert.Equal("replay_murkdeep_1", GameManager.ReplaySummary.replay_name);
    Assert.Null(GameObject.Find("UI Root/ReplayWindow"));
  }

  // V3: the replay builds the raid on the defender's dungeon, its turns run and play the recorded actions on their
  // turns (deploys at 1 and 5, a fireball at 10); after the last one the combat ends on the scoreboard; return goes home.
  [Fact]
  public void V3_TheReplayPlaysTheRecordingTurnByTurnThenReturnsHome()
  {
    Scene.Start();
    // Opens the replay window directly instead of going through the attacked dialog.
    MenuUIController.ShowReplayWindow();
    Host.Execute("tap UI Root/ReplayWindow/ScrollPanel/Grid/Scoreboard0/ReplayButton");
    Host.Execute("wait 0.6");
    Assert.IsType<PvpReplayState>(GameStateMachine.GameState);
    // Replay turns run on their own, with nothing paused.
    Assert.False(TurnController.Instance.Paused);
    // During a replay the end button's label reads as a replay button.
    Assert.Equal(StringTables.Ui["RAID_BUTTON_REPLAY"], Scene.Label("Dungeon/RaidUI/TimerWindow/EndButton/Label"));
    // At 0.6 s one creature is on the board; a second has arrived a second later.
    Assert.Equal(1, GameObject.Find("Dungeon/Creatures").transform.childCount);
    Host.Execute("wait 1");
    Assert.Equal(2, GameObject.Find("Dungeon/Creatures").transform.childCount);
    // The scoreboard stays closed until the recording has run out.
    Assert.Null(GameObject.Find("Dungeon/RaidUI/VictoryDefeatWindow"));
    Host.Execute("wait 1.5");
    // The whole buffer is used up, and the fireball counts in this replay's combat manager.
    Assert.True(GameManager.Replay.BufferExhausted());
    Assert.Equal(1u, GameManager.CombatManager.GetSpellsUsed()["fireball"]);
    Assert.NotNull(GameObject.Find("Dungeon/RaidUI/VictoryDefeatWindow"));

    Host.Execute("tap Dungeon/RaidUI/VictoryDefeatWindow/ReturnButton");   // skips the reveal
    Host.Execute("wait 1");
    // The second tap on return leaves the replay; GameManager.Replay is cleared on the way home.
    Host.Execute("tap Dungeon/RaidUI/VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 0.5");
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
    Assert.Null(GameManager.Replay);
  }

  [Fact]
  public void V3_RevengeAsksForTheAttackersDungeon()
  {
    // Revenge on the newest row starts a PvP raid whose opponent id is the one that defence
    // recorded.
    Scene.Start();
    MenuUIController.ShowReplayWindow();
    Host.Execute("tap UI Root/ReplayWindow/ScrollPanel/Grid/Scoreboard0/RevengeButton");
    Engine.Run(0.5f);
    Assert.IsType<PvpRaidState>(GameStateMachine.GameState);
    // 200001 is the id the revenge request returned as the opponent.
    Assert.Equal(200001ul, GameManager.PvpPlayer.id);
  }

  [Fact]
  public void V4_AFirstChallengeClearsChestOpensAfterTapsAddsItsGemsAndClaimCloses()
  {
    // Boots the scene and clears the queue before the challenge is played.
    Scene.Start();
    ActionQueue.Clear();                                // the login's pop-ups aside
    // Asks for the challenge's player data first, so the combat end below is for chal_iron_gate.
    ClientNet.SendMessageToUEP(MessageType.MsgType_ChallengePlayerDataRequest, new ChallengePlayerDataRequest { challenge_name = "chal_iron_gate" }, ClientNet.Compression.None);
    Engine.Run(0.5f);
    PlayerData player = GameManager.CurrentPlayer;
    uint gems = player.gems;
    CombatManager combat = GameManager.CombatManager = new CombatManager();
    // A won summary at 100 percent damage, planted as in OpenScoreboard.
    typeof(CombatManager).GetField("m_summary", c_private).SetValue(combat, new CombatSummary { victory = true, damage_percent = 100 });
    // Sending the combat end brings the server's reply, which opens the reward chest.
    combat.SendCombatEnd();
    Engine.Run(1f);
    RewardWindow chest = BuildUIController.Instance.RewardWindow;
    Assert.True(chest.gameObject.activeSelf);
    // The payout shows 25 gems before the chest opens.
    Assert.Equal("25", Scene.Label("UI Root/RewardWindow/Payout/Gems/Label"));
    Host.Execute("tap UI Root/RewardWindow/ChestParent");
    Host.Execute("tap UI Root/RewardWindow/ChestParent");
    Engine.Run(2f);
    Assert.Equal(gems, player.gems);                    // two taps: still shut
    // The third tap opens the chest and adds the 25 gems on the client.
    Host.Execute("tap UI Root/RewardWindow/ChestParent");
    Engine.Run(3f);
    Assert.Equal(gems + 25, player.gems);
    Assert.Equal(StringTables.Ui["TAP_TO_CONTINUE"], Scene.Label("UI Root/RewardWindow/Footer/Label"));

    // Once the chest is open, another tap closes the reward window.
    Host.Execute("tap UI Root/RewardWindow/ChestParent");
    Assert.False(chest.gameObject.activeSelf);
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);   // the server granted the same, once
    Engine.Run(0.5f);
    Assert.Equal(gems + 25, GameManager.CurrentPlayer.gems);
    // The sync brings back 25 gems more, not 50, and the challenge now listed as completed.
    Assert.Contains("chal_iron_gate", GameManager.CurrentPlayer.completed_challenges);
  }

  [Fact]
  public void StarsComeFromHalfDamageTheHeartAndFullDamage()
  {
    // 49 percent gives no star and 50 gives one; the heart adds one more. 100 percent alone gives
    // two, and 100 with the heart gives three.
    Assert.Equal(0, DkUtil.CalculateStars(49, false));
    Assert.Equal(1, DkUtil.CalculateStars(50, false));
    Assert.Equal(2, DkUtil.CalculateStars(50, true));
    Assert.Equal(2, DkUtil.CalculateStars(100, false));
    Assert.Equal(3, DkUtil.CalculateStars(100, true));
  }

  [Fact]
  public void TheLootShowsWithoutItsBonusesWhichAreCountedInOneByOneAndThePremiumPayoutApart()
  {
    Scene.Start();
    CombatSummary summary = Summary();
    // Base 300 plus the bonuses: 30 win streak and 50 revenge make 380. The premium 90 is left out
    // of the gold total.
    summary.gold = 380;
    summary.resource_bonuses.Add(new CombatSummary.ResourceBonus { type = "SCOREBOARD_RESOURCE_BONUS_REVENGE", gold = 50 });
    summary.resource_bonuses.Add(new CombatSummary.ResourceBonus { type = "SCOREBOARD_RESOURCE_BONUS_DK_PREMIUM_OPT_IN", gold = 90 });
    VictoryDefeatWindow window = OpenScoreboard(summary, new CombatManager());
    List<string> seen = new List<string>();
    // At most 80 steps of 0.1 s, sampling the label and the gold meter after each step.
    for (int i = 0; i < 80 && State(window) != "Static"; i++)
    {
      Engine.Run(0.1f);
      string step = Text(window, "Resources/BonusLabel") + " " + Text(window, "Resources/TotalResources/GoldCell/GoldMeter/Value");
      // A pair is recorded only while the meter is visible and at rest, and only once. Mid-count
      // values from the tween are skipped.
      if (window.ResourceWidget.TotalResources.GoldMeter.gameObject.activeInHierarchy && !seen.Contains(step) && !window.ResourceWidget.TotalResources.GoldMeter.Animating) seen.Add(step);
    }
    string streak = StringTables.Ui["SCOREBOARD_RESOURCE_BONUS_WIN_STREAK"], revenge = StringTables.Ui["SCOREBOARD_RESOURCE_BONUS_REVENGE"];
    // The premium label never appears, and each bonus label shows before its amount is added: 300,
    // then 330, then 380.
    Assert.Equal(new[] { " 300", streak + " 300", streak + " 330", revenge + " 330", revenge + " 380" }, seen);
  }

  [Fact]
  public void TheResupplyCostsTheLostUnitsGoldAndTheMissingManaInGems()
  {
    Scene.Start();
    CombatManager combat = new CombatManager();
    // A new manager has nothing used, so there is no resupply offer.
    Assert.Null(combat.GetResupplyData());              // nothing used: nothing to resupply
    // Combat is started before the private deploy tally is written, so the tally holds two
    // skeletons when GetResupplyData reads it.
    combat.StartCombat(CombatManager.CombatStartReason.DEPLOY);
    ((Dictionary<string, uint>)typeof(CombatManager).GetField("m_creaturesDeployed", c_private).GetValue(combat))["skeleton"] = 2;
    ResupplyData data = combat.GetResupplyData();
    PlayerData player = GameManager.CurrentPlayer;
    Assert.Equal(2u, data.army_creatures["skeleton"]);
    // The mana part is what the player lacks from full.
    Assert.Equal(player.MaxMana - player.mana, data.mana);
    // The gem cost is the CoreData gem price of the units' resources plus the gem price of
    // refilling the missing mana.
    Assert.Equal(GameManager.CoreData.GetResourceCost(2 * 100) + GameManager.CoreData.GetRefillManaGemCost(data.mana), data.gem_cost);
  }

  [Fact]
  public void UnitsAndSpellsSortImmortalsBannerThenCreaturesByShopOrderThenSpells()
  {
    Scene.Start();
    List<ScoreboardListItem.Data> items = new List<ScoreboardListItem.Data>
    {
      new ScoreboardListItem.Data(1, "fireball") { isSpell = true },
      new ScoreboardListItem.Data(1, "skeleton_banner", MinionType.MT_GUILD_BANNER_HOLDER, 3),
      new ScoreboardListItem.Data(1, "dark_knight", MinionType.MT_CAPTURED_IMMORTAL),
      new ScoreboardListItem.Data(1, "dark_knight", MinionType.MT_ACTIVE_IMMORTAL),
      new ScoreboardListItem.Data(4, "skeleton", MinionType.MT_MINION),   // no shop order: before the immortals
    };
    // List.Sort with no comparer uses the Data type's own comparison.
    items.Sort();
    Assert.Equal(new[] { "skeleton", "dark_knight", "dark_knight", "skeleton_banner", "fireball" }, items.Select(d => d.itemName));
    // The active immortal sorts ahead of the captured one with the same name, although it was
    // added after it.
    Assert.Equal(MinionType.MT_ACTIVE_IMMORTAL, items[1].type);
  }

  [Fact]
  public void OnlyTheDefencesSinceTheLastLookAreShownAndALookMarksThemSeen()
  {
    Scene.Start();
    // Clears the queued pop-ups once before waiting for the spender offer.
    ActionQueue.Clear();
    // the player's spender offer surfaces once the login's news are aside: seen off (and the gem shop it opens closed)
    for (int i = 0; i < 20 && GameObject.Find("UI Root/SpenderConversionOfferWindow") == null; ++i) Engine.Run(0.25f);
    Assert.NotNull(GameObject.Find("UI Root/SpenderConversionOfferWindow"));
    Host.Execute("tap UI Root/SpenderConversionOfferWindow/ContinueButton");
    // The back key closes the gem shop that the offer's continue button opened.
    BackKeyController.GoBack();
    ActionQueue.Clear();                                // the login's other pop-ups aside too: back home, as after a raid
    PlayerPrefs.SetString("last_seen_combat_summary_string", "1796200000000");   // between the two attacks
    GameStateMachine.GameState = new BuildModeState();
    Engine.Run(0.1f);
    // Only the defence after the marker is listed; the second row does not exist.
    Assert.Equal("Murkdeep", Scene.Label("UI Root/ReplayDialogWindow/Window/ReplaysView/Grid/ReplayDialogWindowListItem0/NameLabel"));
    Assert.Null(GameObject.Find("UI Root/ReplayDialogWindow/Window/ReplaysView/Grid/ReplayDialogWindowListItem1"));

    Host.Execute("tap UI Root/ReplayDialogWindow/Window/CloseButton");
    // Closing the dialog stores the current SyncClock value as the new marker.
    Assert.Equal(SyncClock.Current.ToString(), PlayerPrefs.GetString("last_seen_combat_summary_string"));
    // Entering build mode again with the new marker shows no dialog.
    GameStateMachine.GameState = new BuildModeState();
    Engine.Run(0.1f);
    Assert.Null(GameObject.Find("UI Root/ReplayDialogWindow/Window"));
  }
}
