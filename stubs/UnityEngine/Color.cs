// Stand-in for Unity's Color (UnityEngine), for the console port.
using System;

namespace UnityEngine
{
  // RGBA with float components in 0..1.
  public struct Color
  {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }

    public static Color Lerp(Color from, Color to, float t)
    {
      t = Mathf.Clamp(t, 0f, 1f);
      return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }

    public static bool operator ==(Color l, Color r)
    {
      float dr = l.r - r.r, dg = l.g - r.g, db = l.b - r.b, da = l.a - r.a;
      return dr * dr + dg * dg + db * db + da * da < 1e-5f * 1e-5f;
    }
    public static bool operator !=(Color l, Color r) { return !(l == r); }

    public override bool Equals(object other) { return other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a); }
    public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
  }
}
