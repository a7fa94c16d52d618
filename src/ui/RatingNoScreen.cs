/*
 * Screen with a support button and a click catcher that pops itself and reports Mail for support,
 * or No for a tap outside or the back button, to the caller's callback. Button listeners are added
 * in Show and removed on pool release. The back-button hook is registered in Reset and removed on
 * release or destruction. Fading completes immediately, and serialization returns a fixed
 * SerializableData carrying no screen state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class RatingNoScreen : IScreen, IPoolingAware
    {
        public Button SupportButton;
        public Button ClickCatcher;


        public class Config
        {
            public Action<RatingPopupScreen.RatingResult> EndedCallback;
        }

        Config config;


        public override void Init(object _data)
        {
            // Any object that is not a Config leaves config null, and then no result is ever
            // reported.
            config = _data as Config;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            SupportButton.onClick.RemoveAllListeners();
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
            ClickCatcher.onClick.AddListener(onClickCatcher);
            SupportButton.onClick.AddListener(onSupportButton);
        }

        void callEndedCallback(RatingPopupScreen.RatingResult _result)
        {
            if (config != null && config.EndedCallback != null)
            {
                // The callback is cleared before it is invoked, so a later tap or back press
                // reports nothing and the result fires at most once per config.
                Action<RatingPopupScreen.RatingResult> _callback = config.EndedCallback;
                config.EndedCallback = null;
                _callback(_result);
            }
        }

        private void onSupportButton()
        {
            // The pop request is made before the result is reported, so anything the callback
            // opens comes after this screen's pop.
            ScreenController.PopScreen(null);
            callEndedCallback(RatingPopupScreen.RatingResult.Mail);
        }

        void onClickCatcher()
        {
            ScreenController.PopScreen(null);
            callEndedCallback(RatingPopupScreen.RatingResult.No);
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
