// A boost the shop sells: a timed bonus bought for gems (CoreData.Boosts); the Dark Knight premium adds its percent to
// the combat points of a raid. Its type is what a granted boost counts as (PlayerData.IsBoostActive).
public class Boost
{
  public uint id;
  public dkprotocol.BoostType type;
  public string name;
  public string icon;
  public uint gem_cost;
  /// <summary>
  /// The suffixes give the units: seconds, and a whole percent.
  /// </summary>
  public uint duration_s;
  public uint combat_points_percent;
}
