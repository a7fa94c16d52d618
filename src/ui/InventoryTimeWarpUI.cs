/*
 * Inventory panel for TimeWarp items. When items are owned, the use button opens a confirm
 * overlay; confirming stores the chosen item in InterSceneContext under USE_TIMEWARP and switches
 * Lifecycle to the TimeWarp state. When none are owned, it opens the shop prompt instead. Update
 * swaps the button sprite by item count every frame.
 */
using UnityEngine;

namespace aldetor.ui
{
    public class InventoryTimeWarpUI : InventorySubUI
    {
        public IScreen ConfirmScreen;
        public TutorialAwareButton UseButton;
        public Sprite EnabledButtonSprite;
        public Sprite DisabledButtonSprite;
        public IScreen ShopWarning;

        public override void OnReset()
        {
            // OnObjectReleased removes this handler again, so a reused panel does not pile up
            // handlers.
            this.UseButton.Clicked += this.onUseButton;

            this.updateButtonState();
        }

        public override void OnObjectReleased()
        {
            this.UseButton.Clicked -= this.onUseButton;
        }

        private void onUseButton(TutorialAwareButton _tutorialAwareButton)
        {
            IScreen screen = base.GetComponentInParent<IScreen>();
            ScreenController screenController = screen.ScreenController;

            if (this.getItemCount() > 0)
            {
                var config = new InventoryConfirmOverlayConfig();
                config.ClosedCallback = (bool _use, WalletManager.ConsumableItemType _item) =>
                {
                    screenController.PopOverlay(null);

                    if (_use)
                    {
                        // The chosen type's count is checked again after the overlay closes, so
                        // confirming a type that is no longer held does nothing.
                        if (WalletManager.Instance.GetItemCount(_item) > 0)
                        {
                            // The item is stored before the state switch, so it is already set
                            // when the switch runs.
                            aldetor.util.InterSceneContext.Instance.Set("USE_TIMEWARP", _item);
                            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.TimeWarp);
                        }
                    }
                };

                screenController.PushOverlay(this.ConfirmScreen, config);
            }
            else
            {
                var config = new InventoryShopWarning.Config();
                config.ClosedCallback = (InventoryShopWarning.Result _result) =>
                {
                    screenController.PopOverlay(null);

                    if (_result == InventoryShopWarning.Result.Shop)
                    {
                        ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "Inventory");
                    }
                };

                screenController.PushOverlay(this.ShopWarning, config);
            }
        }

        private int getItemCount()
        {
            var walletManager = WalletManager.Instance;

            // Sums the three TimeWarp sizes; for example holding 0, 1 and 2 gives 3.
            return walletManager.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_4h) +
                   walletManager.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_12h) +
                   walletManager.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_24h);
        }

        private void updateButtonState()
        {
            int itemCount = this.getItemCount();

            // Only the look changes; with zero items a click still leads to the shop prompt.
            if (itemCount <= 0)
            {
                this.UseButton.Button.image.sprite = this.DisabledButtonSprite;
            }
            else
            {
                this.UseButton.Button.image.sprite = this.EnabledButtonSprite;
            }
        }

        void Update()
        {
            this.updateButtonState();
        }
    }
}
