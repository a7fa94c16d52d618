/*
 * Hosts the booster shop with two tabs, ship parts and items, each one a BoosterShopSubUI. Init
 * wires the click catcher and tab buttons, Reset registers the back button, and Show picks the
 * tab. switchTab keeps only the visible tab reset and subscribed to Closed, and releases the
 * hidden one. The click catcher and back button end in the config's ClosedCallback, as does Closed
 * from the tab switchTab last showed, and that callback fires at most once. The current tab is
 * serialized so that a later Show that isn't the first reopens it.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class BoosterShopScreen : IScreen, IPoolingAware {
        public Button ClickCatcher;
        [Header("Tabs")]
        public TutorialAwareButton ItemsTabButton;
        public BoosterShopSubUI ItemsTab;
        public TutorialAwareButton ShipPartTabButton;
        public BoosterShopSubUI ShipPartTab;

        public class Config {
            /// <summary>
            /// Called when the screen should close; it is cleared before use, so it runs at most
            /// once.
            /// </summary>
            public System.Action ClosedCallback;
        }

        private Config config;
        private Tab currentTab;

        public void onObjectReleased(GameObject _releasedObject) {
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
            this.ClickCatcher.onClick.RemoveAllListeners();
            this.ItemsTabButton.Clicked -= this.onItemTabButton;
            this.ShipPartTabButton.Clicked -= this.onShipPartTabButton;
            this.ItemsTab.OnObjectReleased();
            this.ShipPartTab.OnObjectReleased();
        }

        void OnDestroy() {
            // Destruction runs the same teardown as returning to the pool; null is passed because
            // onObjectReleased does not read its argument.
            this.onObjectReleased(null);
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);
        }

        private void callClosedCallback() {
            // Clearing the field before the call stops a second close request, such as the back
            // button followed by the click catcher, from calling it again.
            if(this.config != null && this.config.ClosedCallback != null) {
                var temp = this.config.ClosedCallback;
                this.config.ClosedCallback = null;
                temp();
            }
        }

        private void onBackButton() {
            this.onClickCatcher();
        }

        public override void Init(object _data) {
            this.config = _data as Config;
            this.ClickCatcher.onClick.AddListener(this.onClickCatcher);
            this.ItemsTabButton.Clicked += this.onItemTabButton;
            this.ShipPartTabButton.Clicked += this.onShipPartTabButton;
        }

        private void onClickCatcher() {
            // During a tutorial, the catcher does nothing unless the tutorial allows this button
            // id.
            if(TutorialManager.Instance.IsButtonAllowed("CLICK_CATCHER")) {
                this.callClosedCallback();
            }
        }

        private void onShipPartTabButton(TutorialAwareButton _tutorialAwareButton) {
            this.switchTab(Tab.ShipParts);
        }

        private void onItemTabButton(TutorialAwareButton _tutorialAwareButton) {
            this.switchTab(Tab.Items);
        }

        public override void Show(bool _firstTime) {
            if(!_firstTime) {
                // Later shows restore the tab held in currentTab, which Deserialize may have set.
                this.switchTab(this.currentTab);
            }
            else {
                this.switchTab(Tab.ShipParts);
            }
        }

        private void switchTab(Tab _tab) {
            // The button for the tab being shown is made non-interactable, so it cannot be pressed
            // again.
            this.ItemsTabButton.Button.interactable = _tab != Tab.Items;
            this.ShipPartTabButton.Button.interactable = _tab != Tab.ShipParts;
            if(_tab == Tab.Items) {
                this.ItemsTab.gameObject.SetActive(true);
                this.ItemsTab.OnReset();
                // The new tab is reset and subscribed before the old one is unsubscribed, released
                // and hidden.
                this.ItemsTab.Closed += this.onTabClosed;
                this.ShipPartTab.Closed -= this.onTabClosed;
                this.ShipPartTab.OnObjectReleased();
                this.ShipPartTab.gameObject.SetActive(false);
            }
            else if(_tab == Tab.ShipParts) {
                this.ShipPartTab.gameObject.SetActive(true);
                this.ShipPartTab.OnReset();
                this.ShipPartTab.Closed += this.onTabClosed;
                this.ItemsTab.Closed -= this.onTabClosed;
                this.ItemsTab.OnObjectReleased();
                this.ItemsTab.gameObject.SetActive(false);
            }
            this.currentTab = _tab;
        }

        private void onTabClosed() {
            this.callClosedCallback();
        }


        public override void FadeIn(Action _callback) {
            _callback();
        }

        public override void FadeOut(Action _callback) {
            _callback();
        }

        public override SerializableData Serialize() {
            var retVal = new SerializableData(1);
            // Stored as the enum's integer (ShipParts 0, Items 1), so reordering Tab changes what
            // saved data reads back as.
            retVal.PushInt((int)this.currentTab);
            return retVal;
        }

        public override void Deserialize(SerializableData _data) {
            this.currentTab = (Tab)_data.ReadInt();
        }

        public enum Tab {
            ShipParts,
            Items,
        }
    }
}
