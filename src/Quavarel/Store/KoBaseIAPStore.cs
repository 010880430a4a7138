using System.Collections;
using System.Collections.Generic;
using Quavarel.Analytics;
using Quavarel.Managers;

namespace Quavarel.Store
{
    /// <summary>
    /// Base of the real-money stores. A purchase is started with <see cref="StartPurchase"/>; the store reports the
    /// transaction, which is checked by every <see cref="purchaseValidators"/> entry, and the outcome is dispatched as
    /// <see cref="PRODUCT_PURCHASE_COMPLETED"/> (product master ID, <see cref="KoPurchaseResult"/>).
    /// </summary>
    public abstract class KoBaseIAPStore : KoLoadableManager<KoBaseIAPStore>, ILoadable, IIAPStore
    {
        public const string LOG_CATEGORY = "IAP";

        /// <summary>Dispatched with the (unmodified) product master ID and the <see cref="KoPurchaseResult"/>.</summary>
        public const string PRODUCT_PURCHASE_COMPLETED = "iapProductPurchaseCompleted";

        #region Fields
        /// <summary>Invoked after every restore of the purchases.</summary>
        public IAPPurchasesRestoredCallback onPurchasesRestored;

        /// <summary>Validators a transaction must pass, in order.</summary>
        protected List<IPurchaseValidator> purchaseValidators = new List<IPurchaseValidator>();

        /// <summary>Valid transactions not yet confirmed to the store.</summary>
        protected Queue<KoPurchaseEvent> unacknowledgedProducts = new Queue<KoPurchaseEvent>();

        /// <summary>Products the player has started to buy in this session.</summary>
        protected HashSet<string> purchaseMasterIDsInProgress = new HashSet<string>();

        private LoadResponse loadResponse;
        #endregion

        #region Properties
        public bool IsInitialized { get; protected set; }
        #endregion

        #region ILoadable
        public virtual IEnumerator BeginLoad()
        {
            Initialize();

            loadResponse.loadComplete = true;
            loadResponse.success = true;
            loadResponse.message = string.Empty;
            yield break;
        }

        public virtual void ResetData()
        {
            unacknowledgedProducts.Clear();
            purchaseMasterIDsInProgress.Clear();
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }
        #endregion

        #region Store Interface
        protected virtual void Initialize()
        {
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoBaseIAPStore] Initialized with {0} purchase validators", purchaseValidators.Count));
        }

        public virtual void StartPurchase(string productMasterID)
        {
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoBaseIAPStore] Starting purchase of \"{0}\"", productMasterID));
            purchaseMasterIDsInProgress.Add(productMasterID);
        }

        public abstract void RestorePurchases(IAPPurchasesRestoredCallback callback = null);

        public virtual KoIAPDefinition GetIAPDefinition(string masterIAPID)
        {
            IList<KoIAPDefinition> definitions = GetAllIAPDefinitions();
            for (int i = 0; definitions != null && i < definitions.Count; ++i)
            {
                if (definitions[i] != null && definitions[i].masterID == masterIAPID)
                    return definitions[i];
            }
            return null;
        }

        /// <summary>The products this store sells; none unless a derived store loads them.</summary>
        public virtual IList<KoIAPDefinition> GetAllIAPDefinitions()
        {
            return new List<KoIAPDefinition>().AsReadOnly();
        }

        /// <summary>The product's price as the store shows it.</summary>
        public abstract string GetProductCost(string productMasterID);

        public abstract string StoreIDToMasterID(string productStoreID);

        /// <summary>The master ID of the product that has the ID in any store or discount group.</summary>
        public abstract string AnyStoreIDToMasterID(string productStoreID);

        public abstract string MasterIDToStoreID(string productMasterID);

        /// <summary>The master ID of the regular product that a discount group's product stands for.</summary>
        public abstract string GetUnmodifiedMasterID(string translatedMasterID);

        /// <summary>Confirms the valid transactions to the store; returns how many were confirmed.</summary>
        public abstract int AcknowledgePurchases();
        #endregion

        #region Transactions
        /// <summary>
        /// Reports the outcome of a purchase to whoever buys the product.
        /// </summary>
        protected void OnProductPurchaseCompleted(string productMasterID, KoPurchaseResult result)
        {
            string masterID = GetUnmodifiedMasterID(productMasterID) ?? productMasterID;

            purchaseMasterIDsInProgress.Remove(productMasterID);
            purchaseMasterIDsInProgress.Remove(masterID);

            KoLogger.Log(LOG_CATEGORY, string.Format("[KoBaseIAPStore] Purchase of \"{0}\" completed: {1}", masterID, PurchaseResultConstants.GetResultCodeName(result.resultCode)));
            KoEvents.DispatchEvent(PRODUCT_PURCHASE_COMPLETED, masterID, result);
        }

        /// <summary>
        /// Runs the transaction through the validators. A valid transaction is reported as successful and confirmed to the store.
        /// </summary>
        protected IEnumerator ValidateTransaction(KoPurchaseEvent purchaseEvent)
        {
            bool valid = true;
            string reason = null;

            for (int i = 0; i < purchaseValidators.Count && valid; ++i)
            {
                bool isWaiting = true;
                purchaseValidators[i].ValidateTransaction(purchaseEvent, delegate(bool successful, string why)
                {
                    valid = successful;
                    reason = why;
                    isWaiting = false;
                });

                while (isWaiting)
                {
                    yield return null;
                }
            }

            KoPurchaseResult result = new KoPurchaseResult()
            {
                transactionID = purchaseEvent.transactionID,
                receipt = purchaseEvent.unityReceiptSource
            };

            if (valid)
            {
                result.resultCode = PurchaseResultConstants.SUCCESSFUL;
                unacknowledgedProducts.Enqueue(purchaseEvent);
                KoAnalytics.LogRevenueTransaction(purchaseEvent);
                OnProductPurchaseCompleted(purchaseEvent.productMasterID, result);
                AcknowledgePurchases();
            }
            else
            {
                KoLogger.LogError(LOG_CATEGORY, string.Format("[KoBaseIAPStore] Transaction for \"{0}\" is not valid: {1}", purchaseEvent.productStoreID, reason));
                result.resultCode = PurchaseResultConstants.VALIDATION_FAILED;
                OnProductPurchaseCompleted(purchaseEvent.productMasterID, result);
            }
        }
        #endregion
    }
}
