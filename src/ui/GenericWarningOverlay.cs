/*
 * Shows a warning overlay that closes through the close button, the click catcher or the back
 * button. Reset registers the back-button callback and Show adds the two click listeners. All
 * three paths end in onCloseButton, which runs the ClosedCallback passed to Init. onObjectReleased
 * removes everything again.
 */
using aldetor;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class GenericWarningOverlay : IScreen, IPoolingAware {
        public class Config {
            public System.Action ClosedCallback;
        }

        public Button ClickCatcher;
        public TutorialAwareButton Closebutton;

        private Config config;
        
        /// <summary>
        /// Destruction reuses the release path, so the back-button callback and button listeners
        /// are removed even when the object never returns to the pool.
        /// </summary>
        private void OnDestroy() {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject) {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            Closebutton.Clicked -= onCloseButton;
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }
        
        private void onBackButton() {
            onClickCatcher();
        }

        #region GENERIC

        public override void Init(object _data) {
            this.config = _data as Config;
        }

        public override void Show(bool _firstTime) {
            ClickCatcher.onClick.AddListener(onClickCatcher);
            Closebutton.Clicked += onCloseButton;
        }

        private void onCloseButton(TutorialAwareButton _tutorialAwareButton) {
            if (this.config != null && this.config.ClosedCallback != null) {
                // Clearing the callback before invoking it makes repeated clicks or back presses
                // run it only once until Init supplies a new Config. A null or non-Config Init
                // argument leaves nothing to call.
                var callback = this.config.ClosedCallback;
                this.config.ClosedCallback = null;
                callback.Invoke();
            }
        }

        private void onClickCatcher() {
            onCloseButton(null);
        }

        #endregion

        /// <summary>
        /// Both fades finish at once, so the controller proceeds without delay.
        /// </summary>
        public override void FadeIn(System.Action _callback) {
            _callback.Invoke();
        }

        public override void FadeOut(System.Action _callback) {
            _callback.Invoke();
        }

        public override SerializableData Serialize() {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data) {
        }
    }
}
