// Stand-in for Unity IAP's ProductCollection: the products the store was configured with.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        // The product with the given (not store-specific) id, or null.
        public Product WithID(string id)
        {
            return products.Find(p => p.definition.id == id);
        }
    }
}
