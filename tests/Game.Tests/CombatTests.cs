using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// C1–C6: the raid scene entered from a match reply (the server stand-in's opponent "Murkdeep": heart 2,2 (2x2), gold
// mine 1,1 on a 4x4 floor), driven by the host's typed commands, then the rules they rest on.
public class CombatTests
{
  readonly ITestOutputHelper m_out;
  public CombatTests(ITestOutputHelper output) { m_out = output; }

  const string c_ui = "Dungeon/RaidUI/";
  static bool Active(string path) { return Engine.FindByPath(path) != null; }
  static string Text(string path) { return Engine.FindByPath(c_ui + path).GetComponent<UILabel>().text; }

  /// <summary>
  /// The hook is subscribed only around Scene.Start, so a change edits just the player received at
  /// the login. The finally removes it even if the start throws, so no later login in the same run
  /// is changed.
  /// </summary>
  static void EnterPvpRaid(Action<PlayerData> change = null)
  {
    // A single delegate instance, so the -= below removes exactly what was added; with no change
    // given it does nothing.
    Action<PlayerData> hook = p => { if (change != null) change(p); };
    ClientNet.OnPlayerReceived += hook;
    try { Scene.Start(); }
    finally { ClientNet.OnPlayerReceived -= hook; }
    // An empty raid id with a null second argument in PVP mode asks for a match; the 0.5 s wait
    // lets the match reply open the raid scene.
    RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID));
    Host.Execute("wait 0.5");
  }

  // C1: the clock starts with the first deploy and counts down; "end" asks first, then the combat ends and the
  // scoreboard shows the result the server sent; back home after it.
  [Fact]
  public void C1_TimerCountsDownQuitPromptEndsTheRaidAndTheScoreboardShows()
  {
    EnterPvpRaid();
    Assert.True(DkUtil.IsCurrentGameState<PvpRaidState>());
    Assert.Equal(StringTables.Ui["RAID_BEGINS_HEADER"], Text("TimerWindow/TimerObject/TimerHeaderLabel"));
    Assert.Equal(string.Empty, Text("TimerWindow/TimerObject/TimeLabel"));   // the clock has not run yet
    Assert.True(Active(c_ui + "StartTimerWindow"));
    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 3");
    Host.Execute("wait 5");
    Assert.False(Active(c_ui + "StartTimerWindow"));
    Assert.Equal(StringTables.Ui["RAID_ENDS_HEADER"], Text("TimerWindow/TimerObject/TimerHeaderLabel"));
    // The first deploy started the clock at 1:00, so 5 s later it reads 60 − 5 = 55 s.
    Assert.Equal("0:55", Text("TimerWindow/TimerObject/TimeLabel"));

    Host.Execute("tap " + c_ui + "TimerWindow/EndButton");
    Assert.True(DialogWindow.IsShowing());
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");      // not yet: the raid goes on
    Assert.False(GameManager.CombatManager.GetCombatSummary() == null);
    Host.Execute("wait 1");
    // Answering No leaves the clock running: one more second, 0:54.
    Assert.Equal("0:54", Text("TimerWindow/TimerObject/TimeLabel"));
    Host.Execute("tap " + c_ui + "TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 0.5");
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
    Assert.False(Active(c_ui + "HUD"));
    // A raid ended by the player's own quit counts as lost.
    Assert.False(GameManager.CombatManager.GetCombatSummary().victory);

    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");   // skips the reveal
    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");   // closes: home after the sync
    Host.Execute("wait 0.5");
    Assert.True(DkUtil.IsCurrentGameState<BuildModeState>());
    Assert.True(Active("UI Root/HUD"));
    // At home the combat is torn down, so there is no combat manager.
    Assert.Null(GameManager.CombatManager);
  }

  // C1: "next" before any action pays the matchmaking gold of the player's own heart (tier 1: 100) and brings a new
  // opponent.
  [Fact]
  public void C1_NextRaidAsksForANewMatch()
  {
    EnterPvpRaid();
    // The gold is read before "next", so the difference below is exactly the matchmaking charge.
    uint gold = GameManager.CurrentPlayer.gold;
    CombatManager first = GameManager.CombatManager;
    Host.Execute("tap " + c_ui + "TimerWindow/NextButton");
    Host.Execute("wait 0.5");
    Assert.True(DkUtil.IsCurrentGameState<PvpRaidState>());
    Assert.NotSame(first, GameManager.CombatManager);
    // The new opponent's combat waits for its own first deploy.
    Assert.False(GameManager.CombatManager.Started);
    Assert.Equal(gold - 100, GameManager.CurrentPlayer.gold);
    // Nothing was deployed before "next", so the army count is whole again.
    Assert.Equal("x6", Text("DeployWindow/Bar/Grid/DeployButton0/CountLabel"));
  }

  /// <summary>
  /// Gives the player a dark_knight as the active immortal before the scene starts; it is deployed
  /// from DeployButton1.
  /// </summary>
  static void WithImmortal(PlayerData player)
  {
    player.army.owned_immortals.Add(new ArmyData.OwnedImmortal { immortal_type = "dark_knight" });
    player.army.active_immortal = "dark_knight";
  }

  /// <summary>
  /// Dead creatures are skipped, so a fallen one left on a tile does not hide a live one. Returns
  /// null when no live creature stands there.
  /// </summary>
  static Creature At(int x, int z)
  {
    return GameManager.CreatureManager.Creatures.Find(c => !c.Dead && c.Tile == new IntVector2(x, z));
  }

  // C2: a deploy button puts its creature on the tapped tile and counts down; the immortal's button controls it,
  // and once it falls revives it for gems, or shows the gems error when they are short.
  [Fact]
  public void C2_DeployButtonsSpawnAndCountDownAndTheImmortalRevivesForGems()
  {
    EnterPvpRaid(WithImmortal);
    PlayerData player = GameManager.CurrentPlayer;
    string skeleton = c_ui + "DeployWindow/Bar/Grid/DeployButton0", knight = c_ui + "DeployWindow/Bar/Grid/DeployButton1";
    Assert.Equal("x6", Text("DeployWindow/Bar/Grid/DeployButton0/CountLabel"));
    Host.Execute("touch 1 3");                                        // nothing selected: nothing deployed
    Assert.Empty(GameManager.CreatureManager.Creatures);
    Host.Execute("tap " + skeleton);
    Host.Execute("touch 2 2");                                        // the heart's tile: refused
    Assert.Null(At(2, 2));
    Host.Execute("touch 1 3");
    Assert.Equal("x5", Text("DeployWindow/Bar/Grid/DeployButton0/CountLabel"));
    Creature deployed = At(1, 3);
    Assert.Equal("skeleton", deployed.Type);
    Assert.Equal(Creature.TeamType.Offensive, deployed.Team);
    // The first creature on the floor starts the combat.
    Assert.True(GameManager.CombatManager.Started);

    Host.Execute("tap " + knight);
    Host.Execute("touch 1 4");
    Creature immortal = At(1, 4);
    Assert.Equal(MinionType.MT_ACTIVE_IMMORTAL, immortal.MinionType);
    DeployButton button = Engine.FindByPath(knight).GetComponent<DeployButton>();
    Assert.Equal(DeployButton.DeployButtonBehavior.Control, button.State);
    Host.Execute("tap " + skeleton);                                   // the selected skeleton deploys, the knight stays
    // With the skeleton's button selected, taps deploy instead of leading the knight.
    Assert.False(GameManager.CombatController.ShowControlIndicators);
    Host.Execute("touch 2 4");
    Assert.Equal("skeleton", At(2, 4).Type);
    // The same instance: deploying the skeleton neither moved nor replaced the knight.
    Assert.Same(immortal, At(1, 4));
    Host.Execute("tap " + knight);                                     // its button selected, taps lead the knight
    Assert.True(GameManager.CombatController.ShowControlIndicators);
    Host.Execute("touch 3 4");
    // Two skeletons are down, so 6 − 2 = 4. The touch at 3 4 led the knight and spent nothing.
    Assert.Equal("x4", Text("DeployWindow/Bar/Grid/DeployButton0/CountLabel"));

    // 10000 is far beyond the knight's hit points, so it falls outright.
    immortal.ReceiveDamage(10000, null, DamageType.DT_NORMAL, string.Empty);
    Host.Execute("wait 0.5");
    Assert.Equal(DeployButton.DeployButtonBehavior.Revive, button.State);
    Assert.True(Active(knight + "/ReviveIcon"));
    Host.Execute("tap " + knight);
    Assert.Equal("30", Engine.FindByPath(knight + "/PurchaseButton/Gems/Label").GetComponent<UILabel>().text);
    uint gems = player.gems;
    // 10 gems is short of the 30 the revive costs, so the tap below shows the gems error and no
    // knight comes back.
    player.gems = 10;
    Host.Execute("tap " + knight + "/PurchaseButton");
    Assert.True(DialogWindow.IsShowing());
    Assert.Null(At(1, 4));
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");
    // The real balance is restored so the second purchase can succeed.
    player.gems = gems;
    Host.Execute("tap " + knight);
    Host.Execute("tap " + knight + "/PurchaseButton");
    // The client charges the 30 at the revive; the check after the sync shows the server agrees.
    Assert.Equal(gems - 30, player.gems);
    Assert.Equal("dark_knight", At(1, 4).Type);
    Assert.Equal(DeployButton.DeployButtonBehavior.Control, button.State);

    EndRaidAndReturnHome();
    Assert.True(DkUtil.IsCurrentGameState<BuildModeState>());
    Assert.Equal(gems - 30, GameManager.CurrentPlayer.gems);            // the server charged the revive with the result
    Assert.False(GameManager.CurrentPlayer.army.GetActiveImmortal().IsDazed);   // revived: no recovery to wait out
  }

  static Building BuildingAt(int x, int z) { return GameManager.Layout.GetBuildingAt(new IntVector2(x, z)); }

  // End + Yes, then the scoreboard's return skips the reveal and closes it: home after the sync.
  static void EndRaidAndReturnHome()
  {
    Host.Execute("tap " + c_ui + "TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 0.5");
  }

  // C4: the spellbook bar has the known fireball; cast on a tile it spends its mana, tells the server, flashes the
  // screen and burns the buildings there, whose loot floats up; with too little mana its button is off and a tap does nothing.
  [Fact]
  public void C4_SpellCastOnATileSpendsManaAndIsRefusedWithoutIt()
  {
    EnterPvpRaid();
    PlayerData player = GameManager.CurrentPlayer;
    string fireball = c_ui + "HUD/Spellbook/Grid/fireball";
    Assert.Equal("10", Text("HUD/Spellbook/Grid/fireball/ManaWidget/ManaLabel"));
    Host.Execute("tap " + fireball);
    Assert.Equal("fireball", GameManager.Spellbook.ActiveSpell.Type);
    Assert.False(Active(c_ui + "DeployWindow"));
    Host.Execute("tap " + fireball);                                  // a second tap cancels before the cast
    Assert.Null(GameManager.Spellbook.ActiveSpell);
    // A pick cancelled before the cast costs no mana.
    Assert.Equal(40u, player.mana);
    Assert.True(Active(c_ui + "DeployWindow"));

    Host.Execute("tap " + fireball);
    Host.Execute("touch 1 1");
    // 40 − 10 for the fireball.
    Assert.Equal(30u, player.mana);
    // The mine's 400 hit points less the fireball's 150.
    Assert.Equal(400 - 150, BuildingAt(1, 1).HitPoints);
    Assert.False(Active(c_ui + "StartTimerWindow"));                  // the cast began the combat
    Assert.Equal("spell_flash(Clone)", Engine.FindByPath(c_ui + "ScreenGradient").GetComponent<Renderer>().material.name);
    Host.Execute("wait 2");
    // the mine holds half of the 20% of Murkdeep's 2,400 gold kept in store: 150 of its 400 hit points give up 90
    Assert.Equal("+90", Engine.FindByPath("Dungeon/LootTextPanel/gold_mine 1 1 gold/Label").GetComponent<UILabel>().text);
    Assert.Null(GameManager.Spellbook.ActiveSpell);
    Assert.True(Active(c_ui + "DeployWindow"));
    string sent = GameServer.Handle("RequestPlayer", "{}").Find(r => r.Key == "Player").Value;
    // The Replace makes "experience":1 and "experience": 1 match alike, whatever spacing the
    // server's JSON uses.
    Assert.Contains("\"experience\": 1", sent.Replace("\"experience\":1", "\"experience\": 1"));

    // 30 − 25 leaves 5 mana, below the fireball's 10.
    player.DeductResource(ResourceMeter.Resource.Mana, 25, "test");   // 5 left
    Assert.False(GameManager.Spellbook.CanCastSpell("fireball"));
    Host.Execute("tap " + fireball);
    Assert.Null(GameManager.Spellbook.ActiveSpell);
    // A refused tap spends nothing.
    Assert.Equal(5u, player.mana);
  }

  // C6: the damage meter follows the buildings' lost hit points and awards its stars (half the dungeon, the heart);
  // the enemy's guild icon shows; the boost bar slides out on its button and collapses by itself after 10 s.
  [Fact]
  public void C6_DamageMeterStarsGuildIconAndBoostBar()
  {
    EnterPvpRaid();
    Assert.Equal("guild_icon_3", Engine.FindByPath(c_ui + "HUD/EnemyInfo/GuildIcon/Icon").GetComponent<UISprite>().spriteName);
    Host.Execute("wait 1");
    Assert.Equal("2,400", Text("HUD/EnemyInfo/EnemyGoldMeter/ValueLabel"));   // what Murkdeep holds, not his storage
    Host.Execute("tap " + c_ui + "HUD/BoostBar/ExpandButton");
    Assert.True(Active(c_ui + "HUD/BoostBar/Grid"));
    // The 10 s collapse plus a 0.5 s margin.
    Host.Execute("wait 10.5");
    Assert.False(Active(c_ui + "HUD/BoostBar/Grid"));

    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 4");
    BuildingAt(1, 1).ReceiveDamage(400, null, DamageType.DT_SPELL, string.Empty);   // gold mine: 400 of 2700
    Host.Execute("wait 0.5");
    // 400 / 2700 = 14.8%, shown rounded down as 14; the first star needs more than half.
    Assert.Equal("14%", Text("HUD/DamageMeter/DamageLabel"));
    Assert.Equal("star_empty", Engine.FindByPath(c_ui + "HUD/DamageMeter/Stars/Star0").GetComponent<UISprite>().spriteName);

    BuildingAt(2, 2).ReceiveDamage(1000, null, DamageType.DT_SPELL, string.Empty);  // half the heart: 51%
    Host.Execute("wait 0.5");
    // (400 + 1000) / 2700 = 51.8%, shown as 51: past half, so the first star lights up; the second
    // needs the heart.
    Assert.Equal("51%", Text("HUD/DamageMeter/DamageLabel"));
    Assert.Equal("star_full", Engine.FindByPath(c_ui + "HUD/DamageMeter/Stars/Star0").GetComponent<UISprite>().spriteName);
    Assert.Equal("star_empty", Engine.FindByPath(c_ui + "HUD/DamageMeter/Stars/Star1").GetComponent<UISprite>().spriteName);
    BuildingAt(2, 2).ReceiveDamage(1000, null, DamageType.DT_SPELL, string.Empty);  // the heart falls: the raid is won
    Host.Execute("wait 0.5");
    Assert.True(GameManager.CombatManager.GetCombatSummary().destroyed_heart);
    Assert.True(GameManager.CombatManager.GetCombatSummary().victory);
    Assert.Equal(23, GameManager.CombatManager.GetCombatSummary().elo_delta);   // Elo 410 against 560, as the HUD's meter
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
  }

  // C6: a boost the server grants during the raid slides the collapsed boost bar out; it collapses by itself. The
  // granted boost runs as its CoreData type (first strike).
  [Fact]
  public void C6_AGrantedBoostSlidesTheBoostBarOut()
  {
    EnterPvpRaid();
    Assert.False(Active(c_ui + "HUD/BoostBar/Grid"));
    ClientNet.SendMessageToUEP(dkprotocol.MessageType.MsgType_PurchaseBoost, new dkprotocol.PurchaseBoost { boost_id = 1 }, ClientNet.Compression.None);
    Host.Execute("wait 0.5");
    Assert.True(Active(c_ui + "HUD/BoostBar/Grid"));
    // A granted boost runs until its end time, which still lies ahead.
    Assert.Contains(GameManager.CurrentPlayer.active_boosts, b => b.boost_id == 1 && b.end_time_ms > SyncClock.Current);
    Assert.True(GameManager.CurrentPlayer.IsBoostActive(dkprotocol.BoostType.BT_FIRST_STRIKE));
    Host.Execute("wait 10.5");
    Assert.False(Active(c_ui + "HUD/BoostBar/Grid"));
  }

  // C6: the rotate button shows only in a replay; a tap turns the camera a quarter, a tap while it turns is ignored.
  [Fact]
  public void C6_RotateCameraTurnsTheCameraInAReplay()
  {
    EnterPvpRaid();
    Assert.False(Active(c_ui + "TimerWindow/RotateCameraButton"));
    ClientNet.RequestReplay("replay_murkdeep_1");
    Host.Execute("wait 0.2");
    Transform camera = Engine.FindByPath("Dungeon/Camera").transform;
    // Two taps back to back: the second lands while the first turn runs and is ignored, so the
    // camera turns 90° and not 180°.
    Host.Execute("tap " + c_ui + "TimerWindow/RotateCameraButton");
    Host.Execute("tap " + c_ui + "TimerWindow/RotateCameraButton");
    Assert.Equal(90, Mathf.RoundToInt(camera.eulerAngles.y));
    // After the 0.6 s wait the first turn is over, so this tap counts.
    Host.Execute("wait 0.6");
    Host.Execute("tap " + c_ui + "TimerWindow/RotateCameraButton");
    Assert.Equal(180, Mathf.RoundToInt(camera.eulerAngles.y));
  }

  // C5: a defense raid in the own dungeon begins on its own; its wave comes in at the gold mine, the wave counter
  // shows it, the own creatures beat it, the wave reward pops up and the raid ends won after the last wave; home, the
  // reward is the player's.
  [Fact]
  public void C5_DefenseRaidWavesCounterRewardAndEnd()
  {
    // No match reply here: the defense raid starts from the build UI in the home dungeon.
    Scene.Start();
    BuildUIController.FindDefenseRaidClicked("raid_first_defense");
    Host.Execute("wait 0.5");
    Assert.Equal("Wave 1/1", Text("TimerWindow/WaveCount/WaveCountLabel"));
    // A defense raid has no raid clock, only the wave counter.
    Assert.False(Active(c_ui + "TimerWindow/TimerObject"));
    Assert.Equal(3, GameManager.CreatureManager.Creatures.FindAll(c => c.Team == Creature.TeamType.Offensive).Count);
    Assert.False(Active(c_ui + "WaveReward"));
    Host.Execute("wait 8");
    Assert.Equal(1u, GameManager.DefenseRaid.NumWavesCompleted);
    Assert.Equal("100", Text("WaveReward/Resources/Grid/Gold/Display/Gold/Label"));
    // The wave gives no mana, so that row is hidden.
    Assert.False(Active(c_ui + "WaveReward/Resources/Grid/Mana"));
    Assert.True(GameManager.CombatManager.GetCombatSummary().victory);
    Assert.Equal(100, GameManager.CombatManager.GetCombatSummary().gold);   // the wave's reward is the raid's loot
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
    // Read before going home, so the +100 below is what the sync adds, and the summary's loot is
    // not added a second time.
    uint gold = GameManager.CurrentPlayer.gold, streak = GameManager.CurrentPlayer.win_streak;
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");
    Host.Execute("wait 0.5");
    Assert.True(DkUtil.IsCurrentGameState<BuildModeState>());
    Assert.Equal(gold + 100, GameManager.CurrentPlayer.gold);            // granted once, by the server
    Assert.Equal(streak, GameManager.CurrentPlayer.win_streak);          // the streak counts PvP raids only
  }

  // C3: the spike trap at 4,1 fires an arc shot at the nearest attacker in range: it flies, lands, hurts the target
  // and splashes the one beside it, and slows them; a creature that dies leaves a tombstone. Spawns, hits and deaths
  // play their effects under Dungeon/Effects until played out.
  [Fact]
  public void C3_TrapProjectileFliesHitsSplashesAndSlowsADeathLeavesATombstone()
  {
    EnterPvpRaid();
    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 4 2");
    // Tile 4,2 is within the trap's range; the neighbour at 4,3 comes in only after hp is read.
    Creature target = At(4, 2);
    Assert.True(Active("Dungeon/Effects/skeleton_spawn"));
    int hp = target.HitPoints;
    Host.Execute("touch 4 3");
    Creature neighbour = At(4, 3);
    Assert.True(Active("Dungeon/Projectiles/spike_trap_projectile"));   // in the air
    bool hitEffect = false;
    // The hit effect may play out before the loop ends, so it is sampled every 0.1 s over the
    // whole second.
    for (int i = 0; i < 10; i++)
    {
      Host.Execute("wait 0.1");
      hitEffect |= Active("Dungeon/Effects/spike_trap_hit");
    }
    Assert.False(Active("Dungeon/Projectiles/spike_trap_projectile"));  // landed
    Assert.True(hitEffect);                                             // and played its hit
    Assert.True(target.HitPoints <= hp - 30);
    // Both are fresh skeletons with the same hit points, so the target's starting hp holds for the
    // neighbour too.
    Assert.True(neighbour.HitPoints <= hp - 30);
    // m_status is private and read by reflection; the assertion needs exactly STATUS_SLOW, with no
    // other flag.
    Assert.Equal(StatusFlag.STATUS_SLOW, typeof(Creature).GetField("m_status", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target));
    target.ReceiveDamage(1000, null, DamageType.DT_NORMAL, string.Empty);
    Host.Execute("wait 0.5");
    Assert.True(Active("Dungeon/Tombstones/Tombstones/tombstone(Clone)"));
    Assert.True(Active("Dungeon/Effects/skeleton_death"));
    Host.Execute("wait 1");
    Assert.False(Active("Dungeon/Effects/skeleton_death"));               // played out
  }

  // C3: the raid's ambient light fades from the first colour of its set ("pvp_attack_raid") towards the next, and
  // starts so again in the next raid, wherever the last one's fade stood.
  [Fact]
  public void C3_TheAmbientLightFadesThroughTheRaidsColours()
  {
    // The colour set is read before the raid, so both raids are compared with the same colours.
    Color[] colors = PVEAmbientColorManager.GetDungeonColorSet("pvp_attack_raid", 0);
    EnterPvpRaid();
    AssertFading(colors[0], colors[1]);
    Host.Execute("wait 2.5");                                        // past the second colour, back towards the first
    Host.Execute("tap " + c_ui + "TimerWindow/NextButton");
    Host.Execute("wait 1");
    // After "next" the fade starts over from the first colour, not from where the last raid left
    // it.
    AssertFading(colors[0], colors[1]);
  }

  /// <summary>
  /// Measures how far the ambient light stands between two colours by its green channel, then
  /// checks red and blue against the same mix. It needs from.g != to.g, or s is not a number and
  /// the range check fails. Example: green halfway gives s = 0.5, and red and blue must be within
  /// 0.01 of their midpoints.
  /// </summary>
  static void AssertFading(Color from, Color to)
  {
    Color now = RenderSettings.ambientLight;
    float s = (now.g - from.g) / (to.g - from.g);
    // Strictly between the two colours: neither still at the first nor already at the second.
    Assert.InRange(s, 0.01f, 0.99f);
    Color expected = Color.Lerp(from, to, s);
    Assert.True(Mathf.Abs(now.r - expected.r) < 0.01f && Mathf.Abs(now.b - expected.b) < 0.01f, now.r + " " + now.g + " " + now.b);
  }

  // Rules: turns tick every 250 ms once the combat started; paused, neither the turns nor the raid clock run.
  [Fact]
  public void TurnsTickEvery250msAndCatchUpAfterAPause()
  {
    EnterPvpRaid();
    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 3");
    uint turn = GameManager.TurnManager.TurnNum;
    Host.Execute("wait 1");
    // 1 s / 250 ms = 4 turns, ±1 for where the wait starts and ends against the tick.
    Assert.InRange(GameManager.TurnManager.TurnNum - turn, 3u, 5u);
    TurnController turns = TurnController.Instance;
    // NONE asks for no catch-up of the turns missed while paused.
    turns.PauseTurnTick(TurnController.ResumeCatchUpType.NONE);
    turn = GameManager.TurnManager.TurnNum;
    string clock = Text("TimerWindow/TimerObject/TimeLabel");
    Host.Execute("wait 2");
    Assert.Equal(turn, GameManager.TurnManager.TurnNum);
    Assert.Equal(clock, Text("TimerWindow/TimerObject/TimeLabel"));
    turns.ResumeTurnTick();
    Host.Execute("wait 1");
    // The 2 paused seconds add no turns: again 3–5 for the one second after the resume.
    Assert.InRange(GameManager.TurnManager.TurnNum - turn, 3u, 5u);
    Assert.NotEqual(clock, Text("TimerWindow/TimerObject/TimeLabel"));
  }

  // Rules: each deploy takes one of the army's count; the last one greys the button out, a tap then deploys nothing;
  // when every unit is deployed and none stands the army is gone and the combat ends.
  [Fact]
  public void ArmyCountsDownAndTheCombatEndsWhenTheArmyIsGone()
  {
    EnterPvpRaid();
    string button = c_ui + "DeployWindow/Bar/Grid/DeployButton0";
    // Six distinct floor tiles for the army's six skeletons.
    int[][] tiles = { new[] { 1, 2 }, new[] { 1, 3 }, new[] { 1, 4 }, new[] { 2, 1 }, new[] { 3, 1 }, new[] { 2, 4 } };
    foreach (int[] t in tiles)
    {
      Host.Execute("tap " + button);
      Host.Execute("touch " + t[0] + " " + t[1]);
    }
    Assert.Equal("x0", Text("DeployWindow/Bar/Grid/DeployButton0/CountLabel"));
    Assert.True(Active(button + "/NoUnitsOverlay"));
    Host.Execute("tap " + button);
    Host.Execute("touch 3 4");
    // The seventh tap on the spent button deployed nothing.
    Assert.Equal(6, GameManager.CreatureManager.Creatures.FindAll(c => c.Team == Creature.TeamType.Offensive).Count);
    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton1");   // the player's immortal is in the army too
    Host.Execute("touch 3 4");
    // 6 skeletons and the immortal.
    Assert.Equal(7, GameManager.CombatManager.GetMinionsDeployed());
    // Every unit is out, but they still stand, so the army is not yet gone.
    Assert.False(GameManager.CombatManager.CheckForArmyDestroyed());
    foreach (Creature c in GameManager.CreatureManager.Creatures.FindAll(c => c.Team == Creature.TeamType.Offensive))
      c.ReceiveDamage(1000, null, DamageType.DT_NORMAL, string.Empty);
    Host.Execute("wait 0.5");
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
    Assert.False(GameManager.CombatManager.GetCombatSummary().victory);
  }

  // Rules: an immortal that fell in a raid (not revived) recovers for its tier's knock_down_time_m, which the server
  // starts with the result; in the next raid its button is greyed with the recovery time and it cannot be deployed
  // until it has recovered.
  [Fact]
  public void ARecoveringImmortalWaitsOutItsCooldown()
  {
    EnterPvpRaid();
    string knight = c_ui + "DeployWindow/Bar/Grid/DeployButton1";
    Host.Execute("tap " + knight);
    Host.Execute("touch 1 3");
    At(1, 3).ReceiveDamage(10000, null, DamageType.DT_NORMAL, string.Empty);
    EndRaidAndReturnHome();
    ArmyData.OwnedImmortal owned = GameManager.CurrentPlayer.army.GetActiveImmortal();
    // The tier's recovery of 60 minutes, less what passed during the sync.
    Assert.InRange(owned.CooldownTimeLeftMS, 59 * 60000, 60 * 60000);
    RaidSelectUtils.StartRaid(new SelectedRaid(string.Empty, null, SelectedRaid.RaidMode.PVP_RAID));
    Host.Execute("wait 0.6");
    Assert.True(Active(knight + "/ReviveTimer"));
    Assert.EndsWith("s", Text("DeployWindow/Bar/Grid/DeployButton1/ReviveTimer/TimeLabel"));
    Host.Execute("tap " + knight);
    Host.Execute("touch 1 3");
    Assert.Empty(GameManager.CreatureManager.Creatures.FindAll(c => c.Team == Creature.TeamType.Offensive));
    // Clearing the timer stands in for the server's clock running out.
    GameManager.CurrentPlayer.army.owned_immortals[0].knockdown_timer.Clear();   // recovered (the server's clock)
    Host.Execute("wait 0.1");
    Assert.False(Active(knight + "/ReviveTimer"));
    Host.Execute("tap " + knight);
    Host.Execute("touch 1 3");
    Assert.Equal("dark_knight", At(1, 3).Type);
  }
}
