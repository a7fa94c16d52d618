/*
 * Shows an overlay offering to share an invite and reports the choice through a one-shot
 * ClosedCallback: true when ShareButton is clicked, false from the click catcher or the back
 * button. Reset hooks the back button and click catcher, Show hooks ShareButton, and
 * onObjectReleased, also run from OnDestroy, removes all three. Init only stores the Config, so it
 * must be set before a press for anything to be reported.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System;

using aldetor;
using aldetor.transaction;

namespace aldetor.ui
{
    public class DeeplinkShareInviteOverlay : IScreen, IPoolingAware
    {

        // Buttons
        public Button ClickCatcher;
        public TutorialAwareButton ShareButton;


        // Variables
        Config config = null;

        // Use this for initialization
        public DeeplinkShareInviteOverlay()
        {

        }

        private void OnDestroy()
        {
            // Reuses the release cleanup so the back-button registration does not outlive a
            // destroyed object; the argument is not used there.
            onObjectReleased(null);
        }

        //---------------------------------------------------------------------------------------
        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            // Removing a handler that was never added does nothing, so this also works when Show
            // never ran.
            ShareButton.Clicked -= onShareButton;
        }

        //---------------------------------------------------------------------------------------
        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        //---------------------------------------------------------------------------------------
        public override void Init(object _data)
        {
            config = _data as Config;
        }

        //---------------------------------------------------------------------------------------
        public override void Show(bool _firstTime)
        {
            // The share handler is added here rather than in Reset, so sharing only reacts once
            // the overlay is shown.
            ShareButton.Clicked += onShareButton;
        }

        //---------------------------------------------------------------------------------------
        void callClosedcallback(bool _val)
        {
            // Taking and clearing the callback before calling it means only the first of share,
            // click catcher or back is reported.
            if (config != null && config.ClosedCallback != null)
            {
                Action<bool> callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(_val);
            }
        }

        //---------------------------------------------------------------------------------------
        private void onClickCatcher()
        {
            callClosedcallback(false);
        }

        //---------------------------------------------------------------------------------------
        private void onBackButton()
        {
            // Back is handled the same as tapping outside, reporting false.
            onClickCatcher();
        }

        //-------------------------------------------------------------------------------------------------
        private void onShareButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The button passed in is not used; any share click reports true.
            callClosedcallback(true);
        }

        //---------------------------------------------------------------------------------------
        public override void FadeIn(Action _callback)
        {
            // No fade: the callback runs at once.
            _callback();
        }

        //---------------------------------------------------------------------------------------
        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        //--------------------------------------------------------------------------------------- 
        public override SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            return data;
        }

        //---------------------------------------------------------------------------------------
        public override void Deserialize(SerializableData _data)
        {

        }

        //---------------------------------------------------------------------------------------
        public class Config
        {
            /// <summary>
            /// Receives true for share and false for dismiss, at most once.
            /// </summary>
            public Action<bool> ClosedCallback;
        }
    }

}
