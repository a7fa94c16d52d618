/*
 * Shows an overlay that offers free crystals for watching an ad, and reports the outcome to its
 * opener through a one-shot bool callback. The callback gets true when the ad UI raises AdWatched
 * and false when the close or back button is used. Pooling drives the wiring: Reset subscribes the
 * ad, close and back-button handlers, and onObjectReleased removes them, so each reuse starts with
 * one set of handlers. Init stores the Config, and Update runs every frame to lock the close
 * button while an ad plays.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor;
using aldetor.util;
using System;
using UnityEngine.EventSystems;

namespace aldetor.ui
{
    public class FreeCrystalScreen : IScreen, IPoolingAware
    {

        public TutorialAwareButton CloseButton;
        public LocalizableText Amount;

        private Config config;
        public FreeCrystalAdUI AdUi;

        /// <summary>
        /// Undoes every subscription made in Reset. If Reset ran twice without a release in
        /// between, each handler would be attached twice and would fire twice.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            AdUi.OnRelease();
            AdUi.AdWatched -= onAdWatched;
            CloseButton.Clicked -= OnCloseButton;
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            AdUi.OnReset();
            AdUi.AdWatched += onAdWatched;
            CloseButton.Clicked += OnCloseButton;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onAdWatched()
        {
            callCloseCallback(true);
        }

        public override void Init(object _data)
        {
            // An argument that is missing or of another type leaves config null. In that case the
            // close callback never fires and the amount text stays as it was.
            config = _data as Config;
            if (config != null)
            {
                Amount.SetText( GameUtil.DoubleToFormatedString(10, false));
            }
        }

        public override void Show(bool _firstTime)
        {

        }

        private void onBackButton()
        {
            OnCloseButton(null);
        }

        /// <summary>
        /// ClosedCallback is cleared before it is invoked, so the opener gets at most one answer
        /// even if an ad completion and a close click both arrive.
        /// </summary>
        private void callCloseCallback(bool _val)
        {
            if (config != null && config.ClosedCallback != null)
            {
                var closeCallback = config.ClosedCallback;
                config.ClosedCallback = null;
                closeCallback(_val);
            }
        }

        private void updateButtonState()
        {
            if (IronSrcHelper.Instance.IsWatching)
            {
                CloseButton.Button.interactable = false;
            }
            else
            {
                CloseButton.Button.interactable = true;
            }
        }

        private void OnCloseButton(TutorialAwareButton _tutorialAwareButton)
        {
            callCloseCallback(false);
        }

        /// <summary>
        /// The state is polled every frame, so the close button turns off as soon as IronSrcHelper
        /// reports an ad in progress and turns back on when it ends.
        /// </summary>
        private void Update()
        {
            updateButtonState();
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

        public override void Deserialize (SerializableData _data)
        {
        }

        public class Config
        {

            public Action<bool> ClosedCallback;

            public Config()
            {

            }
        }

    }
}
