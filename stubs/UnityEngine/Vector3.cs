// Stand-in for Unity's Vector3 (UnityEngine), for the console port.
using System;

namespace UnityEngine
{
  public struct Vector3
  {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
    public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
    public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
    public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
    public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

    public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

    public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

    public static Vector3 Normalize(Vector3 value)
    {
      float mag = value.magnitude;
      return mag > 1e-5f ? value / mag : zero;
    }

    // Unsigned angle in degrees between two directions.
    public static float Angle(Vector3 from, Vector3 to)
    {
      double denominator = Math.Sqrt((double)(from.x * from.x + from.y * from.y + from.z * from.z) * (to.x * to.x + to.y * to.y + to.z * to.z));
      if (denominator < 1e-15)
        return 0f;
      double dot = Math.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / denominator, -1.0, 1.0);
      return (float)(Math.Acos(dot) * 180.0 / Math.PI);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
    public static bool operator ==(Vector3 a, Vector3 b)
    {
      float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
      return dx * dx + dy * dy + dz * dz < 1e-5f * 1e-5f;
    }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

    public override bool Equals(object other) { return other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z); }
    public override int GetHashCode() { return HashCode.Combine(x, y, z); }
  }
}
