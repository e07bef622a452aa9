using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Starts the program's own scene for a test: a fresh player loop and pop-up queue, the scene of Program.BuildScene, the login.
public static class Scene
{
  // As a user starts the program (the runs' game script): a device new to the licence agreement accepts it at 0.3 s.
  public static void Start()
  {
    Boot();
    // The key is read before the run that would show the dialog. Only a device without the key
    // gets the dialog to accept.
    bool eula = !PlayerPrefs.HasKey("saw_eula");
    Engine.Run(0.3f);
    if (eula) Host.Execute("tap UI Root/DialogWindow/Window/YesButton");
    Engine.Run(0.7f);
  }

  // As Start, with the server's player data edited first (in a copy of the server's data folder); returns that data.
  public static JObject StartWithPlayer(Action<JObject> edit)
  {
    // One folder per process, so test processes running at once never share edited player data.
    string data = GameServer.DataDirectory, copy = Path.Combine(Path.GetTempPath(), "dk-data-" + Environment.ProcessId);
    Directory.CreateDirectory(copy);
    // Overwrite is on because the folder stays between calls in the same process.
    foreach (string file in Directory.GetFiles(data)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
    JObject player = JObject.Parse(File.ReadAllText(Path.Combine(copy, "player.json")));
    edit(player);
    File.WriteAllText(Path.Combine(copy, "player.json"), player.ToString());
    // Restored in finally, so later starts read the unedited data even when this start throws.
    GameServer.DataDirectory = copy;
    try { Start(); }
    finally { GameServer.DataDirectory = data; }
    return player;
  }

  // The start up to its first frame: the scene is built and the login begins.
  public static void Boot()
  {
    // A per-process data path keeps saved files apart between test processes.
    Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "dk-tests-" + Environment.ProcessId));
    GameStateMachine.GameState = null; // no mode left running: the old scene's network cleanup shuts down without a re-login
    GameManager.CombatType = default(dkprotocol.CombatType); // a new process starts at home
    Engine.Reset();
    ActionQueue.Clear();
    Program.BuildScene();
  }

  public static string Label(string path)
  {
    // Throws if nothing is at the path or it has no UILabel, failing the test at the missing
    // element.
    return GameObject.Find(path).GetComponent<UILabel>().text;
  }
}
