/*
 * Warning overlay that offers a trip to the shop. It reports Result.Shop for the shop button, and
 * Result.Close for the close button, the click catcher or the back button. Init stores the Config
 * and attaches the button handlers, Reset registers the back button, and onObjectReleased removes
 * all of them. The callback is cleared before it runs, so only the first choice is reported; the
 * caller pops the overlay and opens the shop when asked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class InventoryShopWarning : IScreen, IPoolingAware
    {
        public enum Result
        {
            Close,
            Shop
        }

        public Button ClickCatcher;

        public TutorialAwareButton CloseButton;

        public TutorialAwareButton ShopButton;

        private Config config;

        #region IPoolingAware implementation

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
            // This removes every catcher listener, including the one Init added.
            this.ClickCatcher.onClick.RemoveAllListeners();

            this.CloseButton.Clicked -= this.onCloseButton;
            this.ShopButton.Clicked -= this.onShopButton;
        }

        #endregion

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);
        }

        #region IScreen overrides

        public override void Init(object _data)
        {
            this.config = _data as Config;

            this.ClickCatcher.onClick.AddListener(this.onClickCatcher);

            this.CloseButton.Clicked += this.onCloseButton;
            this.ShopButton.Clicked += this.onShopButton;
        }

        private void callClosedCallback(Result _result)
        {
            if (this.config != null && this.config.ClosedCallback != null)
            {
                var callback = this.config.ClosedCallback;
                this.config.ClosedCallback = null;
                callback(_result);
            }
        }

        private void onShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            this.callClosedCallback(Result.Shop);
        }

        private void onCloseButton(TutorialAwareButton _tutorialAwareButton)
        {
            this.callClosedCallback(Result.Close);
        }

        private void onClickCatcher()
        {
            // Unlike InventoryScreen, the catcher skips the TutorialManager check and always
            // counts as Close.
            this.onCloseButton(null);
        }

        private void onBackButton()
        {
            this.onClickCatcher();
        }

        public override void Show(bool _firstTime)
        {
        }

        public override void FadeIn(System.Action _callback)
        {
            // There is no fade; the callbacks complete at once.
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
            public System.Action<Result> ClosedCallback;
        }

        #endregion
    }
}
