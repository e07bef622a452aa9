// Stand-in for EA Nimble's in-app purchase component (NimbleBridge_MTX, _MTXTransaction, _MTXCatalogItem), for the console port: unpaid unless a test says to pay.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NimbleBridge_MTXCatalogItem
{
    public enum Type
    {
        CONSUMABLE,
    }

    private readonly string m_sku;
    private readonly double m_price;

    public NimbleBridge_MTXCatalogItem(string sku, double price)
    {
        m_sku = sku;
        m_price = price;
    }

    public string GetSku() { return m_sku; }
    public double GetPriceDecimal() { return m_price; }
    /// <summary>
    /// Always formats as dollars in the invariant culture, while a real catalog item gives the
    /// store's own localized price text.
    /// </summary>
    public string GetPriceWithCurrencyAndFormat() { return m_price.ToString("$0.00", System.Globalization.CultureInfo.InvariantCulture); }
}

public class NimbleBridge_MTXTransaction
{
    public enum State
    {
        WAITING_FOR_PLATFORM_RESPONSE,
        WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT,
        WAITING_FOR_GAME_TO_FINALIZE,
        COMPLETE,
    }

    private readonly string m_transactionId;
    private readonly string m_sku;
    internal State m_state = State.WAITING_FOR_PLATFORM_RESPONSE;
    internal NimbleBridge_Error m_error = NimbleBridge_Error.None;
    internal string m_receipt;

    internal NimbleBridge_MTXTransaction(string transactionId, string sku)
    {
        m_transactionId = transactionId;
        m_sku = sku;
    }

    public string GetTransactionId() { return m_transactionId; }
    public string GetItemSku() { return m_sku; }
    public State GetTransactionState() { return m_state; }
    public NimbleBridge_Error GetError() { return m_error; }
    public string GetReceipt() { return m_receipt; }
}

public class NimbleBridge_MTX
{
    public delegate void TransactionCallback(NimbleBridge_MTXTransaction transaction);

    public const int c_ERROR_NOT_PAID = 20000;
    public const int c_ERROR_UNKNOWN_SKU = 20001;
    public const int c_ERROR_UNKNOWN_TRANSACTION = 20002;
    public const int c_ERROR_WRONG_STATE = 20004;

    private static readonly NimbleBridge_MTX s_component = new NimbleBridge_MTX();
    private static readonly List<NimbleBridge_MTXCatalogItem> s_catalog = new List<NimbleBridge_MTXCatalogItem>();
    private static readonly List<NimbleBridge_MTXTransaction> s_transactions = new List<NimbleBridge_MTXTransaction>();
    private static readonly List<NimbleBridge_MTXTransaction> s_open = new List<NimbleBridge_MTXTransaction>();
    private static int s_nextTransaction = 1;

    // The store answers unpaid: a purchase fails with c_ERROR_NOT_PAID. Only a test sets this to pay.
    public static bool PayPurchases = false;
    // The items the platform store sells (filled by the start or a test from its data).
    public static List<NimbleBridge_MTXCatalogItem> Catalog { get { return s_catalog; } }
    // Every transaction started, in order; open ones are not finalized yet.
    public static List<NimbleBridge_MTXTransaction> Transactions { get { return s_transactions; } }
    public static List<NimbleBridge_MTXTransaction> OpenTransactions { get { return s_open; } }

    public static NimbleBridge_MTX GetComponent() { return s_component; }

    public void RefreshAvailableCatalogItems()
    {
        // No store is asked for the catalog. The finished notification is posted on a later frame,
        // and the list stays as it was set through Catalog.
        Engine.After(0f, () => NimbleBridge_NotificationCenter.Post("nimble.notification.mtx.refreshcatalogfinished", new Dictionary<string, object> { { "result", "1" } }));
    }

    public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems()
    {
        return s_catalog.ToArray();
    }

    public NimbleBridge_Error PurchaseItem(string sku, TransactionCallback unverifiedReceiptCallback, TransactionCallback purchaseCallback)
    {
        if (string.IsNullOrEmpty(sku) || !s_catalog.Exists(item => item.GetSku() == sku))
        {
            return new NimbleBridge_Error(c_ERROR_UNKNOWN_SKU, "Item is not in the catalog: " + sku);
        }
        var transaction = new NimbleBridge_MTXTransaction((s_nextTransaction++).ToString(), sku);
        s_transactions.Add(transaction);
        s_open.Add(transaction);
        Engine.After(0f, () => PlatformResponse(transaction, purchaseCallback));
        return NimbleBridge_Error.None;
    }

    // The platform store answers the purchase on a later frame.
    private static void PlatformResponse(NimbleBridge_MTXTransaction transaction, TransactionCallback purchaseCallback)
    {
        // No platform store is contacted. The outcome depends only on PayPurchases.
        if (PayPurchases)
        {
            // The receipt is built here as plain JSON with no store signature, unlike a receipt
            // from a real platform store.
            transaction.m_receipt = string.Format("{{\"orderId\":\"{0}\",\"productId\":\"{1}\",\"purchaseTime\":{2}}}",
                transaction.GetTransactionId(), transaction.GetItemSku(), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            transaction.m_state = NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT;
        }
        else
        {
            transaction.m_error = new NimbleBridge_Error(c_ERROR_NOT_PAID, "The purchase was not paid.");
            transaction.m_state = NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_FINALIZE;
        }
        if (purchaseCallback != null)
        {
            purchaseCallback(transaction);
        }
    }

    public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type type, TransactionCallback callback)
    {
        NimbleBridge_MTXTransaction transaction = s_open.Find(t => t.GetTransactionId() == transactionId);
        if (transaction == null)
        {
            return new NimbleBridge_Error(c_ERROR_UNKNOWN_TRANSACTION, "No open transaction " + transactionId);
        }
        if (transaction.m_state != NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT)
        {
            return new NimbleBridge_Error(c_ERROR_WRONG_STATE, "Transaction " + transactionId + " is " + transaction.m_state);
        }
        transaction.m_state = NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_FINALIZE;
        Engine.After(0f, () => { if (callback != null) callback(transaction); });
        return NimbleBridge_Error.None;
    }

    public NimbleBridge_Error FinalizeTransaction(string transactionId, TransactionCallback callback)
    {
        NimbleBridge_MTXTransaction transaction = s_open.Find(t => t.GetTransactionId() == transactionId);
        if (transaction == null)
        {
            return new NimbleBridge_Error(c_ERROR_UNKNOWN_TRANSACTION, "No open transaction " + transactionId);
        }
        transaction.m_state = NimbleBridge_MTXTransaction.State.COMPLETE;
        s_open.Remove(transaction);
        Engine.After(0f, () => { if (callback != null) callback(transaction); });
        return NimbleBridge_Error.None;
    }

    public NimbleBridge_MTXTransaction[] GetRecoveredTransactions()
    {
        // These are only the still-open transactions held in memory for this process. Nothing
        // survives a restart, unlike purchases the platform store keeps on record.
        return s_open.ToArray();
    }

    // Carries an open transaction on from where it stopped.
    public NimbleBridge_Error ResumeTransaction(string transactionId, TransactionCallback unverifiedReceiptCallback, TransactionCallback purchaseCallback,
        TransactionCallback itemGrantedCallback, TransactionCallback finalizeCallback)
    {
        NimbleBridge_MTXTransaction transaction = s_open.Find(t => t.GetTransactionId() == transactionId);
        if (transaction == null)
        {
            return new NimbleBridge_Error(c_ERROR_UNKNOWN_TRANSACTION, "No open transaction " + transactionId);
        }
        switch (transaction.m_state)
        {
            case NimbleBridge_MTXTransaction.State.WAITING_FOR_PLATFORM_RESPONSE:
                Engine.After(0f, () => PlatformResponse(transaction, purchaseCallback));
                break;
            case NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT:
                Engine.After(0f, () => { if (purchaseCallback != null) purchaseCallback(transaction); });
                break;
            default:
                TransactionCallback callback = transaction.m_error.IsNull() ? itemGrantedCallback : purchaseCallback;
                Engine.After(0f, () => { if (callback != null) callback(transaction); });
                break;
        }
        return NimbleBridge_Error.None;
    }

    // Asks the platform for purchases it still holds; they are all open transactions here, so the recovery ends at once.
    public void RestorePurchasedTransactions()
    {
        Engine.After(0f, () => NimbleBridge_NotificationCenter.Post("nimble.notification.mtx.transactionsrecovered", new Dictionary<string, object> { { "result", "1" } }));
    }
}
