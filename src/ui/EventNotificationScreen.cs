/*
 * EventScreenConfig is the data handed to Init by whoever pushes an event screen: the event config
 * plus a close callback. The notification screen sends its Play click to EventContext.OnBossButton
 * with the event id. A tap on the click catcher or the back button calls the close callback with
 * false. Reset registers the catcher and back handlers, Show adds the Play handler, and
 * onObjectReleased removes all three. Fades finish at once, and serialization stores only the
 * default data type.
 */
using System;
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class EventScreenConfig {
        /// <summary>
        /// Is called when the screen has closed.
        /// </summary>
        public Action<bool> ClosedCallback;

        /// <summary>
        /// The current event config.
        /// </summary>
        public EventConfig EventConfig;
    }
    
    public class EventNotificationScreen : IScreen, IPoolingAware {
        
        public Button ClickCatcher;
        public TutorialAwareButton PlayButton;
        
        /// <summary>
        /// The window config.
        /// </summary>
        private EventScreenConfig config;

        void OnDestroy() {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject) {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            PlayButton.Clicked -= onPlayButton;
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onclickCatcher);
        }

        private void onclickCatcher() {
            if (config != null && config.ClosedCallback != null) {
                // The callback is cleared before it runs, so a second tap or back press, even one
                // raised inside the callback, cannot close the screen twice.
                var tmp = config.ClosedCallback;
                config.ClosedCallback = null;
                tmp(false);
            }
        }

        private void onBackButton() {
            onclickCatcher();
        }

        public override void Init(object _data) {
            // Data of any other type leaves config null, and every handler then does nothing.
            config = _data as EventScreenConfig;
        }

        public override void Show(bool _firstTime) {
            // This is only undone in onObjectReleased, so each extra Show without a release adds
            // another Play subscription.
            PlayButton.Clicked += onPlayButton;
        }

        private void onPlayButton(TutorialAwareButton _obj) {
            if (config != null) {
                EventContext.Instance.OnBossButton(config.EventConfig.Id);
            }
        }

        public override void FadeIn(Action _callback) {
            _callback();
        }

        public override void FadeOut(Action _callback) {
            _callback();
        }

        public override SerializableData Serialize() {
            return new SerializableData((int) DataTypes.DEFAULT);
        }

        public override void Deserialize(SerializableData _data) { }
    }
}
