// Stand-in for Unity IAP's ConfigurationBuilder: collects the products to offer, each with its id in the module's store
// (its own id where the IDs name none for that store).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        private readonly StandardPurchasingModule module;

        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder(StandardPurchasingModule module)
        {
            this.module = module;
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder(module);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId = storeIDs != null ? storeIDs.IdFor(module.StoreName) : null;
            products.Add(new ProductDefinition(id, storeSpecificId ?? id));
            return this;
        }
    }
}
