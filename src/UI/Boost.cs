// A boost the shop sells: a timed bonus bought for gems (CoreData.Boosts).
public class Boost
{
  public uint id;
  public string name;
  public string icon;
  public uint gem_cost;
  public uint duration_s;
}
