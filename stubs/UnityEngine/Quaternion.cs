// Stand-in for Unity's Quaternion (UnityEngine), for the console port.
using System;

namespace UnityEngine
{
  // Unity's convention: left-handed axes, Euler angles in degrees applied Z, then X, then Y.
  public struct Quaternion
  {
    const double c_deg2Rad = Math.PI / 180.0;

    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

    public static Quaternion Euler(float x, float y, float z)
    {
      double hx = x * c_deg2Rad * 0.5, hy = y * c_deg2Rad * 0.5, hz = z * c_deg2Rad * 0.5;
      Quaternion qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
      Quaternion qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
      Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
      return qy * qx * qz;
    }
    public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

    public static Quaternion Inverse(Quaternion q)
    {
      float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
      return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

    // The rotation whose forward (z) axis points along forward and whose up (y) axis leans towards upwards.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
      Vector3 f = Vector3.Normalize(forward);
      // A zero forward silently gives identity here; Unity also returns identity for it but logs
      // that the look rotation viewing vector is zero.
      if (f == Vector3.zero)
        return identity;
      Vector3 r = Vector3.Normalize(Cross(upwards, f));
      if (r == Vector3.zero)
        r = Vector3.Normalize(Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.up, f));
      Vector3 u = Cross(f, r);
      return FromAxes(r, u, f);
    }

    // Angles in degrees, each in [0, 360), such that Euler(angles) gives this rotation.
    public Vector3 eulerAngles
    {
      get
      {
        double m02 = 2.0 * (x * z + w * y), m12 = 2.0 * (y * z - w * x), m22 = 1.0 - 2.0 * (x * x + y * y);
        double m10 = 2.0 * (x * y + w * z), m11 = 1.0 - 2.0 * (x * x + z * z);
        double m00 = 1.0 - 2.0 * (y * y + z * z), m20 = 2.0 * (x * z - w * y);
        double ax = Math.Asin(Math.Clamp(-m12, -1.0, 1.0)), ay, az;
        if (Math.Abs(m12) < 0.9999)
        {
          ay = Math.Atan2(m02, m22);
          az = Math.Atan2(m10, m11);
        }
        else
        {
          ay = Math.Atan2(-m20, m00);
          az = 0.0;
        }
        return new Vector3(Wrap360(ax), Wrap360(ay), Wrap360(az));
      }
    }

    public static Quaternion operator *(Quaternion l, Quaternion r)
    {
      return new Quaternion(
        l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
        l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
        l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
        l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z);
    }

    // Rotates the point by the rotation.
    public static Vector3 operator *(Quaternion q, Vector3 p)
    {
      float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
      float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
      float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
      float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
      return new Vector3(
        (1f - (yy + zz)) * p.x + (xy - wz) * p.y + (xz + wy) * p.z,
        (xy + wz) * p.x + (1f - (xx + zz)) * p.y + (yz - wx) * p.z,
        (xz - wy) * p.x + (yz + wx) * p.y + (1f - (xx + yy)) * p.z);
    }

    static Vector3 Cross(Vector3 a, Vector3 b)
    {
      return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    // Quaternion of the rotation matrix whose columns are the axes r, u, f.
    static Quaternion FromAxes(Vector3 r, Vector3 u, Vector3 f)
    {
      float trace = r.x + u.y + f.z;
      if (trace > 0f)
      {
        float s = (float)Math.Sqrt(trace + 1f) * 2f;
        return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
      }
      if (r.x > u.y && r.x > f.z)
      {
        float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
        return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
      }
      if (u.y > f.z)
      {
        float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
        return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
      }
      float t = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
      return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
    }

    static float Wrap360(double radians)
    {
      double deg = radians / c_deg2Rad % 360.0;
      if (deg < 0.0)
        deg += 360.0;
      return deg >= 359.9999 || deg == 0.0 ? 0f : (float)deg;
    }
  }
}
