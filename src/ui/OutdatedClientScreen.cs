/*
 * Screen telling the player the client is out of date. It has an update button that opens a store
 * page and can be dismissed through a click catcher or the back button. Reset registers the back
 * button and the click catcher, Show attaches the update handler, and onObjectReleased clears them
 * all; OnDestroy reuses that cleanup. The Config carries a one-shot close callback and the update
 * URL.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
namespace aldetor.ui
{

    public class OutdatedClientScreen : IScreen, IPoolingAware
    {
        public Button UpdateButton;
        public Button ClickCatcher;
        private Config config;


        public void onObjectReleased(GameObject _releasedObject)
        {
            UpdateButton.onClick.RemoveAllListeners();
            // The click catcher is optional. A layout without one cannot be dismissed by tapping
            // outside, but the back button still closes it through onClickCatcher.
            if (ClickCatcher != null)
            {
                ClickCatcher.onClick.RemoveAllListeners();
            }
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

        }

        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            if (ClickCatcher != null)
            {
                ClickCatcher.onClick.AddListener(onClickCatcher);
            }
        }

        /// <summary>
        /// ClosedCallback is cleared before it is called, so repeated taps or back presses close
        /// the screen only once.
        /// </summary>
        private void onClickCatcher()
        {
            if (config != null && config.ClosedCallback != null)
            {
                var closeCallback = config.ClosedCallback;
                config.ClosedCallback = null;
                closeCallback();
            }
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            // The handler is added on every Show and removed only on release, so two Shows in one
            // use would open the page twice per click.
            UpdateButton.onClick.AddListener(onUpdateButton);
        }

        private void onUpdateButton()
        {
            // A null config or an empty URL falls back to the built-in store link, so the button
            // always opens a page.
            if (config != null && !string.IsNullOrEmpty(config.URL))
            {
                Application.OpenURL(config.URL);
            }
            else
            {
                Application.OpenURL("market://details?id=com.example.spaceclicker");
            }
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

        public class Config
        {
            public Action ClosedCallback;
            public string Version;
            public string URL;

            public Config()
            {

            }
        }

    }

}
