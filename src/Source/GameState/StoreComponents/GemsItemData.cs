/// <summary>
/// Abstract base for gem shop items, passing name and icon through.
/// </summary>
public abstract class GemsItemData : ShopItemData
{
  protected GemsItemData(string name, string icon) :
    base(name, icon)
  {

  }
}
