// Stand-in for Unity's Time, driven by the console player loop.
namespace UnityEngine
{
  public static class Time
  {
    public static float timeScale = 1f;
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float time { get; private set; }
    /// <summary>
    /// Grows only through Advance here, not with the wall clock like Unity's.
    /// </summary>
    public static float realtimeSinceStartup { get; private set; }
    public static int frameCount { get; private set; }

    internal static void Advance(float dt)
    {
      unscaledDeltaTime = dt;
      deltaTime = dt * timeScale;
      time += deltaTime;
      realtimeSinceStartup += dt;
      frameCount++;
    }
    internal static void Reset() { time = 0; realtimeSinceStartup = 0; frameCount = 0; deltaTime = 0; unscaledDeltaTime = 0; timeScale = 1f; }
  }
}
