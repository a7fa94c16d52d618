using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    /// <summary>
    /// One-button overlay; OK and the device back button both run the one-shot CloseCallback.
    /// GameMenuPlayerUI also passes this Config type to its boss-fight hangar overlay.
    /// </summary>
    public class HangarLockedScreen : IScreen, IPoolingAware {
        public class Config {
            public System.Action CloseCallback;
        }

        public Button OKButton;

        private bool eventsRegistered;
        private Config config;

        #region CALLBACKS ON/OFF

        /// <summary>
        /// Unsubscribe callbacks, pooledobject call.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject) {
            // There is no OnDestroy here, so listeners are dropped only on pool release; clearing
            // the flag lets the next Reset register them again.
            OKButton.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            eventsRegistered = false;
        }

        #endregion

        #region GENERIC

        /// <summary>
        /// Registers events. IPoolable.
        /// </summary>
        public void Reset() {
            // Guards against adding the OK listener and back callback twice when Reset repeats.
            if (!eventsRegistered) {
                OKButton.onClick.AddListener(onOKButton);
                Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
                eventsRegistered = true;
            }
        }

        private void onBackButton() {
            onOKButton();
        }

        private void onOKButton() {
            if (this.config?.CloseCallback != null) {
                // Cleared before invoking so repeated taps or back presses close only once.
                var callback = this.config.CloseCallback;
                this.config.CloseCallback = null;
                callback.Invoke();
            }
        }

        public override void Init(object _data) {
            // A null or non-Config argument leaves config null, and OK then does nothing.
            this.config = _data as Config;
        }

        public override void Show(bool _firstTime) {
        }

        #endregion

        /// <summary>
        /// It is invoked by ScreenController after Show()
        /// </summary>
        public override void FadeIn(System.Action _callback) {
            _callback.Invoke();
        }

        /// <summary>
        /// It is invoked by ScreenController before the screen gets deactivated.
        /// If you want to play an animation, this is the place. When you're done,
        /// make sure you call _callback() to continue the closing process of the screen.
        /// </summary>
        public override void FadeOut(System.Action _callback) {
            _callback.Invoke();
        }

        /// <summary>
        /// Serialize the state of the instance and return it as SerializableData.
        /// Only useful if the lifecycle state breaks in a way that forces reset.
        /// </summary>
        public override SerializableData Serialize() {
            return new SerializableData(1);
        }

        /// <summary>
        /// Deserialize the instance's state from a previous SerializableData.
        /// </summary>
        /// <param name="_data"></param>
        public override void Deserialize(SerializableData _data) {
        }
    }
}
