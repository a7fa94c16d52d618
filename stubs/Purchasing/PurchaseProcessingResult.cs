// Stand-in for Unity IAP's PurchaseProcessingResult: what IStoreListener.ProcessPurchase answers the store.
namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }
}
