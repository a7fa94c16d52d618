/*
 * Asks the player to confirm leaving the game and reports the answer through a one-shot
 * EndedCallback: true for YesButton, false for NoButton, the click catcher or the back button.
 * Reset registers the back-button handler, and onObjectReleased, also run by OnDestroy,
 * unregisters it. Show adds the three button listeners, and Init stores the Config that
 * callEndedCallback reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace aldetor.ui
{
    public class ExitGameScreen : IScreen, IPoolingAware
    {
        public Button YesButton;
        public Button NoButton;
        public Button ClickCatcher;

        /// <summary>
        /// Null until Init receives a Config; while null, no button reports anything.
        /// </summary>
        private Config config = null;

        public ExitGameScreen()
        {

        }

        //-------------------------------------------------------------------------------------------------
        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Runs the release cleanup so the back-button registration does not outlive the
            // object.
            onObjectReleased(null);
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
            // Buttons are wired only when the screen is shown, so presses before Show reach no
            // handler.
            YesButton.onClick.AddListener(onYesButton);
            NoButton.onClick.AddListener(onNoButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        //-------------------------------------------------------------------------------------------------
        private void callEndedCallback(bool _val)
        {
            // If Yes and the click catcher both fire, the first call takes and clears the
            // callback, so only one answer is delivered.
            if (config != null && config.EndedCallback != null)
            {
                Action<bool> callback = config.EndedCallback;
                config.EndedCallback = null;
                callback(_val);
            }
        }

        //-------------------------------------------------------------------------------------------------
        private void onClickCatcher()
        {
            // Tapping outside gives the same answer as No.
            callEndedCallback(false);
        }

        //-------------------------------------------------------------------------------------------------
        private void onNoButton()
        {
            callEndedCallback(false);
        }

        //-------------------------------------------------------------------------------------------------
        private void onYesButton()
        {
            callEndedCallback(true);
        }

        //-------------------------------------------------------------------------------------------------
        public override void FadeIn(Action _callback)
        {
            // No fade: the callback runs at once, so the caller continues within the same call.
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
            /// Receives true to exit and false to stay, then is cleared.
            /// </summary>
            public Action<bool> EndedCallback;
        }
    }
}
