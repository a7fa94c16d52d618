/*
 * Shows a rating prompt and reports the player's choice once through a Config callback. The yes
 * button reports Rate, the no button reports No, and a tap outside or the back button reports
 * NoAnswer, but only after the popup has been open for more than a second. Show resets the timer
 * and attaches the button listeners, Reset resets it and registers the back handler, and pool
 * release or destruction unregisters them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace aldetor.ui
{
    public class RatingPopupScreen : IScreen, IPoolingAware
    {
        public IScreen YesScreen;
        public IScreen NoScreen;

        public enum RatingResult
        {
            NoAnswer,
            Yes,
            No,
            Rate,
            Mail
        }

        public Button ClickCatcher;
        public Button YesButton;
        public Button NoButton;

        private Config config;

        /// <summary>
        /// Seconds since Show or Reset, advanced in Update; it guards the dismiss path against taps
        /// right after the popup opens.
        /// </summary>
        private float timeElapsed;

        public class Config
        {
            public Action<RatingResult> EndedCallback;
        }

        public RatingPopupScreen()
        {
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            YesButton.onClick.RemoveAllListeners();
            NoButton.onClick.RemoveAllListeners();
            ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy()
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            timeElapsed = 0.0f;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Show(bool _firstTime)
        {
            timeElapsed = 0.0f;
            YesButton.onClick.AddListener(onYesButton);
            NoButton.onClick.AddListener(onNoButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void callEndedCallback(RatingResult _result)
        {
            // Clearing EndedCallback before invoking it reports a result at most once, even if
            // several buttons fire.
            if (config != null && config.EndedCallback != null)
            {
                Action<RatingResult> callback = config.EndedCallback;
                config.EndedCallback = null;
                callback(_result);
            }
        }

        private void onClickCatcher()
        {
            // For example, a back press at 0.6 s is dropped and leaves the popup open, while one
            // at 1.2 s reports NoAnswer.
            if (timeElapsed > 1.0f)
            {
                callEndedCallback(RatingResult.NoAnswer);
            }
        }

        private void onYesButton()
        {
            callEndedCallback(RatingResult.Rate);
        }

        private void onNoButton()
        {
            callEndedCallback(RatingResult.No);
        }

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

        void Update()
        {
            timeElapsed += Time.deltaTime;
        }
    }
}
