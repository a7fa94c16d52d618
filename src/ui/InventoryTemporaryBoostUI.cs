/*
 * Inventory panel for one timed boost, chosen by BoostType. The use button opens a confirm overlay
 * when matching items are owned and a shop prompt otherwise; a confirmed use applies a
 * double-credits or double-MG-damage transaction for the item's duration. When a WatchButton is
 * assigned, the panel can also start a rewarded ad, and on the IronSrcHelper Rewarded event for
 * its own placement it grants WatchDurationMinutes of the same boost. Update keeps the watch
 * button, spinner, countdown and Extend or Activate label in step with ad availability and
 * remaining boost time.
 */
using System;
using UnityEngine;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
    public class InventoryTemporaryBoostUI : InventorySubUI
    {
        public BoostManager.TemporaryBoostType BoostType;

        public LocalizableText TimeLeft;
        public IScreen ConfirmScreen;
        [Header("Extend")]
        public GameObject ExtendText;
        public GameObject ActivateText;
        public TutorialAwareButton UseButton;
        public Sprite EnabledButtonSprite;
        public Sprite DisabledButtonSprite;
        public IScreen ShopWarning;

        [Header("Watch")]
        public TutorialAwareButton WatchButton;
        public GameObject WatchText;
        public Prefetchable LoadingSpinner;
        /// <summary>
        /// Spinner taken from the pool while no ad is available, and released back once one is;
        /// null otherwise.
        /// </summary>
        private GameObject loadingSpinnerObj;

        /// <summary>
        /// Set in OnReset; updateButtonState and both ad handlers read its PlacementId, so OnReset
        /// must run before Update or any click.
        /// </summary>
        private aldetor.config.TemporaryBoostConfig boostConfig;

        public override void OnReset()
        {
            this.boostConfig = BoostManager.Instance.GetConfig(this.BoostType);

            this.UseButton.Clicked += this.onUseButton;

            if (this.WatchButton != null)
            {
                this.WatchButton.Clicked += this.onWatchButton;
                // The reward arrives through this shared event, not through the ShowAd callback.
                IronSrcHelper.Instance.Rewarded += this.onAdWatched;
            }

            this.updateButtonState();
        }

        /// <summary>
        /// Destruction also detaches the handlers, so a destroyed panel no longer receives Rewarded
        /// events.
        /// </summary>
        void OnDestroy()
        {
            this.OnObjectReleased();
        }

        public override void OnObjectReleased()
        {
            this.UseButton.Clicked -= this.onUseButton;

            if (this.WatchButton != null)
            {
                this.WatchButton.Clicked -= this.onWatchButton;
                IronSrcHelper.Instance.Rewarded -= this.onAdWatched;
            }
        }

        private void onWatchButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The completion flag is ignored; the boost is granted in onAdWatched.
            IronSrcHelper.Instance.ShowAd(this.boostConfig.PlacementId, (bool _completed) =>
            {
                //nop
            });
        }

        private void onUseButton(TutorialAwareButton _tutorialAwareButton)
        {
            IScreen screen = base.GetComponentInParent<IScreen>();
            ScreenController screenController = screen.ScreenController;

            if (this.getItemCount() > 0)
            {
                var config = new InventoryConfirmOverlayConfig();
                config.ClosedCallback = (bool _used, WalletManager.ConsumableItemType _item) =>
                {
                    screenController.PopOverlay(null);

                    if (_used)
                    {
                        BoostManager.TemporaryBoostType boostType;
                        TimeSpan duration;
                        // An item with no boost entry applies nothing, yet Closed is still raised
                        // below.
                        if (BoostManager.Instance.LookupConsumbaleBoostTypeAndDuration(_item, out boostType, out duration))
                        {
                            // Any other boost type, HyperDrive included, matches neither branch
                            // and applies nothing. The item duration is used unscaled here, and
                            // the third argument is false, where onAdWatched scales it and passes
                            // true.
                            if (boostType == BoostManager.TemporaryBoostType.Credits_x2)
                            {
                                var useDoubleCreditsItemTransaction = new UseDoubleCreditsItemTransaction(_item, duration.TotalSeconds,
                                false, BrabeMexGameDBService.Instance.SwapTimePassed(), true);
                                TransactionDBManager.Instance.ApplyTransaction(useDoubleCreditsItemTransaction);
                            }
                            else if (boostType == BoostManager.TemporaryBoostType.MGDamage_x2)
                            {
                                var useMGDamageItemTransaction = new UseDoubleMGDamageItemTransaction(_item, duration.TotalSeconds,
                                false, BrabeMexGameDBService.Instance.SwapTimePassed(), true);
                                TransactionDBManager.Instance.ApplyTransaction(useMGDamageItemTransaction);
                            }
                        }

                        this.notifyClosed();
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

        private void onAdWatched(string _placement)
        {
            // Rewarded fires for every placement; only this panel's placement grants the boost, so
            // several panels can listen at once.
            if (_placement == this.boostConfig.PlacementId)
            {
                // For example, WatchDurationMinutes 30 gives 1800 seconds, which BoostHelper then
                // scales with DoubleCreditTime or DoubleDamageTime.
                var duration = TimeSpan.FromMinutes(boostConfig.WatchDurationMinutes);

                if (this.BoostType == BoostManager.TemporaryBoostType.Credits_x2)
                {
                    double boostedSeconds = BoostHelper.CalculateBoostedValue(duration.TotalSeconds, BoostQueryType.DoubleCreditTime);
                    float swapTime = BrabeMexGameDBService.Instance.SwapTimePassed();
                    // The grant comes from an ad, so no item type is passed.
                    var useDoubleCreditsItemTransaction = new UseDoubleCreditsItemTransaction(WalletManager.ConsumableItemType.None,
                                                                                              boostedSeconds, true, swapTime, true);
                    TransactionDBManager.Instance.ApplyTransaction(useDoubleCreditsItemTransaction);
                }
                else if (this.BoostType == BoostManager.TemporaryBoostType.MGDamage_x2)
                {
                    double boostedSeconds = BoostHelper.CalculateBoostedValue(duration.TotalSeconds, BoostQueryType.DoubleDamageTime);
                    float swapTime = BrabeMexGameDBService.Instance.SwapTimePassed();

                    var useMGDamageItemTransaction = new UseDoubleMGDamageItemTransaction(WalletManager.ConsumableItemType.None,
                        boostedSeconds, true, swapTime, true);
                    TransactionDBManager.Instance.ApplyTransaction(useMGDamageItemTransaction);
                }

                // Closed is raised even when BoostType matches neither branch.
                this.notifyClosed();
            }
        }

        private int getItemCount()
        {
            var walletManager = WalletManager.Instance;

            // Sums the three item sizes of this boost; for example 1 Credits_x2_20min and 2
            // Credits_x2_12h give 3. Boost types not listed count 0.
            if (this.BoostType == BoostManager.TemporaryBoostType.Credits_x2)
            {
                return walletManager.GetItemCount(WalletManager.ConsumableItemType.Credits_x2_20min) +
                       walletManager.GetItemCount(WalletManager.ConsumableItemType.Credits_x2_4h) +
                       walletManager.GetItemCount(WalletManager.ConsumableItemType.Credits_x2_12h);
            }
            else if (this.BoostType == BoostManager.TemporaryBoostType.MGDamage_x2)
            {
                return walletManager.GetItemCount(WalletManager.ConsumableItemType.MG_Damage_x2_20min) +
                       walletManager.GetItemCount(WalletManager.ConsumableItemType.MG_Damage_x2_4h) +
                       walletManager.GetItemCount(WalletManager.ConsumableItemType.MG_Damage_x2_12h);
            }
            else if (this.BoostType == BoostManager.TemporaryBoostType.HyperDrive)
            {
                return walletManager.GetItemCount(WalletManager.ConsumableItemType.HyperDrive_30sec) +
                       walletManager.GetItemCount(WalletManager.ConsumableItemType.HyperDrive_120sec) +
                        walletManager.GetItemCount(WalletManager.ConsumableItemType.HyperDrive_4min);
            }
            else
            {
                return 0;
            }
        }

        private void updateButtonState()
        {
            this.UseButton.gameObject.SetActive(true);

            if (this.WatchButton != null)
            {
                // While an ad is loaded the button works unless one is already playing; while none
                // is, the button is disabled and a pooled spinner sits centred on it.
                if (IronSrcHelper.Instance.IsAdAvailable(this.boostConfig.PlacementId))
                {
                    this.WatchButton.Button.interactable = !IronSrcHelper.Instance.IsWatching;
                    this.WatchText.SetActive(true);

                    if (this.loadingSpinnerObj != null)
                    {
                        PooledObjectManager.Instance.ReleaseObject(this.loadingSpinnerObj);
                        this.loadingSpinnerObj = null;
                    }
                }
                else
                {
                    this.WatchButton.Button.interactable = false;
                    this.WatchText.SetActive(false);

                    if (this.loadingSpinnerObj == null)
                    {
                        // Taken once and kept across frames until an ad becomes available.
                        this.loadingSpinnerObj = PooledObjectManager.Instance.GetObject(this.LoadingSpinner);
                        this.loadingSpinnerObj.transform.SetParent(this.WatchButton.transform, false);
                        this.loadingSpinnerObj.transform.localPosition = Vector3.zero;
                    }
                }
            }

            double remainingSeconds = BoostManager.Instance.GetRemainingTime(this.BoostType);
            // A running boost shows its countdown and the Extend label; otherwise only the
            // Activate label shows.
            if (remainingSeconds > 0)
            {
                this.TimeLeft.gameObject.SetActive(true);
                this.TimeLeft.SetText(GameUtil.DoubleToCountdownString(BoostManager.Instance.GetRemainingTime(this.BoostType)));

                this.ExtendText.SetActive(true);
                this.ActivateText.SetActive(false);
            }
            else
            {
                this.TimeLeft.gameObject.SetActive(false);

                this.ExtendText.SetActive(false);
                this.ActivateText.SetActive(true);
            }

            // The sprite only marks whether items are owned; with none, a click still opens the
            // shop prompt.
            if (this.getItemCount() > 0)
            {
                this.UseButton.Button.image.sprite = this.EnabledButtonSprite;
            }
            else
            {
                this.UseButton.Button.image.sprite = this.DisabledButtonSprite;
            }
        }

        void Update()
        {
            this.updateButtonState();
        }
    }
}
