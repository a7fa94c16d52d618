/*
 * Premium shop screen that turns entry clicks into store purchases and shows the result. A click
 * saves the current Lifecycle state, switches to Shop, fades in the loading canvas, subscribes to
 * the purchase success and failure events, and starts the purchase. Whichever result comes first
 * restores the saved state, hides the loading canvas and unsubscribes both events. Failure then
 * pushes a failure screen on the UI FX overlay. Success builds a reward config from crystals,
 * items and energy and shows the purchase effect. Closing by catcher or back is gated by the
 * tutorial.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class PremiumShopScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public Transform Content;

        public IScreen PurchaseFailed;

        private Config config; 
        /// <summary>
        /// Entries whose PurchaseClicked events are hooked in Show and unhooked in
        /// onObjectReleased; the list is not refilled here.
        /// </summary>
        public List<PremiumShopEntryUI> entries = new List<PremiumShopEntryUI>();

        /// <summary>
        /// State restored after a purchase ends; overwritten on each click and Level until the
        /// first one.
        /// </summary>
        private Lifecycle.LifecycleState stateBeforeshop = Lifecycle.LifecycleState.Level;

        public class Config
        {
            public Action EndedCallback;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
            for(int i=0;i<entries.Count;i++)
            {
                entries[i].PurchaseClicked -= OnPurchaseClicked;
            }

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
            PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
        }

        private void OnDestroy()
        {
            PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
            PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            ClickCatcher.onClick.AddListener(onClickCatcher);
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].PurchaseClicked += OnPurchaseClicked;
            }
        }

        private void OnPurchaseClicked(PremiumShopItemConfig _premiumShopItemConfig)
        {
            // store lifecylce satate
            stateBeforeshop = Lifecycle.Instance.State;
            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Shop);

            // show loading ui
            LoadingCanvas.Instance.FadeIn(0.2f);

            // register
            PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
            // Subscribed for this purchase only; both handlers unsubscribe both events, so a later
            // purchase by another screen does not reach this one.
            PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;

            // start purchase
            PremiumShopManager.Instance.Purchase(_premiumShopItemConfig);
        }

        private void onPurchaseFailed(PurchaseFailureReason _purchaseFailureReason)
        {
            // restore lifecycle
            Lifecycle.Instance.switchState(stateBeforeshop);

            // and hide laoding
            LoadingCanvas.Instance.FadeOut(0.2f);

            PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
            PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

            // create config
            PurchaseFailedScreen.Config config = new PurchaseFailedScreen.Config();
            // Carries the store's failure reason to the failure screen; its close callback pops
            // that screen from the same UI FX overlay.
            config.Reason = _purchaseFailureReason;
            config.CloseCallback = delegate
            {
                ScreenController.UiFxOverlayInstance.PopScreen();
            };

            ScreenController.UiFxOverlayInstance.PushScreen(PurchaseFailed, config);
        }

        private void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
        {
			// restore lifecylce satate
            Lifecycle.Instance.switchState(stateBeforeshop);

            // and hide laoding
            LoadingCanvas.Instance.FadeOut(0.2f);

            PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
            PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

            // create premium reward config
            PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
            // Wallet listeners are told about the added crystals only when the reward screen calls
            // this callback, not when the purchase succeeds.
            rewardConfig.SetCrystals(_premiumShopItemConfig.GetCrystals(), delegate
            {
                WalletManager.Instance.NotifyCrystalsIncreased(_premiumShopItemConfig.GetCrystals());
            });

            List<ItemListEntry> items = _premiumShopItemConfig.GetItems();
            for (int i = 0; i < items.Count; i++)
            {
                // Item amounts are cast to int for the reward display; each item's callback
                // refreshes the inventory listeners.
                rewardConfig.SetItem(items[i].Type, (int)items[i].Amount, delegate
                {
                    WalletManager.Instance.NotifyInventoryChanged();
                });
            }

            List<EnergyListEntry> Energys = _premiumShopItemConfig.GetEnergy();
            for(int i=0;i<Energys.Count;i++)
            {
                EnergyListEntry entry = Energys[i];
                // Only the event and daily energy types are added to the reward config; any other
                // type in the list is not shown.
                if(entry.Type == transaction.db.InventoryEnergy.EnergyTypes.EventEnergy)
                {
                    rewardConfig.SetEventEnergy(entry.Amount, delegate {
                    });
                }

                if(entry.Type == transaction.db.InventoryEnergy.EnergyTypes.DailyEnergy)
                {
                    rewardConfig.SetDailyEnergy(entry.Amount, delegate {
                    });
                }
            }

            ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, null);
        }

        private void onClickCatcher()
        {
            // While a tutorial blocks "ClickCatcher", both the tap outside and the back button
            // leave the screen open.
            if(TutorialManager.Instance.IsButtonAllowed("ClickCatcher"))
            {
                if (config != null && config.EndedCallback != null)
                {
                    Action callback = config.EndedCallback;
                    config.EndedCallback = null;
                    callback();
                }
            }
        }

        public override void FadeIn(System.Action _callback)
        {
            _callback();
        }

        public override void FadeOut(System.Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
