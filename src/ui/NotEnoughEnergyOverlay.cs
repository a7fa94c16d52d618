/*
 * Overlay that offers to buy energy for a crystal price. Init writes Config.Amount into the label.
 * Buy compares the wallet's crystals with that price. If crystals are short, it opens the shop's
 * not-enough-crystals flow for the difference and the overlay stays open. Otherwise it closes with
 * true. Close, the click catcher and the back button close with false. The callback is cleared
 * before it runs, so it fires at most once per config. The owner does the purchase itself:
 * RegularEventBossScreen applies a RefillEnergyTransaction when it receives true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class NotEnoughEnergyOverlay : IScreen, IPoolingAware {
        /// <summary>
        ///     Is called when the user clicks the catcher.
        /// </summary>
        public Button ClickCatcher;

        /// <summary>
        ///     Is hit when the user wants to close the overlay.
        /// </summary>
        public TutorialAwareButton CloseButton;
        
        public TutorialAwareButton BuyButton;

        public Text Amount;

        /// <summary>
        ///     The current config.
        /// </summary>
        private Config config;

        public void onObjectReleased(GameObject _releasedObject) {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            CloseButton.Clicked -= onCloseButton;
            BuyButton.Clicked -= onBuyButton;
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void callClosedCallback(bool _val) {
            if (config != null && config.ClosedCallback != null) {
                var tmp = config.ClosedCallback;
                config.ClosedCallback = null;
                tmp(_val);
            }
        }

        private void onClickCatcher() {
            callClosedCallback(false);
        }

        private void onBackButton() {
            onClickCatcher();
        }

        public override void Init(object _data) {
            // If the data is not a Config, the label keeps its old text and config stays null.
            config = _data as Config;
            if (config != null) {
                Amount.text = config.Amount.ToString();
            }
        }

        public override void Show(bool _firstTime) {
            // These handlers are removed only in onObjectReleased, alongside the catcher and
            // back-button handlers added in Reset.
            CloseButton.Clicked += onCloseButton;
            BuyButton.Clicked += onBuyButton;
        }

        private void onBuyButton(TutorialAwareButton tutorialAwareButton) {
            // Example: Amount 50 with 30 crystals opens the shop with 20 and leaves the overlay
            // up. With no config this goes to the else branch, where callClosedCallback does
            // nothing.
            if (config != null && WalletManager.Instance.Crystals < config.Amount) {
                ShopHelper.Instance.ShowNotEnoughCrystalls(config.Amount - WalletManager.Instance.Crystals);
            } else {
                callClosedCallback(true);
            }
        }

        private void onCloseButton(TutorialAwareButton tutorialAwareButton) {
            callClosedCallback(false);
        }

        public override void FadeIn(Action _callback) {
            _callback();
        }

        public override void FadeOut(Action _callback) {
            _callback();
        }

        public override SerializableData Serialize() {
            return new SerializableData((int) DataTypes.DEFAULT);
        }

        public override void Deserialize(SerializableData _data) { }

        /// <summary>
        /// Amount is the crystal price, compared directly against WalletManager.Instance.Crystals.
        /// </summary>
        public class Config {
            /// <summary>
            ///     Is called when the overlay is closed.
            /// </summary>
            public Action<bool> ClosedCallback;

            /// <summary>
            /// The amount needed to buy energy. 
            /// </summary>
            public int Amount;
        }
    }
}
