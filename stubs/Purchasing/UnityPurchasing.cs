// Stand-in for Unity IAP's UnityPurchasing: starts the store. On the next frame the listener's OnInitialized gets a
// controller holding the configured products; the store takes no payment (see StandInStore).
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = new StandInStore(listener, builder.products);
            Engine.Schedule(() =>
            {
                StandInStore.Current = store;
                listener.OnInitialized(store, store);
            });
        }
    }
}
