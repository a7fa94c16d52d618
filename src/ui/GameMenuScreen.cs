using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    /// <summary>
    /// Closed by its click catcher or the device back button; both go through the one-shot
    /// CloseCallback from the config.
    /// </summary>
    public class GameMenuScreen : IScreen, IPoolingAware {
        public class Config {
            public System.Action CloseCallback;
        }

        public Button ClickCatcher;

        public GameMenuCloudSaveWarning CloudWarning;
        
        private Config config;
        private bool eventsRegistered;
        
        #region CALLBACKS ON/OFF

        /// <summary>
        /// Unsubscribe callbacks, pooledobject call.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject) {
            unregisterEvents();
        }

        private void OnDestroy() {
            unregisterEvents();
        }
        
        /// <summary>
        /// Shared by pool release and OnDestroy so either path drops the listeners; clearing
        /// eventsRegistered lets the next Reset register them again.
        /// </summary>
        private void unregisterEvents() {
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
            // Reset can run again on a reused screen; the flag keeps listeners from being added
            // twice.
            if (!eventsRegistered) {
                ClickCatcher.onClick.AddListener(onClickCatcher);
                Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
                eventsRegistered = true;
            }

            // Runs on every Reset, not only on first registration.
            CloudWarning.CheckWarning();
        }

        private void onBackButton() {
            onClickCatcher();
        }

        private void onClickCatcher() {
            // Ignored while the tutorial disallows "CLICK_CATCHER".
            if (TutorialManager.Instance.IsButtonAllowed("CLICK_CATCHER")) {
                if (this.config?.CloseCallback != null) {
                    // Cleared before invoking so a second tap or back press during closing cannot
                    // run it again.
                    var callback = this.config.CloseCallback;
                    this.config.CloseCallback = null;
                    callback.Invoke();
                }
            }
        }

        public override void Init(object _data) {
            // A null or non-Config argument leaves config null, and closing then does nothing.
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
