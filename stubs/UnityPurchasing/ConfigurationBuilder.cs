// Stand-in for Unity IAP's ConfigurationBuilder and purchasing module: collects the product definitions the game declares; on this Android build a product's store-specific ID is its "GooglePlay" ID.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        private const string StoreName = "GooglePlay";

        private ConfigurationBuilder()
        {
            products = new HashSet<ProductDefinition>();
        }

        public HashSet<ProductDefinition> products { get; private set; }

        /// <summary>
        /// The modules are ignored in this stub, and each call gives a new empty builder; Unity IAP
        /// takes the store configuration from the modules.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId = (storeIDs != null) ? storeIDs.SpecificIDForStore(StoreName, id) : id;
            products.Add(new ProductDefinition(id, storeSpecificId, type));
            return this;
        }
    }
}
