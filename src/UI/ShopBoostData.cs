// A shop item for a boost, priced in gems.
public class ShopBoostData : ShopItemData
{
  public Boost Boost { get; private set; }

  public ShopBoostData(Boost boost) : base(boost.name, boost.icon)
  {
    Boost = boost;
    GemCost = boost.gem_cost;
  }
}
