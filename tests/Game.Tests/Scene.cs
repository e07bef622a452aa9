using System;
using System.IO;
using UnityEngine;

// Starts the program's own scene for a test: a fresh player loop, the scene of Program.BuildScene, the login.
public static class Scene
{
  public static void Start()
  {
    Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "dk-tests-" + Environment.ProcessId));
    Engine.Reset();
    Program.BuildScene();
    Engine.Run(1f);
  }

  public static string Label(string path)
  {
    return GameObject.Find(path).GetComponent<UILabel>().text;
  }
}
