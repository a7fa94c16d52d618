// Stand-in for Unity IAP's ProductMetadata: the price the store shows for a product.
// The stand-in store has no price list: the price text and currency are empty and the price is 0.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; } = string.Empty;

        public string isoCurrencyCode { get; private set; } = string.Empty;

        public decimal localizedPrice { get; private set; }

        internal ProductMetadata()
        {
        }
    }
}
