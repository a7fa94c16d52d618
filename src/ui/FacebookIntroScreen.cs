/*
 * Shows an introduction that offers login and reports the choice through a one-shot EndedCallback:
 * true for LoginButton, false for the click catcher or the back button. Reset registers the
 * back-button handler; onObjectReleased clears both buttons' listeners and unregisters it, and
 * OnDestroy unregisters it too. Show adds the button listeners, and Init only stores the Config
 * that is read when a choice is made.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace aldetor.ui
{
    public class FacebookIntroScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public Button LoginButton;

        /// <summary>
        /// Null until Init receives a Config; while null, choices are not reported.
        /// </summary>
        private Config config = null;

        public FacebookIntroScreen()
        {

        }

        //-------------------------------------------------------------------------------------------------
        public void onObjectReleased(GameObject _releasedObject)
        {
            // Reset
            ClickCatcher.onClick.RemoveAllListeners();
            // Listeners added in Show are removed here so a reused pooled screen does not call
            // them twice.
            LoginButton.onClick.RemoveAllListeners();


            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Unregisters on destroy as well, in case the object is destroyed without being
            // released first.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        private void onBackButton()
        {
            // Back counts as dismissing, reporting false like the click catcher.
            onClickCatcher();
        }

        //-------------------------------------------------------------------------------------------------
        public override void Init(object _data)
        {
            config = _data as Config;
        }

        //-------------------------------------------------------------------------------------------------
        public override void Show(bool _firstTime)
        {
            // Buttons are wired only once the screen is shown.
            ClickCatcher.onClick.AddListener(onClickCatcher);
            LoginButton.onClick.AddListener(onLoginButton);
        }

        //-------------------------------------------------------------------------------------------------
        private void callEndedCallback(bool _val)
        {
            // Taking and clearing the callback before calling it means only the first of login,
            // click catcher or back is reported.
            if (config != null && config.EndedCallback != null)
            {
                Action<bool> callback = config.EndedCallback;
                config.EndedCallback = null;
                callback(_val);
            }
        }

        //-------------------------------------------------------------------------------------------------
        private void onLoginButton()
        {
            callEndedCallback(true);
        }

        //-------------------------------------------------------------------------------------------------
        private void onClickCatcher()
        {
            callEndedCallback(false);
        }

        //-------------------------------------------------------------------------------------------------
        public override void FadeIn(Action _callback)
        {
            // No fade: the callback runs at once.
            _callback();
        }

        //-------------------------------------------------------------------------------------------------
        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        //-------------------------------------------------------------------------------------------------
        public override SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            return data;
        }

        //-------------------------------------------------------------------------------------------------
        public override void Deserialize(SerializableData _data)
        {
        }


        //-------------------------------------------------------------------------------------------------
        public class Config
        {
            /// <summary>
            /// Receives true when login is chosen and false on dismiss.
            /// </summary>
            public Action<bool> EndedCallback;
        }
    }
}
