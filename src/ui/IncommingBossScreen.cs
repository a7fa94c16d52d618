/*
 * A screen that plays its Animation component's default clip, at double speed when the Config asks
 * for fast mode. Update calls the Config's EndedCallback whenever that clip is not playing.
 * Fade-in and fade-out complete at once, and the screen saves no state.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
    [RequireComponent(typeof(Animation))]
    public class IncommingBossScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action EndedCallback;

            public bool FastMode;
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
            if(config != null && config.FastMode)
            {
                // The speed is set in both branches, so a reused screen does not keep an earlier
                // fast setting.
                animationcomp[animationcomp.clip.name].speed = 2.0f;
            }
            else 
            {
                animationcomp[animationcomp.clip.name].speed = 1.0f;
            }

        }

        public override void Show(bool _firstTime)
        {
        }

        void Update()
        {
            // Nothing is called when Init received data that is not a Config, since config then
            // stays null.
            if (!animationcomp.isPlaying && config != null && config.EndedCallback != null)
            {
                config.EndedCallback();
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
