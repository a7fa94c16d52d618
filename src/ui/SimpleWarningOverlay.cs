/*
 * A warning overlay closed by its close button, a click on the catcher, or the device back button,
 * all ending in the same one-shot ClosedCallback. Reset registers the back-button handler and Init
 * adds the click handlers; onObjectReleased removes all three so a pooled instance can be reused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class SimpleWarningOverlay : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action ClosedCallback;
        }

        public Button ClickCatcher;
        public TutorialAwareButton CloseButton;

        private Config config;

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            CloseButton.Clicked -= onCloseButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as Config;

            ClickCatcher.onClick.AddListener(onClickCatcher);
            CloseButton.Clicked += onCloseButton;
        }

        private void onCloseButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (config != null)
            {
                if (config.ClosedCallback != null)
                {
                    // The callback is cleared before it is invoked, so a second trigger while
                    // closing does nothing.
                    Action callback = config.ClosedCallback;
                    config.ClosedCallback = null;
                    callback();
                }
            }
        }

        private void onClickCatcher()
        {
            // Passes null because the button argument is not used.
            onCloseButton(null);
        }

        public override void Show(bool _firstTime)
        {

        }

        /// <summary>
        /// Completes at once, with no animation.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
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
