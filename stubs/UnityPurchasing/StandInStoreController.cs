// Stand-in for the store behind Unity IAP (IStoreController, IExtensionProvider, IAppleExtensions): purchases fail as PaymentDeclined unless a test set UnityPurchasing.StandInPaymentsAccepted; restoring finds nothing to restore.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using StandIns;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    internal class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        /// <summary>
        /// Receipts this store issued, by transaction ID: the only ones CrossPlatformValidator accepts.
        /// </summary>
        internal static readonly Dictionary<string, Security.IPurchaseReceipt> IssuedReceipts = new Dictionary<string, Security.IPurchaseReceipt>();

        private readonly IStoreListener listener;

        public StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            Debug.Log("[Unity IAP stand-in] InitiatePurchase " + productId);

            StandInLoop.Later(() =>
            {
                if (product == null)
                {
                    listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId, ProductType.Consumable), null), PurchaseFailureReason.ProductUnavailable);
                }
                else if (!UnityPurchasing.StandInPaymentsAccepted)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    product.transactionID = Guid.NewGuid().ToString("N");
                    string json = JsonConvert.SerializeObject(new
                    {
                        orderId = product.transactionID,
                        productId = product.definition.storeSpecificId,
                        purchaseTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
                        purchaseToken = product.transactionID,
                    });
                    string payload = JsonConvert.SerializeObject(new { json = json, signature = string.Empty });
                    product.receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = product.transactionID, Payload = payload });
                    IssuedReceipts[product.transactionID] = new Security.StandInReceipt(product.definition.storeSpecificId, product.transactionID, DateTime.Now);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            });
        }

        /// <summary>
        /// This only logs: nothing is kept as pending, so leaving out the call changes nothing in
        /// this stub. In Unity IAP, a purchase that is never confirmed is delivered to
        /// ProcessPurchase again.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("[Unity IAP stand-in] ConfirmPendingPurchase " + product.definition.id);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (this is T) ? (T)(object)this : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("[Unity IAP stand-in] RestoreTransactions: nothing to restore");
            StandInLoop.Later(() => callback(true));
        }
    }
}
