/*
 * Wraps the Google in-app billing plugin for one scene object. Init attaches event handlers and
 * starts billing. When billing reports support, the store is marked ready and inventory is queried
 * for the IDs listed in a Resources JSON asset. The inventory result rebuilds the product array
 * and merges in locally authored product data. PurchaseProduct remembers the requested ID so the
 * asynchronous failure handler can report it. Consumable products are consumed before the success
 * listener gets a JSON receipt, and lookups by default ID or store ID read the shared product
 * array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.Store
{
    public class Ko_StoreManager : MonoBehaviour
    {
        #region enums

        public enum ErrorCode
        {
            UNKNOWN,
            CLIENT_INVALID,
            PAYMENT_INVALID,
            PAYMENT_NOT_ALLOWED,
            USER_CANCELLED
        } // ErrorCode

        #endregion

        #region delegates

        /// <summary>
        /// Fired once per completed purchase. transactionID carries the purchase token for products
        /// reported straight away and is empty for consumed ones. The handlers here always pass
        /// isRestored as false.
        /// </summary>
        public delegate void PurchaseSuccessDelegate(string productID, string transactionID = "", string receipt = "", bool isRestored = false);

        /// <summary>
        /// The failure handler passes only ErrorCode.UNKNOWN, whatever response the billing plugin
        /// gives.
        /// </summary>
        public delegate void PurchaseFailedDelegate(string productID, ErrorCode errorCode);

        private delegate void IAP_ErrorCallback(string info, int errorCode);

        private delegate void IAP_Callback(string info);

        private delegate void InitCompleteCallback(string validProducts, string invalidProducts);

        #endregion

        #region constants

        /// <summary>
        /// Resources path, without extension, of a TextAsset holding a JSON array of store product
        /// ID strings that LoadProductIDs sends to the inventory query.
        /// </summary>
        private const string PRODUCT_IDS_NAME = "Store/googleProductionProductIDs";
        private const string PRODUCT_INFO_NAME = "Store/productInfo";
        /// <summary>
        /// Event name sent through KoEvents when billing init succeeds, right after the inventory
        /// query is issued.
        /// </summary>
        public const string STORE_PRODUCTS_REFRESHED = "storeProductsRefreshed";

        #endregion

        #region inEditorAssignedVariables

        [SerializeField]
        private string storePublicKey;

        #endregion

        #region variables

        /// <summary>
        /// Returns the internal array itself, not a copy. The inventory handler and MergeProducts
        /// replace the array rather than edit it, so a reference held by a caller goes stale.
        /// </summary>
        public StoreProduct[] Products
        {
            get
            {
                return products;
            }
        }

        /// <summary>
        /// ID of the purchase in flight, set by PurchaseProduct and reset to empty once a consume,
        /// success or failure handler resolves it. The failure handler reports this value because
        /// the plugin's failure event carries no product ID.
        /// </summary>
        private string currentProduct;

        /// <summary>
        /// Set after the first inventory query and never cleared, so later Init or reconnect calls
        /// do not query again.
        /// </summary>
        private bool hasLoadedProductIDs;

        #endregion

        #region singleton

        /// <summary>
        /// Assigned in Awake to whichever instance woke last, and null before any has.
        /// </summary>
        static Ko_StoreManager instance;
        public static Ko_StoreManager Instance
        {
            get { return instance; }
        } // Instance
        #endregion

        #region delegates

        /// <summary>
        /// Invoked from the billing event handlers with the store product ID from the purchase, not
        /// the default ID.
        /// </summary>
        public PurchaseSuccessDelegate purchaseSuccessListener;
        public PurchaseFailedDelegate purchaseFailureListener;

        #endregion

        #region fields

        public bool InitCompleted { get { return initCompleted; } }
        private bool initCompleted;

        /// <summary>
        /// True only when billing init succeeded and at least one product is known, whether it came
        /// from the store or from merged local data.
        /// </summary>
        public bool IsConnected { get { return initCompleted && products != null && products.Length > 0; } }

        private StoreProduct[] products;
        private string[] invalidProductIDs;

        #endregion

        #region methods

        /// <summary>
        /// Starts with empty arrays so lookups and the Products loop work before any inventory
        /// arrives. Unity applies serialized Inspector values such as storePublicKey after this
        /// runs.
        /// </summary>
        public Ko_StoreManager()
        {
            products = new StoreProduct[0];
            invalidProductIDs = new string[0];

            storePublicKey = string.Empty;
            currentProduct = string.Empty;
        }

        /// <summary>
        /// PlatformSpecificInit must run first so the handlers are attached before billing starts.
        /// LoadProductIDs does nothing here unless init already completed, so the query normally
        /// comes from InitSuccessCallback.
        /// </summary>
        public void Init()
        {
            Debug.Log("CALLING PLATFORM SPECIFIC INIT");
            PlatformSpecificInit();
            LoadProductIDs();
        }

        /// <summary>
        /// Re-runs the init sequence only while IsConnected is false, for example when billing
        /// never reported support or no products are known.
        /// </summary>
        public void ReconnectIfNotConnected()
        {
            if (!IsConnected)
            {
                KoLogger.Log("Attempting to reconnect to the store");
                PlatformSpecificInit();
                LoadProductIDs();
            }
        }

        /// <summary>
        /// The failure handler looks this stored ID up with GetProductByExternalID, so it is
        /// matched against store IDs, not default IDs.
        /// </summary>
        public void PurchaseProduct(string productID)
        {
            currentProduct = productID;
            GoogleIAB.purchaseProduct(productID);
        }

        public void RestorePurchases()
        {
        }

        /// <summary>
        /// Linear search on defaultID only. Returns null for null, empty or unmatched input, and
        /// the first match if default IDs repeat.
        /// </summary>
        public StoreProduct GetProduct(string defaultProductID)
        {
            StoreProduct selectedProduct = null;
            if (!string.IsNullOrEmpty(defaultProductID))
            {
                for (int i = 0; i < this.products.Length; i++)
                {
                    var product = this.products[i];
                    if (product != null && product.defaultID == defaultProductID)
                    {
                        selectedProduct = this.products[i];
                        break;
                    }
                }
            }
            return selectedProduct;
        }

        /// <summary>
        /// Maps a default ID to the store-facing ID through GetProduct. For example, a product with
        /// defaultID "a" and androidID "b" gives "b". It returns the literal strings "null" for
        /// empty input and "unknown" when nothing matches, never a null reference.
        /// </summary>
        public string GetAppropriateProductID(string productID)
        {
            if (string.IsNullOrEmpty(productID))
            {
                Debug.LogError("Null product ID");
                return "null";
            }

            StoreProduct currentProduct = this.GetProduct(productID);
            if (currentProduct != null)
            {
                Debug.Log("Getting appropriate ID for " + productID + " as " + currentProduct.ID);
                return currentProduct.ID;
            }
            Debug.LogError("Can not find product with ID of " + productID);
            return "unknown";
        }

        /// <summary>
        /// Matches the ID property, which is androidID when set and defaultID otherwise. It logs
        /// and returns null when nothing matches.
        /// </summary>
        public StoreProduct GetProductByExternalID(string externalProductID)
        {
            StoreProduct productFound = null;
            foreach (var p in products)
            {
                if (p != null && p.ID == externalProductID)
                {
                    productFound = p;
                    break;
                }
            }
            if (productFound == null)
            {
                Debug.Log("Unable to find product with internal id: " + externalProductID);
            }

            return productFound;
        }

        /// <summary>
        /// Keys both lists by ID so that a store product and its local entry collapse into one.
        /// Example: the store reports ID "b" (defaultID "b") and local data has androidID "b" with
        /// defaultID "a". The result keeps the store's price and name, but its defaultID becomes
        /// "a", so GetProduct("a") finds it. Later duplicates within either list replace earlier
        /// ones.
        /// </summary>
        protected void MergeProducts(StoreProduct[] newProducts, bool overwrite = false)
        {
            Dictionary<string, StoreProduct> list = new Dictionary<string, StoreProduct>();

            // Populate with existing values
            if (this.products != null)
            {
                for (int i = 0; i < this.products.Length; ++i)
                {
                    var p = this.products[i];
                    if (p != null)
                    {
                        list[p.ID] = p;
                        Debug.LogFormat("[StoreManager] Pulled from store product: {0}, {1} (default: {2}, iOS: {3}, android: {4}, web: {5})", p.ID, p.price, p.defaultID, p.iOSID, p.androidID, p.webID);
                    }
                }
            }

            // Populate with incoming values
            if (newProducts != null)
            {
                for (int i = 0; i < newProducts.Length; ++i)
                {
                    var p = newProducts[i];
                    if (p != null)
                    {
                        Debug.LogFormat("[StoreManager] Pulled from data product: {0}, {1}", p.ID, p.price);
                        // With overwrite true, the incoming product replaces the existing one
                        // whole. A new ID is always added.
                        if (!list.ContainsKey(p.ID) || overwrite)
                        {
                            list[p.ID] = p;
                            Debug.LogFormat("[StoreManager] USED PRODUCT");
                        }
                        else
                        {
                            Debug.LogFormat("[StoreManager] Replacing default product id: {0}, {1}", list[p.ID].defaultID, p.defaultID);
                            // Only defaultID is copied. Every other field of the existing product,
                            // including consumable, price and items, stays as it was.
                            list[p.ID].defaultID = p.defaultID;
                        }
                    }
                }
            }

            // Extract values back out into an array
            this.products = new StoreProduct[list.Count];
            // Array order follows the dictionary's enumeration, not either input order.
            list.Values.CopyTo(this.products, 0);
        }

        #endregion

        #region private methods

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Handlers must be attached before GoogleIAB.init, because the init outcome arrives
        /// through billingSupportedEvent or billingNotSupportedEvent.
        /// </summary>
        private void PlatformSpecificInit()
        {
            SetCallbacks();
            GoogleIAB.enableLogging(true);
            GoogleIAB.init(storePublicKey);
        }

        /// <summary>
        /// Loads the locally authored entries from the StaticData/IAP JSON list and merges them
        /// without overwrite. Store-reported products keep their own data and gain the local
        /// defaultID. Local entries with no matching store ID are added whole, using priceMobile as
        /// the price.
        /// </summary>
        private void GetProductInfo()
        {
            var pd = KoAssetLoader.LoadJSONList<Ko_StoreProductData>("StaticData/IAP", true);
            StoreProduct[] list = new StoreProduct[pd.Count];
            for (int i = 0; i < pd.Count; i++)
            {
                list[i] = pd[i].AsStoreProduct();
                UnityEngine.Debug.LogFormat("[StoreManager] Getting {0} from resources", pd[i].defaultID);
            }
            MergeProducts(list, false);
        }

        private void SetCallbacks()
        {
            GoogleIABManager.billingSupportedEvent += InitSuccessCallback;
            GoogleIABManager.billingNotSupportedEvent += InitFailedCallback;
            GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededCallback;
            GoogleIABManager.purchaseFailedEvent += PurchaseFailedCallback;
            GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededCallback;
            GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedCallback;
            GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededCallback;
            GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedCallback;
        }

        /// <summary>
        /// Runs only after init succeeded and only once. The local named products holds the JSON
        /// text and hides the field of the same name. The answer arrives through the inventory
        /// succeeded or failed events.
        /// </summary>
        private void LoadProductIDs()
        {
            if (initCompleted && !hasLoadedProductIDs)
            {
                var productIDList = Resources.Load(PRODUCT_IDS_NAME) as TextAsset;
                string products = productIDList.text;
                string[] IDs = JsonConvert.DeserializeObject<string[]>(products);
                GoogleIAB.queryInventory(IDs);
                hasLoadedProductIDs = true;
            }
        }

        /// <summary>
        /// initCompleted must be set before LoadProductIDs, whose guard would otherwise skip the
        /// query.
        /// </summary>
        private void InitSuccessCallback()
        {
            initCompleted = true;
            LoadProductIDs();

            KoEvents.DispatchEvent(STORE_PRODUCTS_REFRESHED);
        }

        private void InitFailedCallback(string error)
        {
            Debug.LogError("Init Error: " + error);
        }

        /// <summary>
        /// Final step for a consumable. The receipt is the purchase's original JSON and signature
        /// serialised as an AndroidReceiptInfo object, and the transaction ID passed on is empty.
        /// </summary>
        private void ConsumePurchaseSucceededCallback(GooglePurchase purchase)
        {
            AndroidReceiptInfo info = new AndroidReceiptInfo() { receiptJSON = purchase.originalJson, signature = purchase.signature };
            Debug.Log("Consume purchase succeded:\n" + purchase.productId + "\n" + purchase.originalJson + "\n" + purchase.developerPayload);
            string receipt = JsonConvert.SerializeObject(info);
            currentProduct = string.Empty;
            purchaseSuccessListener(purchase.productId, string.Empty /* iAP only */, receipt, false);
        }

        /// <summary>
        /// Clears the pending ID but calls neither listener, so a failed consume shows up only in
        /// the log.
        /// </summary>
        private void ConsumePurchaseFailedCallback(string errorMessage)
        {
            Debug.LogError("Error consume purchase: " + errorMessage);
            currentProduct = string.Empty;
        }

        /// <summary>
        /// A product found locally and marked consumable is consumed first, and success is reported
        /// later from ConsumePurchaseSucceededCallback. Unknown and non-consumable products report
        /// success here with the purchase token. The inventory handler also replays owned purchases
        /// through this method.
        /// </summary>
        private void PurchaseSucceededCallback(GooglePurchase purchase)
        {
            string extID = purchase.productId;
            Debug.Log("Purchase succeeded - google id: " + purchase.productId);
            StoreProduct product = GetProductByExternalID(extID);
            if (product != null && product.consumable)
            {
                Debug.Log("consuming product");
                GoogleIAB.consumeProduct(extID);
            }
            else
            {
                AndroidReceiptInfo info = new AndroidReceiptInfo() { receiptJSON = purchase.originalJson, signature = purchase.signature };
                Debug.Log("Purchase succeded:\n" + purchase.productId + "\n" + purchase.originalJson + "\n" + purchase.developerPayload);
                string receipt = JsonConvert.SerializeObject(info);
                currentProduct = string.Empty;
                purchaseSuccessListener(purchase.productId, purchase.purchaseToken, receipt, false);
            }
        }

        private void PurchaseFailedCallback(string message, int response)
        {
            // ITEM_ALREADY_OWNED overlaying invalid consumable product, deeming it as already owned
            // try to consume if it's a thing
            if (response == 7)
            {
                StoreProduct product = GetProductByExternalID(currentProduct);
                if (product != null && product.consumable)
                {
                    GoogleIAB.consumeProduct(currentProduct);
                }
            }
            Debug.Log("PURCHASE FAILED WITH MESSAGE: " + message + ", AND RESPONSE: " + response);
            // Reports UNKNOWN for every response and uses the ID stored by PurchaseProduct. For an
            // owned consumable, the consume started above can later also reach the success
            // listener through ConsumePurchaseSucceededCallback.
            purchaseFailureListener(currentProduct, ErrorCode.UNKNOWN);
            currentProduct = string.Empty;
        }

        /// <summary>
        /// Replaces products with one entry per SKU detail, then merges local data, then replays
        /// each owned purchase. Unconsumed consumables are therefore consumed, and owned
        /// non-consumables are reported to the success listener again.
        /// </summary>
        private void QueryInventorySucceededCallback(List<GooglePurchase> purchases, List<GoogleSkuInfo> productDetails)
        {
            products = new StoreProduct[productDetails.Count];
            for (int i = 0; i < productDetails.Count; i++)
            {
                Debug.Log(productDetails[i].ToString());
                products[i] = new StoreProduct(productDetails[i]);
            }

            // Update product information
            GetProductInfo();

            for (int i = 0; i < products.Length; i++)
            {
                Debug.Log(products[i].ToString());
            }

            // Try to consume purchases, just in case some didn't get consumed
            for (int i = 0; i < purchases.Count; i++)
            {
                PurchaseSucceededCallback(purchases[i]);
            }
        }

        private void QueryInventoryFailedCallback(string error)
        {
        }

        public void FinishTransaction(string transactionID)
        {

        }

        #endregion
    } // Ko_StoreManager

    /// <summary>
    /// Shape of the receipt string given to the success listener. Newtonsoft writes it as an object
    /// with receiptJSON and signature members.
    /// </summary>
    public class AndroidReceiptInfo
    {
        public string receiptJSON;
        public string signature;
    }
} // Quavarel.Store
