/*
 * Shows the follow-up after a positive rating answer, with a rate button plus tap-away and back
 * dismissal. Either path first pops this screen from its own ScreenController and then reports
 * Rate or Yes through the Config callback, which runs at most once. Listeners are attached in Show
 * and the back handler in Reset; pool release removes them and destruction unregisters the back
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace aldetor.ui
{
	public class RatingYesScreen : IScreen, IPoolingAware
	{
        public Button RateButton;

        public Button ClickCatcher;

        /// <summary>
        /// Set from Init; when the data is not a RatingYesScreen.Config it is null, so the screen
        /// still pops but reports nothing.
        /// </summary>
        private RatingYesScreen.Config config;

        public class Config
        {
            public Action<RatingPopupScreen.RatingResult> EndedCallback;
        }

        public RatingYesScreen()
        {
        }

        public override void Init(object _data)
        {
            config = _data as RatingYesScreen.Config;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            RateButton.onClick.RemoveAllListeners();
            ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy()
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Show(bool _firstTime)
        {
            RateButton.onClick.AddListener(onRateButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void callEndedCallback(RatingPopupScreen.RatingResult _result)
        {
            if (config != null && config.EndedCallback != null)
            {
                Action<RatingPopupScreen.RatingResult> callback = config.EndedCallback;
                config.EndedCallback = null;
                callback(_result);
            }
        }

        private void onClickCatcher()
        {
            // Tap-away and back press both end here, so dismissing counts as Yes rather than Rate.
            this.ScreenController.PopScreen (null);
            callEndedCallback(RatingPopupScreen.RatingResult.Yes);
        }

        private void onRateButton()
        {
            this.ScreenController.PopScreen (null);
            callEndedCallback(RatingPopupScreen.RatingResult.Rate);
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
    }
}
