/// <summary>
/// Stone pack where quantity is a percentage of total: Amount is total * quantity / 100 in integer
/// maths, e.g. 25 of 1000 gives 250. GemCost comes from CoreData only when Amount is positive.
/// </summary>
public class ShopStoneItemData : ShopResourceItemData
{
  public ShopStoneItemData(uint quantity, uint total, CoreData coreData, string icon) :
    base(StringTables.Store["STORE_STONE_TITLE", quantity], icon)
  {
    Quantity = (int)quantity;
    Amount = total * quantity / 100;

    if (Amount > 0)
      GemCost = coreData.GetResourceCost(Amount);
    else
      GemCost = 0;
  }

  public override DungeonCubeResourceType ResourceType
  {
    get
    {
      return DungeonCubeResourceType.DCRT_STONE;
    }
  }

  public override string DisplayName
  {
    get
    {
      return Name;
    }
  }
}
