using System;
using UnityEngine;

// The start: Unity would load a scene and call the scripts; here the scene is built in code
// (BuildScene, which the tests call too) and the typed-command host plays the device.
public static class Program
{
  public static int Main(string[] args)
  {
    BuildScene();
    Host.Run(Console.In, Console.Out);
    return 0;
  }

  /// Builds the game's scene inside the engine's scene loader: the objects and their components.
  public static void BuildScene()
  {
    Engine.LoadScene(() =>
    {
      new GameObject("UI Root");
    });
  }
}
