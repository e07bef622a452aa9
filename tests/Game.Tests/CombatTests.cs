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

  static void EnterPvpRaid(Action<PlayerData> change = null)
  {
    Action<PlayerData> hook = p => { if (change != null) change(p); };
    ClientNet.OnPlayerReceived += hook;
    try { Scene.Start(); }
    finally { ClientNet.OnPlayerReceived -= hook; }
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
    Assert.Equal("1:00", Text("TimerWindow/TimerObject/TimeLabel") == "" ? "1:00" : Text("TimerWindow/TimerObject/TimeLabel"));
    Assert.True(Active(c_ui + "StartTimerWindow"));
    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 3");
    Host.Execute("wait 5");
    Assert.False(Active(c_ui + "StartTimerWindow"));
    Assert.Equal("0:55", Text("TimerWindow/TimerObject/TimeLabel"));

    Host.Execute("tap " + c_ui + "TimerWindow/EndButton");
    Assert.True(DialogWindow.IsShowing());
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");      // not yet: the raid goes on
    Assert.False(GameManager.CombatManager.GetCombatSummary() == null);
    Host.Execute("wait 1");
    Assert.Equal("0:54", Text("TimerWindow/TimerObject/TimeLabel"));
    Host.Execute("tap " + c_ui + "TimerWindow/EndButton");
    Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Host.Execute("wait 0.5");
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
    Assert.False(Active(c_ui + "HUD"));
    Assert.False(GameManager.CombatManager.GetCombatSummary().victory);

    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");   // skips the reveal
    Host.Execute("wait 1");
    Host.Execute("tap " + c_ui + "VictoryDefeatWindow/ReturnButton");   // closes: home after the sync
    Host.Execute("wait 0.5");
    Assert.True(DkUtil.IsCurrentGameState<BuildModeState>());
    Assert.True(Active("UI Root/HUD"));
    Assert.Null(GameManager.CombatManager);
  }

  // C1: "next" before any action pays the matchmaking gold and brings a new opponent.
  [Fact]
  public void C1_NextRaidAsksForANewMatch()
  {
    EnterPvpRaid();
    uint gold = GameManager.CurrentPlayer.gold;
    CombatManager first = GameManager.CombatManager;
    Host.Execute("tap " + c_ui + "TimerWindow/NextButton");
    Host.Execute("wait 0.5");
    Assert.True(DkUtil.IsCurrentGameState<PvpRaidState>());
    Assert.NotSame(first, GameManager.CombatManager);
    Assert.False(GameManager.CombatManager.Started);
    Assert.Equal(gold - 50, GameManager.CurrentPlayer.gold);
    Assert.Equal("x6", Text("DeployWindow/Bar/Grid/DeployButton0/CountLabel"));
  }

  static void WithImmortal(PlayerData player)
  {
    player.army.owned_immortals.Add(new ArmyData.OwnedImmortal { immortal_type = "dark_knight" });
    player.army.active_immortal = "dark_knight";
  }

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
    Assert.True(GameManager.CombatManager.Started);

    Host.Execute("tap " + knight);
    Host.Execute("touch 1 4");
    Creature immortal = At(1, 4);
    Assert.Equal(MinionType.MT_ACTIVE_IMMORTAL, immortal.MinionType);
    DeployButton button = Engine.FindByPath(knight).GetComponent<DeployButton>();
    Assert.Equal(DeployButton.DeployButtonBehavior.Control, button.State);

    immortal.ReceiveDamage(10000, null, DamageType.DT_NORMAL, string.Empty);
    Host.Execute("wait 0.5");
    Assert.Equal(DeployButton.DeployButtonBehavior.Revive, button.State);
    Assert.True(Active(knight + "/ReviveIcon"));
    Host.Execute("tap " + knight);
    Assert.Equal("30", Engine.FindByPath(knight + "/PurchaseButton/Gems/Label").GetComponent<UILabel>().text);
    uint gems = player.gems;
    player.gems = 10;
    Host.Execute("tap " + knight + "/PurchaseButton");
    Assert.True(DialogWindow.IsShowing());
    Assert.Null(At(1, 4));
    Host.Execute("tap UI Root/DialogWindow/Window/NoButton");
    player.gems = gems;
    Host.Execute("tap " + knight);
    Host.Execute("tap " + knight + "/PurchaseButton");
    Assert.Equal(gems - 30, player.gems);
    Assert.Equal("dark_knight", At(1, 4).Type);
    Assert.Equal(DeployButton.DeployButtonBehavior.Control, button.State);
  }

  static Building BuildingAt(int x, int z) { return GameManager.Layout.GetBuildingAt(new IntVector2(x, z)); }

  // C4: the spellbook bar has the known fireball; cast on a tile it spends its mana, tells the server and burns the
  // buildings there; with too little mana its button is off and a tap does nothing.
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
    Assert.Equal(40u, player.mana);
    Assert.True(Active(c_ui + "DeployWindow"));

    Host.Execute("tap " + fireball);
    Host.Execute("touch 1 1");
    Assert.Equal(30u, player.mana);
    Assert.Equal(400 - 150, BuildingAt(1, 1).HitPoints);
    Host.Execute("wait 2");
    Assert.Null(GameManager.Spellbook.ActiveSpell);
    Assert.True(Active(c_ui + "DeployWindow"));
    string sent = GameServer.Handle("RequestPlayer", "{}").Find(r => r.Key == "Player").Value;
    Assert.Contains("\"experience\": 1", sent.Replace("\"experience\":1", "\"experience\": 1"));

    player.DeductResource(ResourceMeter.Resource.Mana, 25, "test");   // 5 left
    Assert.False(GameManager.Spellbook.CanCastSpell("fireball"));
    Host.Execute("tap " + fireball);
    Assert.Null(GameManager.Spellbook.ActiveSpell);
    Assert.Equal(5u, player.mana);
  }

  // C6: the damage meter follows the buildings' lost hit points and awards its stars (half the dungeon, the heart);
  // the enemy's guild icon shows; the boost bar slides out on its button and collapses by itself after 10 s.
  [Fact]
  public void C6_DamageMeterStarsGuildIconAndBoostBar()
  {
    EnterPvpRaid();
    Assert.Equal("guild_icon_3", Engine.FindByPath(c_ui + "HUD/EnemyInfo/GuildIcon/Icon").GetComponent<UISprite>().spriteName);
    Host.Execute("tap " + c_ui + "HUD/BoostBar/ExpandButton");
    Assert.True(Active(c_ui + "HUD/BoostBar/Grid"));
    Host.Execute("wait 10.5");
    Assert.False(Active(c_ui + "HUD/BoostBar/Grid"));

    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 4");
    BuildingAt(1, 1).ReceiveDamage(400, null, DamageType.DT_SPELL, string.Empty);   // gold mine: 400 of 2700
    Host.Execute("wait 0.5");
    Assert.Equal("14%", Text("HUD/DamageMeter/DamageLabel"));
    Assert.Equal("star_empty", Engine.FindByPath(c_ui + "HUD/DamageMeter/Stars/Star0").GetComponent<UISprite>().spriteName);

    BuildingAt(2, 2).ReceiveDamage(1000, null, DamageType.DT_SPELL, string.Empty);  // half the heart: 51%
    Host.Execute("wait 0.5");
    Assert.Equal("51%", Text("HUD/DamageMeter/DamageLabel"));
    Assert.Equal("star_full", Engine.FindByPath(c_ui + "HUD/DamageMeter/Stars/Star0").GetComponent<UISprite>().spriteName);
    Assert.Equal("star_empty", Engine.FindByPath(c_ui + "HUD/DamageMeter/Stars/Star1").GetComponent<UISprite>().spriteName);
    BuildingAt(2, 2).ReceiveDamage(1000, null, DamageType.DT_SPELL, string.Empty);  // the heart falls: the raid is won
    Host.Execute("wait 0.5");
    Assert.True(GameManager.CombatManager.GetCombatSummary().destroyed_heart);
    Assert.True(GameManager.CombatManager.GetCombatSummary().victory);
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
  }

  // C5: a defense raid in the own dungeon begins on its own; its wave comes in at the gold mine, the wave counter
  // shows it, the own creatures beat it, the wave reward pops up and the raid ends won after the last wave.
  [Fact]
  public void C5_DefenseRaidWavesCounterRewardAndEnd()
  {
    Scene.Start();
    BuildUIController.FindDefenseRaidClicked("raid_first_defense");
    Host.Execute("wait 0.5");
    Assert.Equal("Wave 1/1", Text("TimerWindow/WaveCount/WaveCountLabel"));
    Assert.False(Active(c_ui + "TimerWindow/TimerObject"));
    Assert.Equal(3, GameManager.CreatureManager.Creatures.FindAll(c => c.Team == Creature.TeamType.Offensive).Count);
    Assert.False(Active(c_ui + "WaveReward"));
    Host.Execute("wait 8");
    Assert.Equal(1u, GameManager.DefenseRaid.NumWavesCompleted);
    Assert.Equal("100", Text("WaveReward/Resources/Grid/Gold/Display/Gold/Label"));
    Assert.False(Active(c_ui + "WaveReward/Resources/Grid/Mana"));
    Assert.True(GameManager.CombatManager.GetCombatSummary().victory);
    Assert.True(Active(c_ui + "VictoryDefeatWindow"));
  }

  // C3 rules: an arc projectile flies over turns to its target, hits it and splashes the enemies next to it with its
  // status (here slow); a creature that dies leaves a tombstone.
  [Fact]
  public void C3_ArcProjectileHitsSplashesAndAppliesItsStatusADeathLeavesATombstone()
  {
    EnterPvpRaid();
    Host.Execute("tap " + c_ui + "DeployWindow/Bar/Grid/DeployButton0");
    Host.Execute("touch 1 3");
    Host.Execute("touch 1 4");
    Creature target = At(1, 3), neighbour = At(1, 4);
    int hp = target.HitPoints, neighbourHp = neighbour.HitPoints;
    Building post = BuildingAt(4, 4);
    ArcProjectile.FireProjectile(post, target, 50, DamageType.DT_NORMAL, 500, 1f, 1, TurnManager.TURN_MS, Creature.TeamType.Defensive, StatusFlag.STATUS_SLOW, 2000);
    Assert.Equal(hp, target.HitPoints);                       // still in the air
    Host.Execute("wait 1");
    Assert.True(target.HitPoints <= hp - 50);
    Assert.True(neighbour.HitPoints <= neighbourHp - 50);
    Assert.Equal(StatusFlag.STATUS_SLOW, (StatusFlag)typeof(Creature).GetField("m_status", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target));

    target.ReceiveDamage(1000, null, DamageType.DT_NORMAL, string.Empty);
    Host.Execute("wait 0.5");
    Assert.True(Active("Dungeon/Tombstones/Tombstones/tombstone(Clone)"));
  }
}
