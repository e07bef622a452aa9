/*
 * An integer grid tile with component-wise arithmetic and value equality, so tiles compare by
 * content and can key hash tables. ToVector3 lays a tile on Unity's ground plane.
 */
using System;
using UnityEngine;

public struct IntVector2 {
  public int x;
  public int y;

  public IntVector2(int x, int y) {
    this.x = x;
    this.y = y;
  }

  public static readonly IntVector2 Zero = new IntVector2(0, 0);
  public static readonly IntVector2 One = new IntVector2(1, 1);
  public static readonly IntVector2 Left = new IntVector2(-1, 0);
  public static readonly IntVector2 Down = new IntVector2(0, -1);

  public override string ToString() {
    return String.Format("{0},{1}", x, y);
  }

  // Tiles lie on the ground plane: x stays x, y becomes the world z.
  public Vector3 ToVector3() {
    return new Vector3((float)x, 0f, (float)y);
  }

  public override bool Equals(object obj) {
    // A boxed IntVector2 equals this one when both components match. Any other object, including
    // null, is unequal.
    return obj is IntVector2 && this == (IntVector2)obj;
  }

  public override int GetHashCode() {
    // Equal tiles give equal hashes, because each coordinate is weighted by a fixed multiplier.
    // For example, (1,2) gives 100267 + 400402 = 500669.
    return (100267 * x + 200201 * y);
  }

  public static IntVector2 operator+(IntVector2 a, IntVector2 b) {
    return new IntVector2(a.x + b.x, a.y + b.y);
  }

  public static IntVector2 operator-(IntVector2 a, IntVector2 b) {
    return new IntVector2(a.x - b.x, a.y - b.y);
  }

  public static IntVector2 operator*(IntVector2 a, int b) {
    return new IntVector2(a.x * b, a.y * b);
  }

  public static IntVector2 operator*(int a, IntVector2 b) {
    return new IntVector2(a * b.x, a * b.y);
  }

  public static bool operator==(IntVector2 a, IntVector2 b) {
    return a.x == b.x && a.y == b.y;
  }

  public static bool operator!=(IntVector2 a, IntVector2 b) {
    return a.x != b.x || a.y != b.y;
  }
}
