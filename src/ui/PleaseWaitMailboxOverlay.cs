/*
 * Shows a modal wait overlay until the mailbox data has loaded. Update polls MailboxManager every
 * frame and reports true once DataLoaded is set. Cancel, the click catcher and the back button all
 * report false. The caller's ClosedCallback runs at most once per Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using aldetor;
using aldetor.ui;
using aldetor.config;

namespace aldetor.ui
{
    public class PleaseWaitMailboxOverlay : IScreen, IPoolingAware
    {
        public class Config
        {
            /// <summary>
            /// Receives true when loading finished, or false when the player cancelled.
            /// </summary>
            public Action<bool> ClosedCallback;
        }

        public Button ClickCatcher;
        public TutorialAwareButton CancelButton;

        

        private Config config;
        
        public void onObjectReleased(GameObject _releasedObject)
        {
            // Undoes each hook added in Reset, so a pooled reuse starts clean.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.RemoveAllListeners();
            CancelButton.Clicked -= onCancelButton;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.AddListener(onClickCatcher);

            CancelButton.Clicked += onCancelButton;
        }

        private void callCloseCallback(bool _val)
        {
            if (config != null && config.ClosedCallback != null)
            {
                Action<bool> tmp = config.ClosedCallback;
                // Cleared before the call, so if loading and a cancel land together only the first
                // one counts, and Update stops reporting after that.
                config.ClosedCallback = null;
                tmp(_val);
            }
        }

        private void onCancelButton(TutorialAwareButton _tutorialAwareButton)
        {
            callCloseCallback(false);
        }

        private void onClickCatcher()
        {
            // Passes null because the handler ignores its button argument.
            onCancelButton(null);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }


        private void Update()
        {
            // The data may already be loaded on the first frame, in which case the overlay closes
            // at once with true.
            if (MailboxManager.Instance.DataLoaded)
                callCloseCallback(true);
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
         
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
