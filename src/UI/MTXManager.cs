/*
 * Keeps the catalogue products, turns them into the shop's gem items, maps sell ids to platform
 * SKUs and sends finished transactions to the server for validation. InitFulfillmentHandlers must
 * run before validation responses arrive, or OnValidatePurchaseResponse never sees them. A
 * successful response credits the gems first and then reports fulfillment to NimbleController.
 * s_products is shared: SetProducts refills it and GetProductPlatformId searches it.
 */
using System.Collections.Generic;
using dkprotocol;

// In-app purchase glue between the Nimble catalogue, the shop's gem items and the server's purchase validation.
public static class MTXManager
{
    public enum ResolutionType
    {
        Sku,
        TransactionId
    }

    private static readonly List<NimbleBridge_MTXCatalogItem> s_products = new List<NimbleBridge_MTXCatalogItem>();
    private static bool s_handlersInitialized;

    public static ResolutionType PlatformResolutionType
    {
        get { return ResolutionType.TransactionId; }
    }

    public static void InitFulfillmentHandlers()
    {
        // Subscribing twice would run the handler twice for each response and credit the gems
        // twice.
        if (s_handlersInitialized)
            return;
        s_handlersInitialized = true;
        ClientNet.OnValidatePurchaseResponseReceived += OnValidatePurchaseResponse;
    }

    public static void OpenMTXStore()
    {
        BuildUIController.OpenGemShopClicked();
    }

    public static string GetProductPlatformId(int sellId)
    {
        // The dot keeps sell id 7 from matching a SKU that ends in "17": "pack.7" matches, but
        // "pack.17" does not.
        string suffix = "." + sellId;
        foreach (NimbleBridge_MTXCatalogItem product in s_products)
        {
            if (product.GetSku() == sellId.ToString() || product.GetSku().EndsWith(suffix))
                return product.GetSku();
        }
        // With no catalogue match, the store offer's first product id is used, and failing that
        // the bare sell id as text.
        StoreData.StoreOffer offer = (GameManager.CoreData != null && GameManager.CoreData.Store != null) ? GameManager.CoreData.Store.GetOffer(sellId) : null;
        if (offer != null && offer.product_ids != null && offer.product_ids.Count > 0)
            return offer.product_ids[0];
        return sellId.ToString();
    }

    public static void SetProducts(NimbleBridge_MTXCatalogItem[] products)
    {
        s_products.Clear();
        s_products.AddRange(products);

        StoreData store = (GameManager.CoreData != null) ? GameManager.CoreData.Store : null;
        if (store == null)
            return;

        List<ShopItemData> gemItems = new List<ShopItemData>();
        for (int i = 0; i < products.Length; i++)
        {
            string sku = products[i].GetSku();
            int sellId;
            // The sell id is the text after the last dot, or the whole SKU if there is no dot; on
            // a parse failure it stays 0. The lookup by sell id is tried first, and the full SKU
            // only if that finds nothing.
            int.TryParse(sku.Substring(sku.LastIndexOf('.') + 1), out sellId);
            StoreData.StoreOffer offer = store.GetOffer(sellId) ?? store.GetOffer(sku);
            // Products with no matching store offer are left out of the shop.
            if (offer == null)
                continue;

            // Icons are numbered by position among the items added so far: the first gets
            // "icon_store_gems_01", and the sixth and every later one get "icon_store_gems_06".
            gemItems.Add(new ShopGemsItemData(
                products[i].GetPriceDecimal(),
                StringTables.Store[offer.name.ToUpper()],
                sellId,
                "icon_store_gems_0" + (System.Math.Min(gemItems.Count, 5) + 1),
                products[i].GetPriceWithCurrencyAndFormat(),
                offer.quantity,
                offer.on_sale,
                offer.sale_tag,
                offer.name == store.best_value_name,
                offer.name == store.most_popular_name,
                ShopGemsItemData.ImpOffer.ImpOffer_No));
        }

        ShopData.EnsureDataExists();
        GameManager.ShopData.SetGemItems(gemItems);
    }

    public static bool TransactionContainsReceiptData(ResolutionType type, NimbleBridge_MTXTransaction transaction)
    {
        if (transaction == null || string.IsNullOrEmpty(transaction.GetItemSku()) || string.IsNullOrEmpty(transaction.GetReceipt()))
            return false;
        // Sku resolution needs only a SKU and a receipt; TransactionId resolution also needs a
        // transaction id.
        return type == ResolutionType.Sku || !string.IsNullOrEmpty(transaction.GetTransactionId());
    }

    public static void ValidatePurchase(NimbleBridge_MTXTransaction transaction)
    {
        ValidatePurchaseRequest request = new ValidatePurchaseRequest();
        request.transaction_id = transaction.GetTransactionId();
        request.sku = transaction.GetItemSku();
        ClientNet.SendMessageToUEP(MessageType.MsgType_ValidatePurchaseRequest, request, ClientNet.Compression.None);
    }

    private static void OnValidatePurchaseResponse(ValidatePurchaseResponse response)
    {
        if (NimbleController.Instance == null)
            return;

        if (response.success)
        {
            GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems, response.gems, "purchase_gems");
            NimbleController.Instance.OnTransactionFulfillment(response.transaction_id);
        }
        else
        {
            NimbleController.Instance.OnValidatePurchaseError(response.transaction_id);
        }
    }
}
