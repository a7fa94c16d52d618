/*
 * Animates a boss-reward panel that shows an item icon, its count and a progress ring for EP, then
 * sends particles when it leaves. Callers configure it through SetParticle, SetEP, SetReward,
 * SetTokenImage and SetTransaction, then call StartFx. Update drives the states: when the fade-in
 * clip stops it enters Loop and starts easing the ring from epStart to epEnd; after
 * TriggerFadeOut, the stopped fade-out clip yields Ended and then Destroy. SetFastForwardMode
 * triples clip speed and makes the effect fade out as soon as fade-in ends, and Reset puts the
 * instance back to Ended with fast-forward off.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Boss reward effect: EP circle.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class BossRewardEPCircleFX : LoopingFX, IPoolingAware
    {
        [Header("UI")]
        /// <summary>
        /// The icon displayed while the <see cref="BossRewardsWindow"/> is open.
        /// </summary>
        public Image Icon;

        /// <summary>
        /// The count displayed while the <see cref="BossRewardsWindow"/> is open.
        /// </summary>
        public LocalizableText Count;

        /// <summary>
        /// The max particles.
        /// </summary>
        public int MaxParticles;

        /// <summary>
        /// The double bonus icon.
        /// </summary>
        public GameObject DoubleBonusIcon;

        /// <summary>
        /// The ring image and the fill range it moves within; setEP maps progress from 0 to 1 onto
        /// MinXPCircle to MaxXPCircle.
        /// </summary>
        [Header("XPCirecle")]
        public Image XPCircle;
        public float MinXPCircle;
        public float MaxXPCircle;
        public LocalizableText XPText;
        public Image XPIcon;
        public Image XPDoublerIcon;

        [Header("Animations")]
        /// <summary>
        /// The fade in animation.
        /// </summary>
        public AnimationClip FadeInAnim;

        /// <summary>
        /// The loop animation.
        /// </summary>
        public AnimationClip LoopAnim;

        /// <summary>
        /// The fade out animation.
        /// </summary>
        public AnimationClip FadeOutAnim;

        // ep stuff
        private Prefetchable Particle;
        /// <summary>
        /// Already capped by MaxParticles in SetReward, and TriggerFadeOut caps it again before
        /// spawning.
        /// </summary>
        private int ParticleCount;
        private HudPositionHelper.Type ParticleTarget;
        /// <summary>
        /// The ring starts at epStart and eases to epEnd during Loop; epNeeded is the divisor of
        /// the fill ratio.
        /// </summary>
        private float epStart;
        private float epEnd;
        private float epNeeded;

        /// <summary>
        /// Set by SetReward. TriggerFadeOut spawns particles only while it is above zero, and Reset
        /// zeroes it.
        /// </summary>
        private float rewardAmount;
        
        private Action transaction;
        private LoopingFXState state;
        private bool fastForwardMode;
        /// <summary>
        /// Created when Loop begins and dropped once it reaches its end, so the ring animates only
        /// while this is non-null.
        /// </summary>
        private ValueEasing epEasing;

        private Animation animationComp;

        /// <inheritdoc cref="LoopingPopup.StateChanged"/>
        public override event Action<LoopingFX> StateChanged;

        /// <inheritdoc cref="LoopingPopup.State"/>
        public override LoopingFXState State
        {
            get { return state; }
        }

        public void SetParticle(Prefetchable _particle, HudPositionHelper.Type _target)
        {
            Particle = _particle;
            ParticleTarget = _target;
        }

        /// <summary>
        /// Takes the EP sprite from the item config and records the start and end values. It draws
        /// the ring at the start value right away, so the old progress shows during fade-in.
        /// Example: current 120, increment 30 and needed 200 give epStart 120 and epEnd 150.
        /// </summary>
        public void SetEP(float _current, float _needed, float _increment, WalletManager.ConsumableItemType _itemType, Sprite _epDoublerSprite)
        {
            ItemConfig epConfig = ItemManager.Instance.GetConfigByType(_itemType);
            XPIcon.sprite = epConfig.Image;
            XPDoublerIcon.sprite = _epDoublerSprite;

            epStart = _current;
            epEnd = _current + _increment;
            epNeeded = _needed;

            setEP(epStart, epNeeded);
        }

        public void SetEPDoubler(bool _val)
        {
            DoubleBonusIcon.SetActive(_val);
        }

        /// <summary>
        /// Sets the token image.
        /// </summary>
        /// <param name="_sprite">Sprite.</param>
        /// <param name="_count">Count.</param>
        public void SetTokenImage(Sprite _sprite, int _count)
        {
            Icon.sprite = _sprite;

            if (_count == 0)
            {
                Count.SetText(string.Empty);
            }
            else
            {
                Count.SetText(GameUtil.DoubleToFormatedString(_count));
            }
        }

        public void SetReward(int _count)
        {
            rewardAmount = _count;
            // Example: MaxParticles 15 and a reward of 40 give 15 particles, while a reward of 6
            // gives 6. The int cast truncates the float.
            ParticleCount = Mathf.Min(MaxParticles, (int)rewardAmount); // max reward x
        }

        /// <summary>
        /// Sets the transaction callback.
        /// Should be called before StartFx.
        /// </summary>
        /// <param name="_transaction">Transaction.</param>
        public void SetTransaction(Action _transaction)
        {
            transaction = _transaction;
        }

        private void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        #region IPoolingAware implementation

        /// <inheritdoc cref="IPoolingAware"/>
        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        /// <inheritdoc cref="IPoolingAware"/>
        public void Reset()
        {
            // Clearing the easing and the reward keeps a reused instance from animating the ring
            // or spawning particles left over from its last use.
            state = LoopingFXState.Ended;
            fastForwardMode = false;
            epEasing = null;
            rewardAmount = 0;
        }

        #endregion

        /// <summary>
        /// Sends the state change notification.
        /// </summary>
        private void NotifyStateChange()
        {
            if (StateChanged != null)
            {
                StateChanged(this);
            }
        }


        #region LoopingFX implementation

        /// <inheritdoc cref="LoopingFX.StartFx()"/>
        public override void StartFx(bool _fastMode)
        {
            state = LoopingFXState.FadeIn;

            // If fast-forward was set before start, the fade-in plays at triple speed.
            if (fastForwardMode)
            {
                playAnimation(animationComp, FadeInAnim, 3.0f);
            }
            else
            {
                playAnimation(animationComp, FadeInAnim, 1.0f);
            }
        }

        public override void TriggerFadeOut()
        {
            // The callback runs first, before the state changes or any clip or particle starts.
            if (transaction != null)
            {
                transaction();
            }

            state = LoopingFXState.FadeOut;

            if (fastForwardMode)
            {
                playAnimation(animationComp, FadeOutAnim, 3.0f);
            }
            else
            {
                playAnimation(animationComp, FadeOutAnim, 1.0f);
            }

            // Particles fly from this object's position toward ParticleTarget. They are skipped
            // when there is no reward, no particle manager or no particle prefab.
            if (rewardAmount > 0 && HudParticleManager.Instance != null && Particle != null)
            {
                int count = Mathf.Min(MaxParticles, ParticleCount);
                HudParticleManager.Instance.SpawnParticles(Particle, transform.position, count, ParticleTarget);
            }

            NotifyStateChange();
        }

        #endregion

        private void Update()
        {
            
            if (state == LoopingFXState.FadeIn && !animationComp.isPlaying)
            {
                state = LoopingFXState.Loop;
                
                // The ease runs from old to new EP with QuadOut. In fast-forward it keeps running
                // through the fade-out that starts right after.
                epEasing = new ValueEasing(epStart, epEnd, 1.0f, SplineEasing.QuadOut);

                if (fastForwardMode)
                {
                    TriggerFadeOut();
                }
                else
                {
                    playAnimation(animationComp, LoopAnim, 1.0f);
                    NotifyStateChange();
                }
            }

            if (state == LoopingFXState.FadeOut && !animationComp.isPlaying)
            {
                // Ended and Destroy reach listeners back to back in the same frame.
                state = LoopingFXState.Ended;
                NotifyStateChange();

                state = LoopingFXState.Destroy;
                NotifyStateChange();
            }
            
            // Advanced by the frame time on each frame. When EndReached is true, the setEP call
            // just made has drawn the final value, and the easing is dropped.
            if (epEasing != null)
            {
                epEasing.Increase(Time.deltaTime);

                float epCurrent = epEasing.Current;

                setEP(epCurrent, epNeeded);
                
                if (epEasing.EndReached)
                {
                    epEasing = null;
                }
            }
        }
        
        /// <summary>
        /// Writes current and needed as formatted text and maps their ratio onto the fill range.
        /// Example: current 50, needed 200, Min 0.1 and Max 0.9 give a ratio of 0.25 and a fill of
        /// 0.1 + 0.25 × 0.8 = 0.3. A current of 250 clamps to 1 and fills to MaxXPCircle.
        /// </summary>
        private void setEP(float _current, float _needed)
        {
            XPText.SetText(GameUtil.DoubleToFormatedString(_current), GameUtil.DoubleToFormatedString(_needed));
            
            // circle between [minXPCircle..MaxXPCircle]
            float amount = _current/_needed;
            amount = Mathf.Clamp01(amount);

            XPCircle.fillAmount = MinXPCircle + amount*(MaxXPCircle-MinXPCircle);
        }

        public override void SetFastForwardMode()
        {
            // The guard makes repeat calls do nothing, and the flag stays on until Reset.
            if (!fastForwardMode)
            {
                fastForwardMode = true;

                // Sets every clip state to triple speed, including one that is already playing.
                foreach (AnimationState state in animationComp)
                {
                    state.speed = 3.0f;
                }
            }
        }
    }
}
