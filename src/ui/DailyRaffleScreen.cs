using System;
using UnityEngine;

namespace aldetor.ui
{
    /// <summary>
    /// Daily raffle screen, pushed by LevelNotifications and GameMenuFriends. The back key ends it
    /// through the config's EndedCallback, once.
    /// </summary>
    public class DailyRaffleScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action EndedCallback;
        }

        private Config config;

        void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// The callback is cleared before it runs, so repeated back presses end the screen only
        /// once.
        /// </summary>
        private void onBackButton()
        {
            if (config != null && config.EndedCallback != null)
            {
                Action callback = config.EndedCallback;
                config.EndedCallback = null;
                callback();
            }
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
