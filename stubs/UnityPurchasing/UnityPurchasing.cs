// Stand-in for Unity IAP's entry point (UnityEngine.Purchasing.UnityPurchasing): initialises on a later frame with the products the builder defines; the stand-in store declines every payment unless a test sets StandInPaymentsAccepted.
using System.Collections.Generic;
using StandIns;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>
        /// Stand-in only, for tests: when true the stand-in store takes the payment and issues a receipt that
        /// CrossPlatformValidator accepts. Nothing in the game or the start sets it: by default every purchase fails unpaid.
        /// </summary>
        public static bool StandInPaymentsAccepted { get; set; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
            {
                products.Add(new Product(definition, new ProductMetadata("$0.99", definition.id, string.Empty, "USD", 0.99m)));
            }
            Debug.Log("[Unity IAP stand-in] Initialize with " + products.Count + " products");

            StandInLoop.Later(() =>
            {
                if (products.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                }
                else
                {
                    StandInStoreController controller = new StandInStoreController(listener, new ProductCollection(products));
                    listener.OnInitialized(controller, controller);
                }
            });
        }
    }
}
