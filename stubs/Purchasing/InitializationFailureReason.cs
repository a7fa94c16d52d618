// Stand-in for Unity IAP's InitializationFailureReason: why IStoreListener.OnInitializeFailed was called.
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
    }
}
