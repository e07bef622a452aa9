/*
 * Store configuration of offers, each grouping product ids with a quantity, visibility and sale
 * tag, plus the names of the best value and most popular offers. Lookups take a numeric sell id or
 * a string id and return null, false or 0 when nothing matches.
 */
using System.Collections.Generic;

public class StoreData
{
  public class StoreOffer
  {
    public string name;
    public int quantity;
    public bool visible;
    public bool on_sale;
    public string sale_tag;

    public List<string> product_ids;
  };

  public string best_value_name;
  public string most_popular_name;

  public List<StoreOffer> offers;

  public StoreData.StoreOffer GetOffer(int sellId)
  {
    // A sell id of 0 means none, which lets the two-argument lookups fall back to the receipt.
    if (sellId == 0)
      return null;

    return GetOffer(sellId.ToString());
  }

  public StoreData.StoreOffer GetOffer(string id)
  {
    if (offers == null || string.IsNullOrEmpty(id))
      return null;

    for (int i = 0; i < offers.Count; ++i)
    {
      for (int j = 0; j < offers[i].product_ids.Count; ++j)
      {
        // Matches an exact id or an id ending in a dot plus the id, e.g. "42" matches "pack.42";
        // the first match in list order wins.
        if (offers[i].product_ids[j] == id || offers[i].product_ids[j].EndsWith("." + id))
          return offers[i];
      }
    }

    return null;
  }

  public bool GetIsVisible(int sellId, string rawReceipt)
  {
    StoreOffer offer = GetOffer(sellId);
    if (offer == null)
      offer = GetOffer(rawReceipt);

    return (offer != null) ? offer.visible : false;
  }

  public bool GetIsVisible(int sellId)
  {
    StoreOffer offer = GetOffer(sellId);
    return (offer != null) ? offer.visible : false;
  }

  public int GetQuantity(int sellId)
  {
    return GetQuantity(sellId.ToString());
  }

  public int GetQuantity(string id)
  {
    StoreOffer offer = GetOffer(id);
    return (offer != null) ? offer.quantity : 0;
  }

  public int GetQuantity(int sellId, string rawReceipt)
  {
    StoreOffer offer = GetOffer(sellId);
    if (offer == null)
      offer = GetOffer(rawReceipt);

    return (offer != null) ? offer.quantity : 0;
  }
}
