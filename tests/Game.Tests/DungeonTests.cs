using System;
using System.Collections.Generic;
using Dungeons;
using UnityEngine;
using Xunit;

// D1–D5: the dungeon of the home scene driven by the host's typed commands (`touch x z` is tile x, z), then the
// rules they rest on. The stand-in's dungeon: floor x/z 2..5 ringed by soft rock (150 gold buried at 1,4; rock
// at 6,3; hard rock at 6,4) inside bedrock; heart at 3,3 (2x2), gold mine 2,2, library 5,2, training room 2,5,
// spike trap 5,5, a spent boulder trap 5,3 and one under construction at 5,4 (20 min left); three imps, one building it.
public class DungeonTests
{
  static DungeonCube Cube(int x, int z) { return GameManager.Layout[new IntVector2(x, z)]; }
  static bool Active(string path) { return Engine.FindByPath(path) != null; }
  static string Text(string path) { return Engine.FindByPath(path).GetComponent<UILabel>().text; }
  static bool Tagged(int x, int z) { return GameManager.DigController.IsCubeTagged(Cube(x, z)); }

  // The sync after a raid: the player as the server keeps it.
  static PlayerData Resync()
  {
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    Host.Execute("wait 0.2");
    return GameManager.CurrentPlayer;
  }

  /// <summary>
  /// The kept building's y is the tile's z. Returns null when no building is kept at that tile.
  /// </summary>
  static DungeonData.Building Kept(PlayerData player, int x, int z) { return player.Dungeon.buildings.Find(b => b.x == x && b.y == z); }

  [Fact]
  public void D1_TouchTagsRockImpsDigItOutAndTheBuriedGoldIsAdded()
  {
    Scene.Start();
    PlayerData player = GameManager.CurrentPlayer;
    uint gold = player.gold;

    Host.Execute("touch 0 0");                     // bedrock: nothing changes
    Assert.False(Tagged(0, 0));
    Host.Execute("touch 1 4");
    Assert.True(Tagged(1, 4));
    Assert.Single(player.Dungeon.dig_tags);
    Host.Execute("wait 2");                        // soft rock: CoreData's 1 s
    Assert.True(Cube(1, 4).IsFlat);
    Assert.False(Tagged(1, 4));
    Assert.Empty(player.Dungeon.dig_tags);
    Assert.Equal(gold + 150, player.gold);
    // The rock table is indexed [x, z].
    Assert.Equal(DungeonTileType.DTT_FLOOR, player.Dungeon.rocks[1, 4]);
  }

  [Fact]
  public void D1_DigInfoRushesForGemsAsksForGemsWhenShortAndCancels()
  {
    Scene.Start();
    PlayerData player = GameManager.CurrentPlayer;
    Host.Execute("touch 6 3");
    Host.Execute("wait 0.5");                      // the imp starts: the popup shows
    Assert.Equal("Rock", Text("UI Root/DigInfo/Label"));
    // The cost is read from the job, because it follows the time left.
    uint cost = GameManager.JobManager.GetJobAt(new IntVector2(6, 3)).RushGems();
    Assert.Equal(cost.ToString(), Text("UI Root/DigInfo/ButtonGrid/RushButton/CostLabel"));
    uint gems = player.gems;
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/RushButton");
    // 6,3 takes 60 s; about 59.5 s left is 0.0165 h × 20 gems + 1 = 1.33, so 1 gem. That is under
    // rush_timer_min_gems, so it is dug out at once.
    Assert.True(Cube(6, 3).IsFlat);
    Assert.Equal(gems - cost, player.gems);

    Host.Execute("touch 6 4");
    Host.Execute("wait 0.5");
    // With no gems the rush shows the gems prompt and digs nothing.
    player.gems = 0;
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/RushButton");
    Assert.True(DialogWindow.IsShowing());
    Assert.False(Cube(6, 4).IsFlat);
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/CancelButton");
    Assert.False(Tagged(6, 4));
    Assert.Empty(player.Dungeon.dig_tags);
    Assert.Null(GameManager.JobManager.GetJobAt(new IntVector2(6, 4)));
  }

  // A rush of at least rush_timer_min_gems (2: the hard rock's) waits rush_timer_s, when it can still be called off;
  // the server charges the rush too.
  [Fact]
  public void D1_ACostlyRushCountsDownFirstAndCanBeCalledOff()
  {
    Scene.Start();
    uint gems = GameManager.CurrentPlayer.gems;
    Host.Execute("touch 6 4");
    Host.Execute("wait 0.5");
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/RushButton");
    Assert.True(Active("UI Root/DigInfo/RushTimer"));
    Assert.False(Active("UI Root/DigInfo/ButtonGrid/RushButton"));
    // A rush called off in its countdown charges nothing; the 3 s wait outlasts the 2 s countdown.
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/CancelRushButton");
    Host.Execute("wait 3");
    Assert.False(Cube(6, 4).IsFlat);
    Assert.Equal(gems, GameManager.CurrentPlayer.gems);

    Host.Execute("tap UI Root/DigInfo/ButtonGrid/RushButton");
    Host.Execute("wait 1");
    Assert.False(Cube(6, 4).IsFlat);
    Host.Execute("wait 1.1");                    // rush_timer_s: 2 s
    Assert.True(Cube(6, 4).IsFlat);
    // 6,4 takes 300 s; about 299.5 s left is 0.083 h × 20 + 1 = 2.66, so 2 gems.
    Assert.Equal(gems - 2, GameManager.CurrentPlayer.gems);
    Assert.Equal(gems - 2, Resync().gems);
    Assert.True(Cube(6, 4).IsFlat);
  }

  [Fact]
  public void D1_HoldOnFloorFillsTheCube()
  {
    Scene.Start();
    // The third argument makes the touch a hold: on bare floor it fills the cube back to soft
    // rock.
    Host.Execute("touch 2 3 1");
    Assert.False(Cube(2, 3).IsFlat);
    Assert.Equal(DungeonTileType.DTT_SOFT_ROCK, GameManager.CurrentPlayer.Dungeon.rocks[2, 3]);
  }

  [Fact]
  public void D1_DragTagsEachRockOnTheWay()
  {
    Scene.Start();
    Host.Execute("drag 1 4 1 3");
    Assert.True(Tagged(1, 4));
    Assert.True(Tagged(1, 3));
  }

  // The tag, cancel and fill messages reach the game-server stand-in: the player it sends back after a sync has them.
  [Fact]
  public void D1_TheServerKeepsTheTagsCancelsAndFillsItWasSent()
  {
    Scene.Start();
    Host.Execute("touch 6 3");
    Host.Execute("touch 1 2");
    // Waits for an imp to start on 1,2, so the popup that shows is the one for 1,2.
    Host.Execute("wait 0.5");
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/CancelButton");
    Host.Execute("touch 2 3 1");
    GameStateMachine.GameState = new SyncState(SyncState.SyncType.Build_Mode, false, false);
    Host.Execute("wait 1");
    Assert.True(Tagged(6, 3));
    Assert.False(Tagged(1, 2));
    Assert.False(Cube(2, 3).IsFlat);
  }

  [Fact]
  public void D2_DiggingRebuildsTheMeshAroundTheCube()
  {
    Scene.Start();
    Mesh patch = Engine.FindByPath("Dungeon/Patches/Patch 0 1").GetComponent<DungeonPatchController>().Mesh;
    Mesh shadow = Engine.FindByPath("Dungeon/Patches/Shadow Mesh").GetComponent<DungeonShadowMeshController>().Mesh;
    int vertices = patch.vertices.Length, shadows = shadow.vertices.Length;
    // The rock at 1,4 hides this face; digging it out must show it.
    Assert.False(Cube(0, 4).IsFaceVisible(CubeFace.East));

    Host.Execute("touch 1 4");
    Host.Execute("wait 2");
    Assert.NotEqual(vertices, patch.vertices.Length);
    Assert.NotEqual(shadows, shadow.vertices.Length);
    Assert.True(Cube(0, 4).IsFaceVisible(CubeFace.East));
    // 1,3 lies in another patch, so a rebuild limited to the dug cube's patch would leave this
    // face hidden.
    Assert.True(Cube(1, 3).IsFaceVisible(CubeFace.North));   // the neighbour in the patch below is rebuilt too
  }

  [Fact]
  public void D3_TouchOnABuildingShowsItsButtonsAndTheDetailWindowOpensAndCloses()
  {
    Scene.Start();
    Host.Execute("touch 2 2");
    Assert.Equal("Gold Mine", Text("UI Root/UnitInfo/UnitName/NameGroup/Name"));
    Assert.Equal("600", Text("UI Root/UnitInfo/ButtonGrid/Upgrade/UpgradeButton/Cost/Gold/Label"));
    Assert.True(Active("UI Root/UnitInfo/ButtonGrid/Info"));
    Assert.False(Active("UI Root/UnitInfo/ButtonGrid/Summon"));

    Host.Execute("touch 3 3");
    Assert.Equal("Dungeon Heart", Text("UI Root/UnitInfo/UnitName/NameGroup/Name"));
    Assert.True(Active("UI Root/UnitInfo/ButtonGrid/Summon"));
    Assert.False(Active("UI Root/UnitInfo/ButtonGrid/Upgrade"));     // no tier after the heart's

    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/Info/InfoButton");
    Host.Execute("wait 0.5");
    Assert.Equal("Dungeon Heart", Text("UI Root/UnitInfoWindow/BuildingInfo/NameLabel"));
    Assert.False(Active("UI Root/UnitInfo"));
    Host.Execute("tap UI Root/UnitInfoWindow/BuildingInfo/CloseButton");
    Assert.False(Active("UI Root/UnitInfoWindow"));
  }

  // The stand-in's spent boulder trap: rearm pays its 100 gold, and the server keeps it armed.
  [Fact]
  public void D3_ASpentTrapIsRearmedForGoldAndTheServerKeepsIt()
  {
    Scene.Start();
    Building trap = GameManager.Layout.GetBuildingAt(new IntVector2(5, 3));
    Assert.True(trap.IsConsumedTrap);
    uint gold = GameManager.CurrentPlayer.gold;
    Host.Execute("touch 5 3");
    Assert.Equal("100", Text("UI Root/UnitInfo/ButtonGrid/Rearm/RearmButton/Cost/Gold/Label"));
    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/Rearm/RearmButton");
    Assert.False(trap.Consumed);
    Assert.Equal(gold - 100, GameManager.CurrentPlayer.gold);
    Assert.False(Active("UI Root/UnitInfo/ButtonGrid/Rearm"));
    PlayerData synced = Resync();
    // Kept looks the trap up by its tile: x 5, z 3.
    Assert.False(Kept(synced, 5, 3).consumed);
    Assert.Equal(gold - 100, synced.gold);
  }

  // Rearm all: the window shows what every spent trap takes, and rearm pays it and closes.
  [Fact]
  public void D3_RearmAllArmsEverySpentTrap()
  {
    Scene.Start();
    uint gold = GameManager.CurrentPlayer.gold;
    Host.Execute("touch 5 4");                     // a consumable trap offers rearm all while any trap is spent
    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/RearmAll/RearmAllButton");
    Assert.Equal("100", Text("UI Root/RearmAllWindow/Cost/Gold/Label"));
    Host.Execute("tap UI Root/RearmAllWindow/RearmButton");
    Assert.False(Active("UI Root/RearmAllWindow"));
    // No spent trap is left, so a second rearm-all would cost nothing.
    Assert.Equal(0, GameManager.Layout.RearmAllTrapsCost());
    Assert.Equal(gold - 100, GameManager.CurrentPlayer.gold);
  }

  // The stand-in's boulder trap under construction offers rush, cancel and the speed-up, and its job timer counts; a
  // rush (2 gems or more: after the countdown) ends it for its gems, and the server keeps the rush.
  [Fact]
  public void D3_D4_ABuildingUnderConstructionIsRushedAndTheServerKeepsIt()
  {
    Scene.Start();
    Host.Execute("touch 5 4");
    Assert.True(Active("UI Root/UnitInfo/ButtonGrid/Rush"));
    Assert.True(Active("UI Root/UnitInfo/ButtonGrid/Cancel"));
    Assert.False(Active("UI Root/UnitInfo/ButtonGrid/Info"));
    Assert.True(Active("UI Root/SpeedUpButton"));
    Assert.Equal("19m 59s", Text("Dungeon/Buildings/boulder_trap 5 4/JobTimer/Label"));   // the start ran 1 s

    PlayerData player = GameManager.CurrentPlayer;
    uint gems = player.gems;
    // The cost is read before the rush, while about 20 minutes are left.
    uint cost = GameManager.JobManager.GetJobAt(new IntVector2(5, 4)).RushGems();
    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/Rush/RushButton");
    Assert.True(Active("UI Root/UnitInfo/RushTimer"));
    Host.Execute("wait 2.2");
    // Tier 0 is the first built tier: the construction is finished.
    Assert.Equal(0, GameManager.Layout.GetBuildingAt(new IntVector2(5, 4)).Tier);
    Assert.Equal(gems - cost, player.gems);
    Assert.False(Active("Dungeon/Buildings/boulder_trap 5 4/JobTimer"));
    Assert.True(Active("UI Root/UnitInfo/ButtonGrid/Info"));
    PlayerData synced = Resync();
    Assert.Equal(gems - cost, synced.gems);
    Assert.Equal(0, Kept(synced, 5, 4).tier);
  }

  // Cancel gives back CoreData's 50 % of the 60 combat points and takes the unbuilt trap away, on the server too.
  [Fact]
  public void D3_CancellingABuildingUnderConstructionRefundsHalfItsCostAndTakesItAway()
  {
    Scene.Start();
    uint points = GameManager.CurrentPlayer.combat_points_deductable;
    Host.Execute("touch 5 4");
    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/Cancel/CancelButton");
    Assert.True(DialogWindow.IsShowing());
    Assert.NotNull(GameManager.Layout.GetBuildingAt(new IntVector2(5, 4)));
    // The Yes button is clicked through the dialog instance rather than by path.
    UICamera.Click(DialogWindow.Instance.YesButton.gameObject);
    Assert.Null(GameManager.Layout.GetBuildingAt(new IntVector2(5, 4)));
    // 60 × 50% = 30 points back.
    Assert.Equal(points + 30, GameManager.CurrentPlayer.combat_points_deductable);
    Assert.False(Active("UI Root/UnitInfo"));
    PlayerData synced = Resync();
    Assert.Null(Kept(synced, 5, 4));
    Assert.Equal(points + 30, synced.combat_points_deductable);
  }

  // Upgrade: the window shows the gold mine's next tier and its 600 gold; confirm pays, the upgrade runs as a build job
  // (Rush and Cancel instead of Upgrade), and the server keeps it.
  [Fact]
  public void D3_TheUpgradeWindowPaysAndStartsTheUpgrade()
  {
    Scene.Start();
    uint gold = GameManager.CurrentPlayer.gold;
    Host.Execute("touch 2 2");
    Host.Execute("tap UI Root/UnitInfo/ButtonGrid/Upgrade/UpgradeButton");
    Assert.Equal("Level 2", Text("UI Root/UpgradeBuildingWindow/NextTier/LevelLabel"));
    Assert.Equal("600", Text("UI Root/UpgradeBuildingWindow/NextTier/HitPointsLabel"));
    Assert.Equal("600", Text("UI Root/UpgradeBuildingWindow/Cost/Gold/Label"));
    Host.Execute("tap UI Root/UpgradeBuildingWindow/ConfirmButton");
    Assert.False(Active("UI Root/UpgradeBuildingWindow"));
    Assert.Equal(gold - 600, GameManager.CurrentPlayer.gold);
    Assert.True(Active("UI Root/UnitInfo/ButtonGrid/Rush"));
    Assert.False(Active("UI Root/UnitInfo/ButtonGrid/Upgrade"));
    Host.Execute("wait 0.1");
    // The gold mine's upgrade takes an hour.
    Assert.Equal("1h 0m", Text("Dungeon/Buildings/gold_mine 2 2/JobTimer/Label"));
    PlayerData synced = Resync();
    // A kept build start time means the server runs the upgrade.
    Assert.True(Kept(synced, 2, 2).build_start_time > 0);
    Assert.Equal(gold - 600, synced.gold);
  }

  [Fact]
  public void D4_ResearchSummonAndTrainingTimersCountDownAndFinish()
  {
    Scene.Start();                                 // the stand-in's player comes with the three jobs running since the login
    Assert.Contains(Text("TimerPanel/ResearchTimer(Clone)/Text"), new[] { "1m", "59s" });   // the clock's first tick after the login
    Assert.True(Engine.FindByPath("TimerPanel/ResearchTimer(Clone)").GetComponent<UIPanel>().enabled);
    Assert.Contains(Text("TimerPanel/SummonTimer(Clone)/Text"), new[] { "30s", "29s" });
    Assert.Contains(Text("TimerPanel/TrainTimer(Clone)/Text"), new[] { "15s", "14s" });

    Host.Execute("wait 10");
    Assert.Contains(Text("TimerPanel/ResearchTimer(Clone)/Text"), new[] { "50s", "49s" });
    Host.Execute("wait 6");
    // Training took 15 s; 16 s have passed.
    Assert.Equal(2u, GameManager.CurrentPlayer.GetCreatureTier("skeleton"));
    // The timer is gone or its panel disabled: either way nothing shows.
    Assert.False(Active("TimerPanel/TrainTimer(Clone)") && Engine.FindByPath("TimerPanel/TrainTimer(Clone)").GetComponent<UIPanel>().enabled);
    Host.Execute("wait 15");
    // The summon's 30 s are over (31 s passed): the portal is empty.
    Assert.Null(GameManager.CurrentPlayer.portals[0].creature_type);
    Assert.Equal(7, GameManager.CreatureManager.Creatures.FindAll(c => c.Type == "skeleton").Count);   // the army's 6 and the summoned one
    Assert.False(Active("TimerPanel/SummonTimer(Clone)"));
    Host.Execute("wait 30");
    // The research's minute is over (61 s passed).
    Assert.Equal(1, GameManager.CurrentPlayer.GetSpellTier("fireball"));
    Assert.Equal(string.Empty, GameManager.CurrentPlayer.research_spell);
  }

  [Fact]
  public void D4_TheDigTimerCountsDownAndShowsTheAccelerateIconAfterARush()
  {
    Scene.Start();
    Host.Execute("touch 6 3");
    Host.Execute("wait 0.1");
    Assert.Equal("1m 0s", Text("Dungeon/DigTags/DigTag(Clone)/JobTimer/Label"));
    Host.Execute("wait 20");
    Assert.Contains(Text("Dungeon/DigTags/DigTag(Clone)/JobTimer/Label"), new[] { "40s", "41s" });   // turns of 250 ms
    Host.Execute("touch 6 4");
    Host.Execute("wait 0.5");
    Host.Execute("tap UI Root/DigInfo/ButtonGrid/RushButton");
    Host.Execute("wait 2.2");                      // the rush countdown first
    Assert.True(Active("Dungeon/DigTags/DigTag(Clone)/JobTimer/AccelerateIcon"));
    // 6,3 had 40 s left at the 20 s mark; 0.5 + 2.2 + 41 s more is past it.
    Host.Execute("wait 41");
    Assert.True(Cube(6, 3).IsFlat);
    Assert.Empty(GameManager.CurrentPlayer.Dungeon.dig_tags);
  }

  [Fact]
  public void D5_TiersCapacitiesAndSelectionArrowsAtTheFootprint()
  {
    Scene.Start();
    TieredBuildingData mine = GameManager.CoreData.GetTieredBuildingData("gold_mine");
    // A tier below zero falls back to the first tier.
    Assert.Same(mine.tiers[0], mine.GetTier(-1));
    Assert.Equal(1, mine.MaxTier);
    Assert.True(GameManager.CoreData.GetTieredBuildingData("trap_fill").UnlimitedCapacity);
    TieredBuildingData heart = new TieredBuildingData { building_name = "dungeon_heart" };
    foreach (uint traps in new uint[] { 2, 2, 4 }) heart.tiers.Add(new BuildingData { capacity = new Dictionary<string, uint> { { "spike_trap", traps } } });
    // Capacities 2, 2, 4 by tier: from tier 0 the spike traps first rise at tier 2, since tier 1
    // keeps 2.
    Assert.Equal(2, heart.NextTierToIncreaseCapacityOf("spike_trap", 0));

    Host.Execute("touch 3 3");
    SelectionArrows arrows = Engine.FindByPath("Dungeon/SelectionArrows").GetComponent<SelectionArrows>();
    // The heart covers 3..4 on both axes, so the arrows sit at 4, 4 and the right arrow one tile
    // out.
    Assert.Equal(new Vector3(4f, 0f, 4f), arrows.transform.position);
    Assert.Equal(new Vector3(1f, 0f, -arrows.Height), arrows.RightArrow.transform.localPosition);
    Assert.Equal(arrows.BuildingScale, arrows.UpArrow.transform.localScale.x);
    Host.Execute("touch 5 5");
    // A 1x1 trap gets its arrows nearer and at the trap scale.
    Assert.Equal(new Vector3(0f, 0.5f, -arrows.Height), arrows.UpArrow.transform.localPosition);
    Assert.Equal(arrows.TrapScale, arrows.UpArrow.transform.localScale.x);
    Host.Execute("touch 4 2");                     // bare floor: the selection clears
    Assert.False(Active("Dungeon/SelectionArrows"));
  }

  // A raid's creatures belong to the raid: home stands its own army (what is left of it) and counts it against the cap.
  [Fact]
  public void HomeListsNoneOfTheRaidsCreatures()
  {
    Scene.Start();
    RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID));
    Host.Execute("wait 0.5");
    Host.Execute("tap Dungeon/RaidUI/DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 3");
    Host.Execute("wait 1");
    Assert.NotEmpty(GameManager.CreatureManager.Creatures);
    Host.Execute("tap Dungeon/RaidUI/TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 1");
    Host.Execute("tap Dungeon/RaidUI/VictoryDefeatWindow/ReturnButton");   // skips the reveal
    Host.Execute("wait 1");
    Host.Execute("tap Dungeon/RaidUI/VictoryDefeatWindow/ReturnButton");   // home after the sync
    Host.Execute("wait 1");
    Assert.True(DkUtil.IsCurrentGameState<BuildModeState>());
    Assert.DoesNotContain(GameManager.CreatureManager.Creatures, c => c.Team == Creature.TeamType.Offensive);
    // The army's six less the one deployed in the raid.
    Assert.Equal(5, GameManager.CreatureManager.Creatures.FindAll(c => c.Type == "skeleton").Count);
    Host.Execute("tap UI Root/HUD/RaidButton");
    // Those 5 count against a cap of 20.
    Assert.Equal("5/20", Text("UI Root/RaidWindow/SelectView/Army/ArmyValues"));
  }

  // The home's portal hands its summon over at home only: a raid running past the summon's time leaves it waiting, and
  // the home's floating timers are not over the raid.
  [Fact]
  public void TheHomesSummonWaitsForHome()
  {
    Scene.Start();
    RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID));
    Host.Execute("wait 0.5");
    Host.Execute("tap Dungeon/RaidUI/DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 3");                     // the combat (and its turns) runs
    // 31 s is past the summon's 30 s, and the raid is still running.
    Host.Execute("wait 31");
    Assert.True(DkUtil.IsCurrentGameState<PvpRaidState>());
    Assert.Equal("skeleton", GameManager.CurrentPlayer.portals[0].creature_type);
    Assert.Equal(0, Engine.FindByPath("UI Root/TimerPanel").transform.childCount);   // nor does its timer show there
  }

  [Fact]
  public void DiggingNeedsAMutableRockAndAFreeImp()
  {
    Scene.Start();
    Assert.False(Cube(0, 3).IsMutable);
    Host.Execute("touch 1 2");
    Host.Execute("touch 1 3");
    Host.Execute("touch 1 5");                     // the two imps not building are busy
    Assert.True(Tagged(1, 2));
    Assert.True(Tagged(1, 3));
    Assert.False(Tagged(1, 5));
    // Two digs and the construction job.
    Assert.Equal(3, GameManager.JobManager.Count);
  }

  [Fact]
  public void FillingNeedsABareFloorCubeThatBlocksNoPath()
  {
    Scene.Start();
    DigController dig = GameManager.DigController;
    Assert.False(dig.CanFill(Cube(1, 3)));         // rock
    Assert.False(dig.CanFill(Cube(2, 2)));         // the gold mine stands there
    Assert.True(dig.CanFill(Cube(2, 3)));
    GameManager.Layout.SetTileType(new IntVector2(1, 2), DungeonTileType.DTT_FLOOR);
    GameManager.Layout.SetTileType(new IntVector2(1, 1), DungeonTileType.DTT_FLOOR);
    string error;
    Assert.False(dig.CanFill(Cube(1, 2), out error)); // (1,1) reaches the dungeon only through it
    Assert.Equal("Filling this would block a path.", error);
  }

  [Fact]
  public void RushGemsFollowTheTimeLeftAndMineTimesComeFromCoreData()
  {
    Scene.Start();
    CoreData core = GameManager.CoreData;
    Assert.Equal(60000u, core.GetRockMineTimeMS(DungeonTileType.DTT_ALT_ROCK));
    Assert.Equal(300000u, core.GetRockMineTimeMS(DungeonTileType.DTT_HARD_ROCK));
    Host.Execute("touch 6 4");
    Job job = GameManager.JobManager.GetJobAt(new IntVector2(6, 4));
    // Hard rock takes 300 s, as in CoreData.
    Assert.Equal(300000L, job.JobLengthMS);
    Assert.Equal(core.GetRushGems(job.TimeLeftMS), job.RushGems());
    uint before = job.RushGems();
    Host.Execute("wait 200");
    // 200 s on, about 100 s are left: 0.028 h × 20 + 1 = 1.56, so 1 gem, down from 2.
    Assert.True(job.RushGems() < before);
  }

  [Fact]
  public void AFasterTimerRunsDownInLessRealTime()
  {
    Scene.Start();
    AdjustableTimer timer = new AdjustableTimer();
    // A speed of 200 runs twice as fast: 60 s take 30 s in real time.
    timer.Start(60000, 200);
    Assert.Equal(30000L, timer.TimeRemainingMS);
    Assert.Equal(30000L, timer.DurationMS);
    SyncClock.TickClock(10000);
    Assert.Equal(20000L, timer.TimeRemainingMS);
    // 10 of the 30 s have passed.
    Assert.Equal(1f / 3f, timer.PercentComplete, 3);
    GameManager.CurrentPlayer.timer_speed_bonus_percent[AdjustableTimer.TimerType.Train] = 50;
    // A 50% train bonus on the base of 100 gives 150.
    Assert.Equal(150, GameManager.CurrentPlayer.CalcTimerSpeed(AdjustableTimer.TimerType.Train));
  }
}
