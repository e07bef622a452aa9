/// <summary>
/// Base for shop items selling a resource amount; subclasses name the resource and set Quantity and
/// Amount.
/// </summary>
public abstract class ShopResourceItemData : ShopItemData
{
  public int Quantity { get; protected set; }

  public uint Amount { get; protected set; }

  public abstract DungeonCubeResourceType ResourceType { get; }

  public ShopResourceItemData(string name, string icon) :
    base(name, icon)
  {

  }
}
