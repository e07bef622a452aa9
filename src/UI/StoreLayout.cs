// How a building or creature appears in the shop and in sorted lists.
public class StoreLayout
{
  public int display_order;
  public string icon;
}
