// Stand-in for Unity's Random (UnityEngine), for the console port.
namespace UnityEngine
{
  public static class Random
  {
    static System.Random s_random = new System.Random();

    // A float in [0, 1], both ends included.
    public static float value { get { return (float)(s_random.Next() / (double)(int.MaxValue - 1)); } }

    // min inclusive, max exclusive; min when the range is empty.
    public static int Range(int min, int max) { return max > min ? s_random.Next(min, max) : min; }

    // Both ends included.
    public static float Range(float min, float max) { return min + (max - min) * value; }
  }
}
