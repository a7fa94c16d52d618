/*
 * Shows a purchase-failure overlay with either a user-cancelled message or an error text chosen by
 * the failure reason, and closes through a one-shot callback. The pooling hooks work in pairs:
 * Reset registers the back-button handler, and onObjectReleased unregisters it and strips the
 * click listeners that Init added, so a reused instance keeps no old handlers. The on-screen
 * button and the device back button both end in onButtonClicked.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class PurchaseFailedScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action CloseCallback;
            public PurchaseFailureReason Reason;
        }

        public LocalizableText UserCanencelledText;
        public LocalizableText ErrorText;
        public Button Button;

        private Config config;

        public void onObjectReleased(GameObject _releasedObject)
        {
            Button.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy()
        {
            // Unregisters here as well, for an instance that is destroyed without being released
            // back to the pool.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        void onBackButton()
        {
            onButtonClicked();
        }

        /// <summary>
        /// A null or non-Config argument leaves config null; the listener is still added, but no
        /// text is switched and clicks do nothing.
        /// </summary>
        public override void Init(object _data)
        {
            config = _data as Config;

            Button.onClick.AddListener(onButtonClicked);
            if (config != null)
            {
                if (config.Reason == PurchaseFailureReason.UserCancelled)
                {
                    UserCanencelledText.gameObject.SetActive(true);
                    ErrorText.gameObject.SetActive(false);
                }
                else
                {
                    UserCanencelledText.gameObject.SetActive(false);
                    // Passes the reason's underlying integer enum value to SetText.
                    ErrorText.SetText((int)(config.Reason));
                    ErrorText.gameObject.SetActive(true);

                }
            }
        }

        private void onButtonClicked()
        {
            if (config != null)
            {
                if (config.CloseCallback != null)
                {
                    // The callback is cleared before it runs, so a second click or back press
                    // during closing finds null and does nothing.
                    Action callback = config.CloseCallback;
                    config.CloseCallback = null;
                    callback();
                }
            }
        }

        public override void Show(bool _firstTime)
        {

        }

        public override void FadeIn(Action _callback)
        {
            // There is no fade animation; the callback completes at once.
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
