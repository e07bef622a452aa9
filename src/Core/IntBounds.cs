// An axis-aligned box on the integer grid: min corner and size (max is exclusive).
public struct IntBounds {
  public IntVector2 min;
  public IntVector2 size;

  public IntBounds(IntVector2 min, IntVector2 size) {
    this.min = min;
    this.size = size;
  }

  public IntVector2 max { get { return min + size; } }

  public static IntBounds FromCenter(IntVector2 center, IntVector2 size) {
    return new IntBounds(new IntVector2(center.x - size.x / 2, center.y - size.y / 2), size);
  }
}
