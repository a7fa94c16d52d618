using System;
using UnityEngine;
using aldetor.config;

namespace aldetor.ui
{
    /// <summary>
    /// Unlock notice queued by AchievementContext.ShowNotify: it plays its default clip and reports
    /// the end through the config once the clip has stopped.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class AchievementUnlockedScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public AchievementConfig achievement;
            public AchievementRank rank;
            public Action EndedCallback;
        }

        private Animation animationcomp;

        private Config config;

        void Awake()
        {
            animationcomp = GetComponent<Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
            config = null;
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
        }

        /// <summary>
        /// The callback pops this screen, so it is cleared before it runs and fires only once.
        /// </summary>
        void Update()
        {
            if (!animationcomp.isPlaying && config != null && config.EndedCallback != null)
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
