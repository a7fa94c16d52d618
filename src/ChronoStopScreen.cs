/*
 * An overlay screen that plays StartAnim on fade-in and reports the animation's end through the
 * fade-in callback, checked each frame in Update. Init keeps the data only if it is a Config;
 * FadeOut completes at once; Reset clears the stored config and any pending callback when the
 * object is pooled.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.ui;
using aldetor.config;
using aldetor.util;
using aldetor;
using System;

namespace aldetor
{
    public class ChronoStopScreen : IScreen, IPoolingAware
    {
        public class Config : object
        {
            public Action<bool> EndedCallback;
        }

        [Header("Animations")]
        public AnimationClip StartAnim;

        Animation animationComp;
        Config config;

        System.Action AnimEndedCallback;

        void Awake()
        {
            // Update and FadeIn both need an Animation component on this same object.
            animationComp = GetComponent<Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
            config = null;
            AnimEndedCallback = null;
        }

        public override void Init(object _data)
        {
            // The as-cast leaves config null for any other data type.
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
        }

        // Update is called once per frame
        void Update()
        {
            // The callback fires once, on the first frame that no animation plays; it is cleared
            // before the call.
            if (!animationComp.isPlaying)
            {
                if (AnimEndedCallback != null)
                {
                    System.Action callback = AnimEndedCallback;
                    AnimEndedCallback = null;
                    callback();
                }
            }
        }

        public override void FadeIn(System.Action _callback)
        {
            AnimEndedCallback = _callback;
            // Played by name, so StartAnim must be registered on the Animation component.
            animationComp.Play(StartAnim.name);
        }

        public override void FadeOut(System.Action _callback)
        {
            // There is no fade-out animation; the callback runs immediately.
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
