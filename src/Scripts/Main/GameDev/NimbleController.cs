using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NimbleController : MonoSingleton<NimbleController>
{
    public float UpdateRateS = 0.1f;

    private float m_updateTimer;

    public static bool NeedMtxResolutionCheck = false;

    public NimbleBridge_Tracking Tracking
    {
        get { return NimbleBridge_Tracking.GetComponent(); }
    }

    public static bool IsNimbleInitalized()
    {
        return string.IsNullOrEmpty(s_EADeviceID) == false && s_EAMobileID != 0;
    }

    public static string GetDeviceID()
    {
        return s_EADeviceID;
    }

    public static long GetMobileID()
    {
        return s_EAMobileID;
    }

    protected override void SingletonAwake()
    {}

    private void Awake()
    {
        // This needs to still use "if" even though SingletonAwake is being
        // used. Singletons aren't initialized until they're referenced,
        // so it doesn't help here.
        if (this != Instance)
        {
            gameObject.SetActive(false);
            return;
        }

        s_cachedBundleId = GetBundleId();

        MTXManager.InitFulfillmentHandlers();
        MTXResolutionCache.Init();
        DontDestroyOnLoad(gameObject);
    }
    private void UpdateSynergyData()
    {
        s_EADeviceID = NimbleBridge_SynergyEnvironment.GetComponent().GetEADeviceId();
        
        if (!long.TryParse(NimbleBridge_SynergyEnvironment.GetComponent().GetSynergyId(), out s_EAMobileID))
        {
            s_EAMobileID = 0;
        }
   }


    // Use this for initialization
    private void Start()
    {
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            if (m_mtxCatalogRefreshListener != null)
            {
                NimbleBridge_NotificationCenter.UnregisterListener(m_mtxCatalogRefreshListener);
                m_mtxCatalogRefreshListener = null;
            }

            if (m_mtxTransactionsRecoveredListener != null)
            {
                NimbleBridge_NotificationCenter.UnregisterListener(m_mtxTransactionsRecoveredListener);
                m_mtxTransactionsRecoveredListener = null;
            }

            if (m_synergyEnvListener != null)
            {
                NimbleBridge_NotificationCenter.UnregisterListener(m_synergyEnvListener);
                m_synergyEnvListener = null;
            }
        }

    }

    #region Synergy Environment
    private static string s_EADeviceID = string.Empty;
    private static long s_EAMobileID = 0;
    private NimbleBridge_NotificationListener m_synergyEnvListener;

    public void CheckAndInitiateSynergyEnvironmentUpdate()
    {
        // Register for notifications with the callback
        // The callback will let us know when the EA device ID and Synergy ID become available.
        if (m_synergyEnvListener == null)
        {
            m_synergyEnvListener = new NimbleBridge_NotificationListener(OnNimbleSynergyEnvNotification);
            NimbleBridge_NotificationCenter.RegisterListener("nimble.environment.notification.startup_requests_finished", m_synergyEnvListener);
            NimbleBridge_NotificationCenter.RegisterListener("nimble.environment.notification.app_version_check_finished", m_synergyEnvListener);
        }

        // IsDataAvailable checks whether we already have the data, and also causes an update to initiate .
        if (NimbleBridge_SynergyEnvironment.GetComponent().IsDataAvailable())
        {
            UpdateSynergyData();
        }
        else if ( NimbleBridge_SynergyEnvironment.GetComponent().IsUpdateInProgress() == false)
        {
            NimbleBridge_SynergyEnvironment.GetComponent().CheckAndInitiateSynergyEnvironmentUpdate();
        }
    }

    // This callback is called when a notification we have registered for is received. We register for notifications
    // above when we call the C# API function. 
    private void OnNimbleSynergyEnvNotification(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
    {
        // userData isn't currently used, but we should still check it for safety.

        if (name == "nimble.environment.notification.startup_requests_finished")
        {
            UpdateSynergyData();
        }
        else if (name == "nimble.environment.notification.app_version_check_finished")
        {
        }
    }
    #endregion

    #region MTX
    private NimbleBridge_NotificationListener m_mtxCatalogRefreshListener;
    private NimbleBridge_NotificationListener m_mtxTransactionsRecoveredListener;
    private bool m_refreshAvailableCatalogItemsInProgress = false;
    private static bool s_transactionsResumingInProgress = false;
    private static bool s_transactionInProgress = false;

    public void RefreshAvailableCatalogItems()
    {
        // don't bother checking if an update is in progress
        if (m_refreshAvailableCatalogItemsInProgress)
        {
            return;
        }

        if (m_mtxCatalogRefreshListener == null)
        {
            m_mtxCatalogRefreshListener = new NimbleBridge_NotificationListener(OnMTXCatalogRefreshed);
            NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.refreshcatalogfinished", m_mtxCatalogRefreshListener);
        }

        m_refreshAvailableCatalogItemsInProgress = true;
        NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();
    }

    public bool PurchaseItem(int sellID)
    {
        // Here we only care about SteamWorks purchases because other platforms
        // don't need to safeguard external flows.  SteamWorks purchases require
        // a user to initiate a purchase through the Steam client, and that client
        // can be minimized or stopped if we allow they player to make a new purchase
        // or one of our own GOM engines to start up.
        if (!MTXResolutionCache.AllowNewPurchase())
        {
            return false;
        }

        MTXResolutionCache.SetPurchasePending();
        TransactionInProgress = true;


        NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().PurchaseItem(
            MTXManager.GetProductPlatformId(sellID),
            OnUnverifiedReceiptReceived,
            OnPurchaseComplete);
        if ((error != null) && (!error.IsNull()))
        {
            MTXResolutionCache.ClearPurchasePending();
            TransactionInProgress = false;
            string errorText = string.Format(" [{0}][{1}]", error.GetCode(), error.GetReason());
            StartCoroutine(ShowUnknownErrorDialog(errorText));
        }

        return true;
    }

    // we need to eliminate android.test.purchased item, as that is used internally by Nimble, and is not available in catalog
    public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems()
    {
        NimbleBridge_MTXCatalogItem[] items = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();

        items = RemoveAndroidTestPurchases(items);

        return items;
    }

    NimbleBridge_MTXCatalogItem[] RemoveAndroidTestPurchases(NimbleBridge_MTXCatalogItem[] items)
    {
        ArrayList list = new ArrayList();

        foreach (NimbleBridge_MTXCatalogItem item in items)
        {
            if (item.GetSku().StartsWith("android.test") == false)
            {
                list.Add(item);
            }
        }

        return (NimbleBridge_MTXCatalogItem[])list.ToArray(typeof(NimbleBridge_MTXCatalogItem));
    }

    private void UpdateItems()
    {
        MTXManager.SetProducts(GetAvailableCatalogItems());
    }

    private void OnPurchaseComplete(NimbleBridge_MTXTransaction transaction)
    {
        bool grantTransaction = true;
        if(transaction.GetError().IsNull() == false)
        {
            uint errorCode = (uint)transaction.GetError().GetCode();
            uint causeErrorCode = 0;

            Mythic.Debug.LogRelease("Nimble transaction error {0} - {1}", transaction.GetError().GetCode(), transaction.GetError().GetReason());
            NimbleBridge_Error cause = transaction.GetError().GetCause();
            if( (cause != null) && (cause.IsNull() == false) )
            {
                causeErrorCode = (uint)cause.GetCode();
            }

            // if the user cancelled the transaction, no need to show an error
            if (errorCode == 20003)
            {
                grantTransaction = false;
                StartCoroutine(ShowCancelDialog(errorCode, causeErrorCode));
            }
            else
            {
                string errorText = string.Format(" [{0}] [{1}]", errorCode, causeErrorCode);
                StartCoroutine(ShowUnknownErrorDialog(errorText));
            }
        }

        if (MTXManager.TransactionContainsReceiptData(MTXManager.PlatformResolutionType, transaction) == false)
        {
            grantTransaction = false;

            // finalize this transaction, as it may contain a refund or something
            NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), FinalizeCallback);
        }

        if (grantTransaction)
        {
            GrantTransaction(transaction);
        }

        MTXResolutionCache.ClearPurchasePending();
    }

    private IEnumerator ShowUnknownErrorDialog(string errorInfo)
    {
        // wait one frame so that we don't cause any issues if the panel is currently closing (which might cause us to show the
        // buy gold screen and then close it down immediately afterwards).
        yield return new WaitForEndOfFrame();

        // If this is called in a unit test where there is no dialog window, don't instantiate it or you'll risk crashing the
        // unit test runner.
        if (MonoSingleton<DialogWindow>.Instance != null)
        {
            DialogWindow.ShowModal
            (
                StringTables.Ui["DIALOG_PURCHASE_UNKNOWN_ERROR_TITLE"],
                StringTables.Ui["DIALOG_PURCHASE_UNKNOWN_ERROR_TEXT"] + errorInfo
                , new DialogWindow.DialogButtonParams(StringTables.Ui["DIALOG_YES"]),
                false
            );
        }
    }

    private void OnUnverifiedReceiptReceived(NimbleBridge_MTXTransaction transaction)
    {
        StartCoroutine(ShowUnknownErrorDialog(string.Format("Unverified Receipt [{0}]", transaction.GetItemSku())));
    }

    private IEnumerator ShowCancelDialog(uint errorCode, uint causeErrorCode)
    {
        // wait one frame so that we don't cause any issues if the panel is currently closing (which might cause us to show the
        // buy gold screen and then close it down immediately afterwards).
        yield return new WaitForEndOfFrame();

        // If this is called in a unit test where there is no dialog window, don't instantiate it or you'll risk crashing the
        // unit test runner.
        if (MonoSingleton<DialogWindow>.Instance != null)
        {
            DialogWindow.ShowPurchaseCanceledPrompt(errorCode, causeErrorCode);
        }
    }

    private void GrantTransaction(NimbleBridge_MTXTransaction transaction)
    {
        MTXManager.ValidatePurchase(transaction);
    }

    public void OnTransactionFulfillment(string transactionID)
    {
        // note that this only handles consumable items at this point
        NimbleBridge_MTXCatalogItem.Type type = NimbleBridge_MTXCatalogItem.Type.CONSUMABLE;
        NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ItemGranted(transactionID, type, ItemGrantedCallback);
        if ((error != null) && (error.IsNull() == false))
        {
            // if itemGranted fails, we needt to finalize the transaction
            NimbleBridge_MTX.GetComponent().FinalizeTransaction(transactionID, FinalizeCallback);

            string errorText = string.Format(" [{0}][{1}]", error.GetCode(), error.GetReason());
            StartCoroutine(ShowUnknownErrorDialog(errorText));
        }
    }

    public void OnValidatePurchaseError(string transactionID)
    {
        NimbleBridge_MTX.GetComponent().FinalizeTransaction(transactionID, FinalizeCallback);
    }

    private void ItemGrantedCallback(NimbleBridge_MTXTransaction transaction)
    {
        NimbleBridge_MTX.GetComponent().FinalizeTransaction(transaction.GetTransactionId(), FinalizeCallback);
    }
    private void FinalizeCallback(NimbleBridge_MTXTransaction transaction)
    {
        TransactionInProgress = false;
    }

    public void ResumeTransactions()
    {
        // create the recovery finished callback one time
        if (m_mtxTransactionsRecoveredListener == null)
        {
            m_mtxTransactionsRecoveredListener = new NimbleBridge_NotificationListener(OnMTXTransactionsRecovered);
            NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.transactionsrecovered", m_mtxTransactionsRecoveredListener);
        }

        // dive right in
        StartCoroutine(ResumeTransactionsOneAtTime());
    }

    private static bool TransactionInProgress
    {
        get { return s_transactionInProgress; }
        set { s_transactionInProgress = value; }
    }

    IEnumerator ResumeTransactionsOneAtTime()
    {
        if (s_transactionsResumingInProgress)
        {
            yield break;
        }
        s_transactionsResumingInProgress = true;

        bool needToRestorePurchasedTransactions = false;

        NimbleBridge_MTXTransaction[] transactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();
        foreach (NimbleBridge_MTXTransaction transaction in transactions)
        {
            // start the transaction resumption sequence
            while (TransactionInProgress)
            {
                yield return new WaitForSeconds(1.0f);
            }
            TransactionInProgress = true;

            if (transaction.GetTransactionState() == NimbleBridge_MTXTransaction.State.WAITING_FOR_PLATFORM_RESPONSE)
            {
                needToRestorePurchasedTransactions = true;
            }

            NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ResumeTransaction(transaction.GetTransactionId(),
                OnUnverifiedReceiptReceived,
                OnPurchaseComplete,
                ItemGrantedCallback,
                FinalizeCallback);

            if (error.IsNull() == false)
            {
                // couldn't start this transaction, so move on to the next one
                TransactionInProgress = false;
            }
        }

        // now restore any still in-process transactions and give us the ability to restart them if we need to
        s_transactionsResumingInProgress = false;

        if (needToRestorePurchasedTransactions && !SocialController.isDeviceAmazon())
        {
            while (TransactionInProgress)
            {
                yield return new WaitForSeconds(1.0f);
            }

            NimbleBridge_MTX.GetComponent().RestorePurchasedTransactions();
        }
    }

    // This callback is called when transactions are finished being recovered. We must register for notifications
    // above BEFORE we call the request function, so we don't miss the notification.
    private void OnMTXTransactionsRecovered(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
    {
        // the userData will contain the result of the update as to whether there were errors. 
        // we don't use Dictionary results from NimbleBridge so we don't really bother checking it first. Fortunately, this 
        // particular one has a result of 1. Would need to start throwing/checking exceptions and test if this is important.
        if (name == "nimble.notification.mtx.transactionsrecovered")
        {
            ResumeTransactions();
            return;
        }
    }

    // This callback is called when the catalog refresh is completed. We must register for notifications
    // above BEFORE we call the request function, so we don't miss the notification. NimbleBridge should
    // hold them until the first NimbleBridge_NotificationListener is created apparently.
    private void OnMTXCatalogRefreshed(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
    {
        // the userData will contain the result of the update as to whether there were errors. 
        // we don't use Dictionary results from NimbleBridge so we don't really bother checking it first. Fortunately, this 
        // particular one has a result of 1. Would need to start throwing/checking exceptions and test if this is important.
        if (name == "nimble.notification.mtx.refreshcatalogfinished")
        {
            m_refreshAvailableCatalogItemsInProgress = false;
            if (userData != null)
            {
                string result = (string)userData["result"];
                bool success = result == "1";

                if (success)
                {
                    UpdateItems();
                } 
            } 
        }
    }
    #endregion

    void Update()
    {
        m_updateTimer -= Time.deltaTime;
        if (m_updateTimer > 0) { return; }

        m_updateTimer += UpdateRateS;

        if (NeedMtxResolutionCheck)
        {
            MTXResolutionCache.CheckResolutions();
            NeedMtxResolutionCheck = false;
        }
    }

    private static string s_cachedBundleId;
    public static string GetBundleId()
    {
        if (s_cachedBundleId != null)
        {
            return s_cachedBundleId;
        }
        // we run this from EAEnvironment and stuff that has to load very quickly, but this call can take time.
        // Avoid by specifying the value ahead of time.
        return NimbleBridge_ApplicationEnvironment.GetComponent().GetApplicationBundleId();
    }

    public void SetTrackingEnable(bool enable)
    {
        NimbleBridge_Tracking.GetComponent().SetEnabled(enable);
    }
}
