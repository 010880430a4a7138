using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Managers;

namespace Quavarel.Store
{
    /// <summary>
    /// Buys <see cref="KoPurchaseItem"/>s: an item priced in currencies is paid from the <see cref="SecureWallet"/>,
    /// an item priced in real money goes through the <see cref="IAPStore"/>; a bought item is given with
    /// <see cref="GiveItem"/> and the caller hears the outcome through its <see cref="PurchaseCompleteCallback"/>.
    /// Keeps (and saves) a <see cref="KoPurchaseItemContext"/> per item.
    /// </summary>
    public abstract class KoPurchaseManager : KoLoadableManager<KoPurchaseManager>, ILoadable, ISavableSystem, IEventListener
    {
        public const string LOG_CATEGORY = "Store";
        protected const string PURCHASE_ITEM_CONTEXTS = "purchaseItemContexts";

        /// <summary>
        /// Invoked at the end of every purchase attempt, whatever its outcome.
        /// </summary>
        public delegate void PurchaseCompleteCallback(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar);

        protected class PendingPurchase
        {
            public KoPurchaseItem item;
            public string purchaseLocation;
            public PurchaseCompleteCallback callback;
            public double scalar;
            public string iapID;
        }

        #region Fields
        protected Dictionary<string, KoPurchaseItemContext> purchaseItemContexts = new Dictionary<string, KoPurchaseItemContext>();
        protected List<PendingPurchase> pendingPurchases = new List<PendingPurchase>();
        protected IPurchaseInventory purchaseInventory;
        private LoadResponse loadResponse;
        #endregion

        #region Properties
        /// <summary>The real-money store.</summary>
        public abstract IIAPStore IAPStore { get; }

        /// <summary>The wallet currency costs are paid from.</summary>
        public abstract IEnumWallet SecureWallet { get; }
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
            purchaseItemContexts = new Dictionary<string, KoPurchaseItemContext>();
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }
        #endregion

        #region ISavableSystem
        public virtual void Save(KoSavingContext context)
        {
            context.SaveObject(PURCHASE_ITEM_CONTEXTS, purchaseItemContexts);
        }

        public virtual void Load(KoLoadingContext context)
        {
            purchaseItemContexts = context.LoadObject(PURCHASE_ITEM_CONTEXTS, new Dictionary<string, KoPurchaseItemContext>());
        }
        #endregion

        #region Monobehaviour methods
        protected override void Start()
        {
            base.Start();
            KoEvents.RegisterEventListener(KoBaseIAPStore.PRODUCT_PURCHASE_COMPLETED, this, OnProductPurchaseCompleted);
        }

        protected override void OnDestroy()
        {
            KoEvents.RemoveListener(this);
            base.OnDestroy();
        }
        #endregion

        #region Methods
        protected virtual void Initialize()
        {
            purchaseInventory = new KoPlayFabInventory();
        }

        /// <summary>The context of the item, made on first use.</summary>
        public KoPurchaseItemContext GetPurchaseItemContext(KoPurchaseItem item)
        {
            KoPurchaseItemContext context = null;

            if (item != null && item.ID != null)
            {
                if (!purchaseItemContexts.TryGetValue(item.ID, out context))
                {
                    context = new KoPurchaseItemContext();
                    purchaseItemContexts[item.ID] = context;
                }
            }

            return context;
        }

        /// <summary>The item's price for <paramref name="scalar"/> units of it.</summary>
        public virtual Cost GetCostAfterModifiers(KoPurchaseItem purchaseItem, double scalar = 1)
        {
            return new Cost(purchaseItem.UnmodifiedCost) * scalar;
        }

        /// <summary>True if the wallet holds every currency amount of the cost.</summary>
        public bool HasEnoughCurrency(Cost cost)
        {
            IEnumWallet wallet = SecureWallet;
            if (cost == null || cost.Currencies == null)
                return true;

            foreach (KeyValuePair<string, double> pair in cost.Currencies)
            {
                if (pair.Value > 0 && (wallet == null || wallet.GetAmount(pair.Key) < pair.Value))
                    return false;
            }

            return true;
        }

        /// <summary>The purchase item that the real-money product pays for.</summary>
        public abstract KoPurchaseItem GetItemForIAPID(string iapMasterID);

        /// <summary>True if a product bought earlier (by its ID in the store or its master ID) stands for a purchase item.</summary>
        public bool CanRestoreItemWithID(string productID)
        {
            KoBaseIAPStore store = IAPStore as KoBaseIAPStore;
            string masterID = (store != null ? store.AnyStoreIDToMasterID(productID) : null) ?? productID;
            return GetItemForIAPID(masterID) != null;
        }

        /// <summary>
        /// Gives the item's rewards: regular rewards are awarded now; repeatable ones go to the inventory,
        /// to be claimed day by day. Returns true if saved data changed.
        /// </summary>
        public virtual bool GiveItem(KoPurchaseItem item)
        {
            bool dataChanged = false;

            if (item.RewardBehaviour == KoPurchaseRewardBehaviour.RepeatableByDate)
            {
                dataChanged = KoSingletonManager<KoInventoryManager>.Get.AddItem(new RepeatableRewardByDate(item));
            }
            else
            {
                for (int i = 0; i < item.Rewards.Count; ++i)
                {
                    dataChanged |= KoSingletonManager<KoRewardManager>.Get.Award(item.Rewards[i]);
                }
            }

            return dataChanged;
        }

        /// <summary>
        /// Buys <paramref name="scalar"/> units of the item. The callback is invoked at the end, whatever the outcome.
        /// </summary>
        public virtual void PurchaseItem(KoPurchaseItem item, string purchaseLocation, PurchaseCompleteCallback callback, double scalar = 1)
        {
            if (item == null)
            {
                Complete(null, purchaseLocation, callback, scalar, new KoPurchaseResult() { resultCode = PurchaseResultConstants.INVALID_PURCHASE_ITEM });
                return;
            }

            Cost cost = GetCostAfterModifiers(item, scalar);
            KoPurchaseItemContext context = GetPurchaseItemContext(item);
            context.timesInteracted++;
            context.lastTimeInteracted = DateTime.Now;

            if (!string.IsNullOrEmpty(cost.iapID))
            {
                IIAPStore store = IAPStore;
                if (store == null || !store.IsInitialized)
                {
                    KoLogger.LogError(LOG_CATEGORY, string.Format("[KoPurchaseManager] PurchaseItem: the store is not ready to sell \"{0}\"", cost.iapID));
                    Complete(item, purchaseLocation, callback, scalar, new KoPurchaseResult() { resultCode = PurchaseResultConstants.STORE_NOT_INITIALIZED });
                    return;
                }

                pendingPurchases.Add(new PendingPurchase()
                {
                    item = item,
                    purchaseLocation = purchaseLocation,
                    callback = callback,
                    scalar = scalar,
                    iapID = cost.iapID
                });
                store.StartPurchase(cost.iapID);
            }
            else if (!HasEnoughCurrency(cost))
            {
                Complete(item, purchaseLocation, callback, scalar, new KoPurchaseResult() { resultCode = PurchaseResultConstants.NOT_ENOUGH_CURRENCY });
            }
            else
            {
                foreach (KeyValuePair<string, double> pair in cost.Currencies)
                {
                    if (pair.Value > 0)
                        SecureWallet.Subtract(pair.Key, pair.Value);
                }

                GiveItem(item);
                Complete(item, purchaseLocation, callback, scalar, new KoPurchaseResult() { resultCode = PurchaseResultConstants.SUCCESSFUL, currencySpent = cost });
            }
        }

        /// <summary>Buys the item with no purchase location.</summary>
        public void PurchaseItem(KoPurchaseItem item, PurchaseCompleteCallback callback, double scalar = 1)
        {
            PurchaseItem(item, null, callback, scalar);
        }

        /// <summary>Buys one unit of the item, with a callback that does not take the purchase location.</summary>
        public void PurchaseItem(KoPurchaseItem item, Action<KoPurchaseItem, KoPurchaseResult, double> callback)
        {
            PurchaseItem(item, null, delegate(KoPurchaseItem boughtItem, string purchaseLocation, KoPurchaseResult result, double scalar)
            {
                if (callback != null)
                    callback(boughtItem, result, scalar);
            }, 1);
        }

        /// <summary>
        /// Gives the purchase items of the products the purchase inventory holds but the player never received.
        /// </summary>
        public IEnumerator RestorePurchasesFromInventory()
        {
            if (purchaseInventory == null || !purchaseInventory.IsInitialized)
            {
                KoLogger.LogWarning(LOG_CATEGORY, "[KoPurchaseManager] RestorePurchasesFromInventory: the purchase inventory is not available");
                yield break;
            }

            IList<string> itemIDs = null;
            yield return StartCoroutine(purchaseInventory.GetUnusedPurchaseItems(delegate(IList<string> ids) { itemIDs = ids; }));

            for (int i = 0; itemIDs != null && i < itemIDs.Count; ++i)
            {
                KoBaseIAPStore store = IAPStore as KoBaseIAPStore;
                string masterID = (store != null ? store.AnyStoreIDToMasterID(itemIDs[i]) : null) ?? itemIDs[i];
                KoPurchaseItem item = GetItemForIAPID(masterID);

                if (item != null)
                {
                    KoLogger.Log(LOG_CATEGORY, string.Format("[KoPurchaseManager] Restoring \"{0}\"", item.ID));
                    GiveItem(item);
                    MarkPurchased(item);
                }
            }
        }

        protected void Complete(KoPurchaseItem item, string purchaseLocation, PurchaseCompleteCallback callback, double scalar, KoPurchaseResult result)
        {
            if (result.IsSuccessful)
                MarkPurchased(item);

            if (callback != null)
                callback(item, purchaseLocation, result, scalar);
        }

        protected void MarkPurchased(KoPurchaseItem item)
        {
            KoPurchaseItemContext context = GetPurchaseItemContext(item);
            if (context != null)
            {
                context.timesPurchased++;
                context.lastTimePurchased = DateTime.Now;
            }
        }
        #endregion

        #region Event Listeners
        /// <summary>
        /// The store reports a real-money transaction: it ends the pending purchase of that product, or,
        /// if none is pending, a paid transaction is restored.
        /// </summary>
        protected virtual void OnProductPurchaseCompleted(EventParamsInfo info)
        {
            string masterID = info.GetParameter<string>(0, null);
            KoPurchaseResult result = info.GetParameter<KoPurchaseResult>(1, null);
            if (result == null)
                return;

            PendingPurchase pending = pendingPurchases.Find(delegate(PendingPurchase p) { return p.iapID == masterID; });
            if (pending != null)
            {
                pendingPurchases.Remove(pending);

                if (result.IsSuccessful)
                    GiveItem(pending.item);

                Complete(pending.item, pending.purchaseLocation, pending.callback, pending.scalar, result);
            }
            else if (result.IsSuccessful)
            {
                KoPurchaseItem item = GetItemForIAPID(masterID);
                if (item != null)
                {
                    KoLogger.Log(LOG_CATEGORY, string.Format("[KoPurchaseManager] Restoring \"{0}\" from the store", item.ID));
                    GiveItem(item);
                    MarkPurchased(item);
                }
            }
        }
        #endregion
    }
}
