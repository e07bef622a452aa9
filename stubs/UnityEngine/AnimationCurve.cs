// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine), for the console port.
using System;

namespace UnityEngine
{
  public struct Keyframe
  {
    public float time { get; set; }
    public float value { get; set; }
    public float inTangent { get; set; }
    public float outTangent { get; set; }

    public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve
  {
    Keyframe[] m_keys;

    public AnimationCurve() { m_keys = new Keyframe[0]; }
    public AnimationCurve(params Keyframe[] keys)
    {
      m_keys = (Keyframe[])keys.Clone();
      Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
    }

    // Value at time: clamped to the end keys outside them, cubic Hermite over the key tangents between them.
    public float Evaluate(float time)
    {
      if (m_keys.Length == 0)
        return 0f;
      if (time <= m_keys[0].time)
        return m_keys[0].value;
      Keyframe last = m_keys[m_keys.Length - 1];
      if (time >= last.time)
        return last.value;
      int i = 1;
      while (m_keys[i].time < time)
        i++;
      Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
      float dt = k1.time - k0.time;
      float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
      // Tangents are used as they stand here. In Unity, an infinite tangent on either key makes a
      // step that holds k0.value. Here the same keys give an infinite or NaN result.
      return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
        + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
    }
  }
}
