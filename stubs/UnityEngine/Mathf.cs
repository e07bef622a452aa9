// Stand-in for Unity's Mathf (UnityEngine), for the console port.
using System;

namespace UnityEngine
{
  public static class Mathf
  {
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int value) { return Math.Abs(value); }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static int Max(int a, int b) { return a > b ? a : b; }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }

    public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
    public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }

    public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
    public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Round(float f) { return (float)Math.Round(f); }
    public const float PI = (float)Math.PI;
    public static int RoundToInt(float f) { return (int)Round(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }

    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0f, 1f); }

    // Hermite ease between from and to; t is clamped to 0..1.
    public static float SmoothStep(float from, float to, float t)
    {
      t = Clamp(t, 0f, 1f);
      t = -2f * t * t * t + 3f * t * t;
      return to * t + from * (1f - t);
    }

    // Moves t back and forth between 0 and length.
    public static float PingPong(float t, float length)
    {
      float period = length * 2f;
      t = Clamp(t - (float)Math.Floor(t / period) * period, 0f, period);
      return length - Math.Abs(t - length);
    }
  }
}
