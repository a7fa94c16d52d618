/*
 * Shows rewards on placeholders and, after a tap or the back button, takes them away in three
 * fade-out steps. Init fills the placeholders from the Config and plays the fade-in, and Update
 * switches to the loop clip when it ends. A tap during the loop starts the fade-out. For each
 * index, the fade-out flies particles from that placeholder to its HUD target, runs the reward's
 * transaction and plays that index's clip, moving on when the clip ends. After the third clip, the
 * closed callback runs. Reset and onObjectReleased attach and detach the input handlers.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class MultiRewardFX : IScreen, IPoolingAware 
    {
        public enum State
        {
            None,
            FadeIn,
            Loop,
            FadeOut
        }

        [Serializable]
        public class RewardUIDefinition
        {
            public LocalizableText     Count;
            public Image Image;
            public Image Highlight;
        }
        
        /// <summary>
        /// Filled by the caller through AddReward; the order of the calls decides which placeholder
        /// and which fade-out step each reward gets.
        /// </summary>
        public class Config
        {
            public class RewardConfig
            {
                public Sprite   sprite;
                public double   amount;
                public Prefetchable HudIcon;
                public HudPositionHelper.Type UITarget;
                public HudPositionHelper.Type IconTarget;
                public bool overrideHudIcon;
                public Action transaction;
            }
            
            private List<RewardConfig> rewards = new List<RewardConfig>();
            
            public Action ClosedCallback;
        
            public void AddReward(
                Sprite                      _image,
                double                      _amount,
                Prefetchable                _hudIcon,
                HudPositionHelper.Type      _uiTarget,
                bool                        _overrideHudIcon,
                Action _transaction
            )
            {
                var newReward = new RewardConfig();
                newReward.sprite = _image;
                newReward.amount = _amount;
                newReward.HudIcon = _hudIcon;
                newReward.UITarget = _uiTarget;
                // IconTarget starts out equal to UITarget and is the value used as the particles'
                // destination.
                newReward.IconTarget = _uiTarget;
                newReward.overrideHudIcon = _overrideHudIcon;
                newReward.transaction = _transaction;
                rewards.Add(newReward);
            }

            public void Clear()
            {
                rewards.Clear();
            }

            /// <summary>
            /// Out-of-range indices return null, so placeholders beyond the reward count are left
            /// untouched and fade out without particles or a transaction.
            /// </summary>
            public RewardConfig Get(int _idx)
            {
                if ((_idx>=0) && (_idx<rewards.Count))
                {
                    return rewards[_idx];
                }
                return null;
            }
        }

        public Animation AnimationComp;
        public AnimationClip FadeInClip;
        public AnimationClip LoopClip;

        public List<RewardUIDefinition> ItemPlaceHolder = new List<RewardUIDefinition>();
        public Button ClickCatcher;

        public List<AnimationClip> FadeOutClips = new List<AnimationClip>();

        Config          config;
        State           state;

        /// <summary>
        /// Index of the reward and fade-out clip being played; it runs 0, 1, 2, and reaching 3 ends
        /// the sequence.
        /// </summary>
        int             fadeOutIdx;

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
        }

        public void Reset()
        {
            // Paired with onObjectReleased, which removes both handlers again.
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void onClickCatcher()
        {
            // Only a tap during the loop counts, so taps during the fade-in or an ongoing fade-out
            // are ignored.
            if (state==State.Loop)
            {
                fadeOutIdx = 0;
                state = State.FadeOut;
                triggerFadeOut();
            }
        }

        private void triggerFadeOut()
        {
            //only trigger HUD for each FadeOut
            if (this.config != null)
            {
                var theConfig = this.config.Get(fadeOutIdx);
                var placeholder = ItemPlaceHolder[fadeOutIdx];
                if (theConfig != null)
                {
                    //limit to 10 per fly across
                    int count = Mathf.Min(10, (int)theConfig.amount);
                    // Without the override, particles keep the prefab's own image; with it, they
                    // show the reward's sprite.
                    if (!theConfig.overrideHudIcon)
                    {
                        HudParticleManager.Instance.SpawnParticles(
                            theConfig.HudIcon,
                            placeholder.Image.transform.position,
                            count,
                            theConfig.IconTarget
                        );
                    }
                    else
                    {
                        HudParticleManager.Instance.SpawnParticles(
                            theConfig.HudIcon,
                            placeholder.Image.transform.position,
                            count,
                            theConfig.IconTarget,
                            theConfig.sprite
                        );
                    }

                    if (theConfig.transaction!=null)
                    {
                        theConfig.transaction();
                    }
                }

            }
            // The clip plays even when the Config has no reward for this index.
            AnimationComp.Play(FadeOutClips[fadeOutIdx].name);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        private void callCloseCallback()
        {
            if (config!=null && config.ClosedCallback!=null)
            {
                // Since state stays FadeOut, Update comes back here on every later frame; clearing
                // the field before the call makes the callback run only once.
                Action cb = config.ClosedCallback;
                config.ClosedCallback = null;
                cb();
            }
        }

        public override void Init(object _data)
        {
            config = _data as Config;
            if (config != null)
            {
                for(int i = 0; i < ItemPlaceHolder.Count; ++i)
                {
                    var theConfig = config.Get(i);
                    var placeholder = ItemPlaceHolder[i];
                    if (theConfig!=null)
                    {
                        placeholder.Image.sprite = theConfig.sprite;
                        placeholder.Highlight.sprite = theConfig.sprite;
                        placeholder.Count.SetText(GameUtil.DoubleToFormatedString(theConfig.amount, false));
                    }
                }
            }
            AnimationComp.Play(FadeInClip.name);
            state = State.FadeIn;
        }

        void Update()
        {
            if (state == State.FadeIn && !AnimationComp.isPlaying)
            {
                AnimationComp.Play(LoopClip.name);
                state = State.Loop;
            }

            if (state == State.FadeOut && !AnimationComp.isPlaying)
            {
                fadeOutIdx++;
                // Three fade-out steps are played however many rewards the Config holds.
                if (fadeOutIdx>=3)
                {
                    callCloseCallback();
                }
                else
                {
                    triggerFadeOut();
                }
            }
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
