/*
 * Shows a broadcast message as a pooled menu screen that ends on a tap or the back button. Init
 * takes a Config whose EndedCallback runs at most once; Reset registers the back-button handler,
 * Show attaches the tap listener, and releasing the object to the pool removes both. Fading
 * completes at once and Deserialize reads nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor.brabemex;

namespace aldetor.ui
{
    public class BroadcastMessageScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public DateTime time;

        private Config config;

        public class Config
        {
            public Action EndedCallback;
        }

        public BroadcastMessageScreen()
        {
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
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

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void onClickCatcher()
        {
            // The callback is cleared before it runs, so a second tap, a back press or a
            // re-entrant call does nothing.
            if (config != null && config.EndedCallback != null)
            {
                Action callback = config.EndedCallback;
                config.EndedCallback = null;
                callback();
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
    }
}
