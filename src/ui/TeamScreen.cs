using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    /// <summary>
    /// Closed by the click catcher or the device back button, both running the one-shot
    /// CloseCallback.
    /// </summary>
    public class TeamScreen : IScreen, IPoolingAware {
        public class Config {
            public System.Action CloseCallback;
        }

        public Button ClickCatcher;

        private Config config;
        private bool eventsRegistered;

        #region CALLBACKS ON/OFF

        /// <summary>
        /// Unsubscribe callbacks, pooledobject call.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject) {
            // Only pool release removes these; clearing the flag lets Reset register them again on
            // reuse.
            ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            eventsRegistered = false;
        }

        #endregion

        #region GENERIC

        /// <summary>
        /// Registers events. IPoolable.
        /// </summary>
        public void Reset() {
            // Reset may repeat on the same instance; the flag keeps listeners single.
            if (!eventsRegistered) {
                ClickCatcher.onClick.AddListener(onClickCatcher);
                Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
                eventsRegistered = true;
            }
        }

        private void onBackButton() {
            onClickCatcher();
        }

        private void onClickCatcher() {
            if (this.config?.CloseCallback != null) {
                var callback = this.config.CloseCallback;
                // Cleared before invoking so a tap and a back press together still close once.
                this.config.CloseCallback = null;
                callback.Invoke();
            }
        }

        public override void Init(object _data) {
            // A null or non-Config argument leaves config null, so closing does nothing.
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
