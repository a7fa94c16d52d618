/*
 * Runs a purchase popup that shows the bought amount and plays a start, a loop and an end
 * animation. Init fills the amount label from the Config. Show plays StartClip and listens for
 * clicks on ClickCatcher, and Update switches to LoopClip once StartClip stops. A click counts
 * only during Loop: it plays EndClip, and once that stops Update invokes EndedCallback. Releasing
 * the object to the pool removes the click listener that Show added.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class PremiumPurchaseScreen : IScreen, IPoolingAware
    {
        [Header("Animations")] 
        public AnimationClip StartClip;

        public AnimationClip LoopClip;
        public AnimationClip EndClip;
        
        [Header("Item")] 
        public LocalizableText ItemAmount;
        public Button ClickCatcher;
        
        private Config config;
        private Animation animationComp;
        private States state;

        private void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            // Show adds a listener on every call, so clearing them here stops a reused instance
            // from also reacting through an earlier registration.
            ClickCatcher.onClick.RemoveAllListeners();
        }

        public void Reset()
        {
            config = null;
            state = States.FadeIn;
        }

        public override void Init(object _data)
        {
            config = _data as Config;

            if (config != null)
            {
                // double.ToString uses the current culture, so 2.5 may appear as "2,5" in some
                // locales.
                ItemAmount.SetText(config.Amount.ToString());
            }
        }

        public override void Show(bool _firstTime)
        {
            state = States.FadeIn;
            animationComp.Play(StartClip.name);
            ClickCatcher.onClick.AddListener(onButtonClicked);
        }

        private void Update()
        {
            switch (state)
            {
                case States.FadeIn:
                    if (!animationComp.isPlaying)
                    {
                        animationComp.Play(LoopClip.name);
                        state = States.Loop;
                    }
                    break;
            }
            
            // A null config or callback just skips the notification.
            if (state == States.FadeOut && !animationComp.isPlaying)
            {
                if (config != null && config.EndedCallback != null)
                {
                    config.EndedCallback.Invoke();
                }
            }
        }

        private void onButtonClicked()
        {
            // Clicks during StartClip or after EndClip has started are ignored, so a click cannot
            // skip the intro or restart the ending.
            if (state == States.Loop)
            {
                animationComp.Play(EndClip.name);
                state = States.FadeOut;
            }
        }

        public override void FadeIn(Action _callback)
        {
            // Completes at once, because the popup's own clips play its transitions.
            _callback.Invoke();
        }

        public override void FadeOut(Action _callback)
        {
            _callback.Invoke();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }

        public class Config
        {
            public Action EndedCallback;

            public double Amount;
        }

        private enum States
        {
            FadeIn,
            Loop,
            FadeOut,
        }
    }
}
