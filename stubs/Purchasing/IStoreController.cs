// Stand-in for Unity IAP's IStoreController: the store's products and the way to start a purchase.
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product, string payload);
    }
}
