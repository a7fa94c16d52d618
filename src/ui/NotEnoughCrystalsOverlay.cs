/*
 * Overlay that shows how many crystals are missing and reports the player's choice through
 * EndedCallback once: true for the shop button, false for a tap outside or the back button. Reset
 * registers the back button, Show writes the formatted count and adds the button listeners, and
 * onObjectReleased removes everything. Because listeners are added in Show, each Show must be
 * matched by a release before the next one. With no valid Config the text is left unchanged and
 * closing reports nothing.
 */
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class NotEnoughCrystalsOverlay : IScreen, IPoolingAware
    {
        public LocalizableText Text;
        public Button Button;
        public Button ClickCatcher;

        private Config config;

        public class Config
        {
            /// <summary>
            /// Held as a double and formatted by GameUtil.DoubleToFormatedString (passed false)
            /// before display.
            /// </summary>
            public double NeededCrystals;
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
            if(config != null)
            {
                Text.SetText(GameUtil.DoubleToFormatedString(config.NeededCrystals, false));
            }
            ClickCatcher.onClick.AddListener(onClickCatcher);
            Button.onClick.AddListener(onShopButton);
        }

        private void onShopButton()
        {
            callCloseCallback(true);
        }

        private void onClickCatcher()
        {
            callCloseCallback(false);
        }

        /// <summary>
        /// Clears EndedCallback before invoking it, so repeated taps report only the first choice.
        /// </summary>
        private void callCloseCallback(bool _val)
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
