/*
 * A screen whose fade-in plays StartAnim and reports completion only after that clip has finished.
 * It does this by storing the callback and checking the Animation component each frame in Update.
 * Fade-out completes at once. Init keeps the passed Config, or null when the data is not a Config.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
    [RequireComponent(typeof(Animation))]
    public class PlayerDiedScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action<bool> EndedCallback;
        }

        [Header("Animations")]
        public AnimationClip StartAnim;

        private Animation animationComp;
        private Config config;
        private Action AnimEndedCallback;

        void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        /// <summary>
        /// Clearing AnimEndedCallback keeps a reused screen from firing a callback left over from
        /// an earlier fade-in.
        /// </summary>
        public void Reset()
        {
            config = null;
            AnimEndedCallback = null;
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
        }

        void Update()
        {
            // The stored callback is cleared and called once after the clip ends.
            if (!animationComp.isPlaying && AnimEndedCallback != null)
            {
                Action callback = AnimEndedCallback;
                AnimEndedCallback = null;
                callback();
            }
        }

        public override void FadeIn(Action _callback)
        {
            // Only one pending callback is kept; a second FadeIn before the clip ends replaces the
            // first one.
            AnimEndedCallback = _callback;
            animationComp.Play(StartAnim.name);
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
