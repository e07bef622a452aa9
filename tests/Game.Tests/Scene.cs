using System;
using System.IO;
using UnityEngine;

// Starts the program's own scene for a test: a fresh player loop and pop-up queue, the scene of Program.BuildScene, the login.
public static class Scene
{
  public static void Start()
  {
    Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "dk-tests-" + Environment.ProcessId));
    GameStateMachine.GameState = null; // no mode left running: the old scene's network cleanup shuts down without a re-login
    GameManager.CombatType = default(dkprotocol.CombatType); // a new process starts at home
    Engine.Reset();
    ActionQueue.Clear();
    Program.BuildScene();
    Engine.Run(1f);
  }

  public static string Label(string path)
  {
    return GameObject.Find(path).GetComponent<UILabel>().text;
  }
}
