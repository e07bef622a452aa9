/// <summary>
/// Gem pack offered in the shop, holding its price, sell id, sale flags and whether a free imp
/// comes with it. The first constructor takes a priced product. The second chains to it with price
/// 0, sell id 0 and an empty localized price, and keeps a raw receipt instead. Because of that sell
/// id of 0, the StoreData lookups that take both a sell id and a receipt skip the id and search by
/// receipt. Values are fixed after construction except the public m_localizedPrice field, and
/// DisplayName returns the name unchanged.
/// </summary>
public class ShopGemsItemData : GemsItemData
{
  private double m_price;
  private int m_sellId;
  private string m_rawReceipt;
  public string m_localizedPrice = string.Empty;

  public override string DisplayName
  {
    get
    {
      return m_name;
    }
  }

  public double Price
  {
    get
    {
      return m_price;
    }
  }

  public int SellId
  {
    get
    {
      return m_sellId;
    }
  }

  public string RawReceipt
  {
    get
    {
      return m_rawReceipt;
    }
  }

  public int Quantity { get; private set; }
  public bool OnSale { get; private set; }
  public string SaleTag { get; private set; }
  public ImpOffer FreeImp { get; private set; }

  private bool m_bestValue;
  private bool m_mostPopular;

  public ShopGemsItemData(
    double price,
    string name,
    int sellId,
    string icon,
    string localizedPrice,
    int quantity,
    bool onSale,
    string saleTag,
    bool bestValue,
    bool mostPopular,
    ImpOffer freeImp) :
    base(name, icon)
  {
    m_price = price;
    m_sellId = sellId;
    m_localizedPrice = localizedPrice;
    Quantity = quantity;
    OnSale = onSale;
    SaleTag = saleTag;
    m_bestValue = bestValue;
    m_mostPopular = mostPopular;
    FreeImp = freeImp;
  }

  public ShopGemsItemData(
    string name,
    string rawReceipt,
    string icon,
    int quantity,
    bool onSale,
    string saleTag,
    bool bestValue,
    bool mostPopular,
    ImpOffer freeImp) :
    this(0, name, 0, icon, string.Empty, quantity, onSale, saleTag, bestValue,
    mostPopular, freeImp)
  {
    m_rawReceipt = rawReceipt;
  }

  public enum ImpOffer
  {
    ImpOffer_No = 0,
    ImpOffer_Yes = 1
  }

  public bool bestValue
  {
    get
    {
      return m_bestValue;
    }
  }

  public bool mostPopular
  {
    get
    {
      return m_mostPopular;
    }
  }
}
