/*
 * Inventory panel for HyperDrive consumables. The use button opens one of three overlays: a
 * confirm overlay when items are owned and no HyperDrive is running, a not-stackable warning when
 * one is already running, and a shop prompt when none are owned. A confirmed use looks up the
 * item's duration in BoostManager, scales it through BoostHelper and applies a
 * UseHyperDriveTransaction, then raises Closed for the inventory screen. Update redraws the button
 * sprite and the remaining time every frame.
 */
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class InventoryHyperDriveUI : InventorySubUI
    {
        public LocalizableText TimeLeft;
        public IScreen ConfirmScreen;
        public TutorialAwareButton UseButton;
        public Sprite ButtonEnabledSprite;
        public Sprite ButtonDisabledSprite;
        public IScreen NotStackableWarning;
        public IScreen ShopWarning;

        /// <summary>
        /// Called from InventoryScreen.Reset; OnObjectReleased removes the same handler, so a
        /// reused panel does not pile up handlers.
        /// </summary>
        public override void OnReset()
        {
            this.UseButton.Clicked += this.onUseButton;
            this.updateButtonState();
        }

        public override void OnObjectReleased()
        {
            this.UseButton.Clicked -= this.onUseButton;
        }

        private void onUseButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The lambdas below capture this controller so they can pop the overlay they pushed.
            IScreen screen = base.GetComponentInParent<IScreen>();
            ScreenController screenController = screen.ScreenController;

            int itemCount = this.getItemCount();
            // With HyperDriveContext.Instance null and items owned, none of the three branches
            // match and the click does nothing.
            if (HyperDriveContext.Instance != null && !HyperDriveContext.Instance.Active && itemCount > 0)
            {
                var config = new InventoryConfirmOverlayConfig();
                config.ClosedCallback = (bool _used, WalletManager.ConsumableItemType _item) =>
                {
                    screenController.PopOverlay(null);

                    if (_used)
                    {
                        BoostManager.TemporaryBoostType boostType;
                        TimeSpan duration;
                        // When the item has no boost entry, no transaction is applied, but Closed
                        // is still raised below.
                        if (BoostManager.Instance.LookupConsumbaleBoostTypeAndDuration(_item, out boostType, out duration))
                        {
                            // The base duration in seconds passes through BoostHelper with
                            // HyperDriveTime, so the applied length can differ from the item's
                            // base duration.
                            double boostedSeconds = BoostHelper.CalculateBoostedValue(duration.TotalSeconds, BoostQueryType.HyperDriveTime);
                            var useHyperDriveTransaction = new UseHyperDriveTransaction(_item, boostedSeconds,
                                BrabeMexGameDBService.Instance.SwapTimePassed(), true);
                            TransactionDBManager.Instance.ApplyTransaction(useHyperDriveTransaction);
                        }

                        this.notifyClosed();
                    }
                };

                screenController.PushOverlay(ConfirmScreen, config);
            }
            else if (HyperDriveContext.Instance != null && HyperDriveContext.Instance.Active && itemCount > 0)
            {
                var config = new SimpleWarningOverlay.Config();
                config.ClosedCallback = () =>
                {
                    screenController.PopOverlay(null);
                };

                screenController.PushOverlay(NotStackableWarning, config);
            }
            else if (itemCount <= 0)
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

                screenController.PushOverlay(ShopWarning, config);
            }
        }

        private int getItemCount()
        {
            var walletManager = WalletManager.Instance;

            return walletManager.GetItemCount(WalletManager.ConsumableItemType.HyperDrive_30sec) +
                   walletManager.GetItemCount(WalletManager.ConsumableItemType.HyperDrive_120sec) +
                   walletManager.GetItemCount(WalletManager.ConsumableItemType.HyperDrive_4min);
        }

        private void updateButtonState()
        {
            int itemCount = this.getItemCount();

            // The disabled sprite only changes the look; clicks still reach onUseButton, which
            // then shows a warning or the shop prompt.
            if (itemCount <= 0 || (HyperDriveContext.Instance != null && HyperDriveContext.Instance.Active))
            {
                this.UseButton.Button.image.sprite = this.ButtonDisabledSprite;
            }
            else
            {
                this.UseButton.Button.image.sprite = this.ButtonEnabledSprite;
            }

            // Without a HyperDriveContext, secondsLeft is 0 and the timer is hidden.
            float secondsLeft = HyperDriveContext.Instance != null ? HyperDriveContext.Instance.SecondsLeft : 0f;
            if (secondsLeft > 0f)
            {
                this.TimeLeft.gameObject.SetActive(true);
                this.TimeLeft.SetText(GameUtil.DoubleToCountdownString(secondsLeft));
            }
            else
            {
                this.TimeLeft.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            this.updateButtonState();
        }
    }
}
