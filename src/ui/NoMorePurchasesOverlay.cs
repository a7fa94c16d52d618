/*
 * Overlay with a shop button and a click catcher that reports how it closed, through
 * EndedCallback: true for the shop button, false for a tap outside or the back button. The
 * back-button hook is registered in Reset, button listeners are added in Show, and
 * onObjectReleased removes all of them. Reset and Show must therefore each run once per use, or
 * listeners stack. The callback is cleared before it runs, so only the first close is reported.
 */
using UnityEngine;using UnityEngine.UI;
namespace aldetor.ui
{
    public class NoMorePurchasesOverlay : IScreen, IPoolingAware
    {
        public Button Button;
        public Button ClickCatcher;

        private Config config;

        public class Config
        {
            public System.Action<bool> EndedCallback;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
            Button.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        private void OnDestroy()
        {
            // Destruction without a pool release still drops the back-button registration; button
            // listeners go away with the object.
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
            Button.onClick.AddListener(onShopButton);
        }

        /// <summary>
        /// Takes the callback out of the config before calling it, so a later tap or back press
        /// cannot report again.
        /// </summary>
        private void callEndedCallback(bool _val)
        {
            if (config != null)
            {
                if (config.EndedCallback != null)
                {
                    System.Action<bool> callback = config.EndedCallback;
                    config.EndedCallback = null;
                        callback(_val);
                }
            }
        }

        private void onShopButton()
        {
            callEndedCallback(true);
        }

        private void onClickCatcher()
        {
            callEndedCallback(false);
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
