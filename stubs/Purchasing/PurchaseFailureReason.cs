// Stand-in for Unity IAP's PurchaseFailureReason: why IStoreListener.OnPurchaseFailed was called.
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        // The stand-in store's answer to every purchase: there is no billing service on this machine.
        PurchasingUnavailable,
        UserCancelled,
    }
}
