// Stand-in for Unity IAP's Product: a product of the store; transactionID and receipt are those of its last
// delivered purchase (null until then).
namespace UnityEngine.Purchasing
{
    public class Product
    {
        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            this.metadata = new ProductMetadata();
        }
    }
}
