/*
 * Confirmation overlay that shows the config text and reports true for Yes, or false for No, a tap
 * outside or the back button, through a callback that fires at most once. Button listeners are
 * attached in Show and the back-button hook in Reset; all are removed on pool release or
 * destruction. The overlay never closes itself, leaving that to the callback owner. Fading
 * completes immediately, and serialization carries no overlay state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class YesNoWarningOverlay : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action<bool> ClosedCallback;
            public string Text = string.Empty;
        }

        public Button ClickCatcher;

        Config config;
        public TutorialAwareButton YesButton;
        public TutorialAwareButton NoButton;
        public LocalizableText Text;

        void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();

            YesButton.Clicked -= onYesButton;
            NoButton.Clicked -= onNoButton;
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
            // Text changes only when a Config and a text component are present; otherwise the text
            // stays as it was.
            if (config != null && Text != null)
            {
                Text.SetText(config.Text);
            }
        }

        public override void Show(bool _firstTime)
        {
            ClickCatcher.onClick.AddListener(onClickCatcher);
            YesButton.Clicked += onYesButton;
            NoButton.Clicked += onNoButton;
        }

        private void onNoButton(TutorialAwareButton tutorialAwareButton)
        {
            callCloseCallback(false);
        }

        private void onYesButton(TutorialAwareButton tutorialAwareButton)
        {
            callCloseCallback(true);
        }

        void callCloseCallback(bool _val)
        {
            if (config != null && config.ClosedCallback != null)
            {
                // Cleared before the call, so further taps or back presses do nothing until Init
                // supplies a new config.
                Action<bool> _callback = config.ClosedCallback;
                config.ClosedCallback = null;
                _callback(_val);
            }
        }

        private void onClickCatcher()
        {
            // A tap outside the overlay counts as No.
            onNoButton(null);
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
