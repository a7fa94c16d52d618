/*
 * Holds the close callback for an inventory confirm overlay, which reports whether the item was
 * used and which consumable type it was.
 */
namespace aldetor.ui
{
    public class InventoryConfirmOverlayConfig
    {
        public System.Action<bool, WalletManager.ConsumableItemType> ClosedCallback;

        public void CallClosedCallback(bool _used, WalletManager.ConsumableItemType _type)
        {
            if (this.ClosedCallback != null)
            {
                // The field is cleared before the call, so the callback runs at most once.
                var callback = this.ClosedCallback;
                this.ClosedCallback = null;
                callback(_used, _type);
            }
        }
    }
}
