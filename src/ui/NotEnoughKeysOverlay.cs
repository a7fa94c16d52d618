/*
 * Overlay telling the player how many keys they lack; it reports through ClosedCallback: true for
 * the shop button, false for the close button, a tap outside, or the back button. The click
 * catcher and back button are wired in Reset, and the shop and close buttons in Show, which also
 * writes Config.Count into the text. onObjectReleased undoes both sets. MineralChestUI fills Count
 * with the shortfall and pops this overlay from its callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class NotEnoughKeysOverlay : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public LocalizableText CountDescription;
        public TutorialAwareButton ShopButton;
        public TutorialAwareButton CloseButton;

        private Config config;

        public class Config
        {
            public System.Action<bool> ClosedCallback;

            /// <summary>
            /// Number of missing keys shown in CountDescription.
            /// </summary>
            public int Count;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            CloseButton.Clicked -= onCloseButton;
            ShopButton.Clicked -= onshopButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        /// <summary>
        /// Clears ClosedCallback before calling it, so the overlay reports only once even if
        /// several close paths fire.
        /// </summary>
        private void callClosedCallback(bool _val)
        {
            if (config != null)
            {
                if (config.ClosedCallback != null)
                {
                    System.Action<bool> callback = config.ClosedCallback;
                    config.ClosedCallback = null;
                        callback(_val);
                }
            }
        }

        private void onshopButton(TutorialAwareButton _tutorialAwareButton)
        {
            callClosedCallback(true);
        }

        private void onCloseButton(TutorialAwareButton _tutorialAwareButton)
        {
            callClosedCallback(false);
        }

        private void onClickCatcher()
        {
            // A tap outside counts as closing without going to the shop; null stands in for the
            // button argument, which is not used.
            onCloseButton(null);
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
            CloseButton.Clicked += onCloseButton;
            ShopButton.Clicked += onshopButton;

            if (config != null)
            {
                CountDescription.SetText(config.Count);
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
