/*
 * Integer 3D vector with component-wise arithmetic and value equality, used for simulation
 * positions in hundredths of a world unit.
 */
using System;
using UnityEngine;

public struct IntVector3 {
  public int x;
  public int y;
  public int z;

  public IntVector3(int x, int y, int z) {
    this.x = x;
    this.y = y;
    this.z = z;
  }

  public static IntVector3 Zero = new IntVector3(0,0,0);

  public int sqrMagnitude {
    get { return (x * x) + (y * y) + (z * z); }
  }

  public override string ToString() {
    return String.Format("{0},{1},{2}", x, y, z);
  }

  public Vector3 ToVector3() {
    return new Vector3((float)x, (float)y, (float)z);
  }

  /// <summary>
  /// Drops y, giving the ground-plane (x, z) pair.
  /// </summary>
  public IntVector2 XZ() {
    return new IntVector2(x, z);
  }

  /// <summary>
  /// Equality is by components, so it agrees with == and with GetHashCode.
  /// </summary>
  public override bool Equals(object obj) {
    return obj is IntVector3 ? (this == (IntVector3)obj) : base.Equals(obj); 
  }

  /// <summary>
  /// Weighted sum of components; overflow wraps in the default unchecked context, which still
  /// yields a usable hash.
  /// </summary>
  public override int GetHashCode() {
    return (100267 * x + 200201 * y + 200233 * z);
  }

  public static IntVector3 operator+(IntVector3 a, IntVector3 b) {
    return new IntVector3(a.x + b.x, a.y + b.y, a.z + b.z);
  }

  public static IntVector3 operator-(IntVector3 a, IntVector3 b) {
    return new IntVector3(a.x - b.x, a.y - b.y, a.z - b.z);
  }

  public static IntVector3 operator*(IntVector3 a, int b) {
    return new IntVector3(a.x * b, a.y * b, a.z * b);
  }

  public static IntVector3 operator*(int a, IntVector3 b) {
    return new IntVector3(a * b.x, a * b.y, a * b.z);
  }

  /// <summary>
  /// Integer division truncates toward zero per component, e.g. (-150, 0, 250) / 100 gives (-1, 0,
  /// 2).
  /// </summary>
  public static IntVector3 operator/(IntVector3 a, int b) {
    return new IntVector3(a.x / b, a.y / b, a.z / b);
  }

  public static bool operator==(IntVector3 a, IntVector3 b) {
    return a.x == b.x && a.y == b.y && a.z == b.z;
  }

  public static bool operator!=(IntVector3 a, IntVector3 b) {
    return a.x != b.x || a.y != b.y || a.z != b.z;
  }
}
