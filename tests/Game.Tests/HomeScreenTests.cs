/*
 * Starts the scene and reads the player record in the game server's player.json, then checks that
 * the current player's gold and the HUD's resource, name and level labels match it and that the
 * game ends in build mode.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// H1: the start logs in to the game-server stand-in and the HUD meters show the player it sent.
public class HomeScreenTests
{
  [Fact]
  public void StartLogsInAndTheMetersShowThePlayersResources()
  {
    Scene.Start();
    // Expected values are read from player.json rather than written into the test, so the
    // assertions follow whatever that file holds.
    JObject player = JObject.Parse(File.ReadAllText(Path.Combine(GameServer.DataDirectory, "player.json")));

    Assert.Equal((uint)player["gold"], GameManager.CurrentPlayer.gold);
    Assert.Equal(DkUtil.FormatAmountText((uint)player["gold"]), Scene.Label("UI Root/HUD/GoldMeter/ValueLabel"));
    Assert.Equal(DkUtil.FormatAmountText((uint)player["stone"]), Scene.Label("UI Root/HUD/StoneMeter/ValueLabel"));
    Assert.Equal(DkUtil.FormatAmountText((uint)player["gems"]), Scene.Label("UI Root/HUD/GemsMeter/ValueLabel"));
    Assert.Equal((string)player["dungeon_name"], Scene.Label("UI Root/HUD/PlayerNameAndLevel/NameGroup/NameLabel"));
    // The level is compared with the loaded player's Level rather than with a field of the file.
    Assert.Equal(GameManager.CurrentPlayer.Level.ToString(), Scene.Label("UI Root/HUD/PlayerNameAndLevel/LevelGroup/LevelLabel"));
    Assert.IsType<BuildModeState>(GameStateMachine.GameState);
  }
}
