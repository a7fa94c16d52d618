/*
 * Overlay screen hosting the inventory panels listed in SubUIList. Init stores the Config and
 * hooks up the click catcher and shop button; Reset registers the back button, resets each panel
 * and listens to its Closed event; onObjectReleased undoes all of this and also runs from
 * OnDestroy. A panel closing, the back button, or a tutorial-allowed click on the catcher fires
 * the config's ClosedCallback once; the screen does not remove itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class InventoryScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;

        public TutorialAwareButton ShopButton;

        public List<InventorySubUI> SubUIList = new List<InventorySubUI>();

        private Config config;

        public void OnDestroy()
        {
            this.onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
            // RemoveAllListeners drops every listener on the catcher, not only the one Init added.
            this.ClickCatcher.onClick.RemoveAllListeners();

            for (int i = 0; i < this.SubUIList.Count; ++i)
            {
                this.SubUIList[i].Closed -= this.onSubUIClosed;
                this.SubUIList[i].OnObjectReleased();
            }

            this.ShopButton.Clicked -= this.onShopButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);

            for (int i = 0; i < this.SubUIList.Count; ++i)
            {
                // Each panel is reset before its Closed handler is attached.
                this.SubUIList[i].OnReset();
                this.SubUIList[i].Closed += this.onSubUIClosed;
            }
        }

        private void onSubUIClosed()
        {
            this.callClosedCallback();
        }

        #region IScreen overrides

        public override void Init(object _data)
        {
            this.config = _data as Config;

            this.ClickCatcher.onClick.AddListener(this.onClickCatcher);

            this.ShopButton.Clicked += this.onShopButton;
        }

        private void onShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "Inventory");
        }

        private void onBackButton()
        {
            this.onClickCatcher();
        }

        private void callClosedCallback()
        {
            // The callback is cleared before it runs, so any later close event calls nothing until
            // Init receives a new Config.
            if (this.config != null && this.config.ClosedCallback != null)
            {
                var callback = this.config.ClosedCallback;
                this.config.ClosedCallback = null;
                callback();
            }
        }

        private void onClickCatcher()
        {
            // While the tutorial blocks the catcher, neither a click nor the back button closes
            // the screen.
            if (TutorialManager.Instance.IsButtonAllowed("CLICKCATCHER"))
            {
                this.callClosedCallback();
            }
        }

        public override void Show(bool _firstTime)
        {
        }

        public override void FadeIn(System.Action _callback)
        {
            // There is no animation; the callback runs at once.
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

        #endregion

        #region InnerClasses

        public class Config
        {
            public System.Action ClosedCallback;
        }

        #endregion
    }
}
