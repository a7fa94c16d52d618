/*
 * Animates a boss-reward panel for a consumable item, showing its sprite on a main image and two
 * flash images along with its count, then sends particles when it leaves. Callers set the item
 * through SetItemType or SetItemImage, the count and completion callback through SetCount, and
 * optionally the particle through SetHudParticle, then call StartFx. Update moves from FadeIn to
 * Loop when the fade-in clip stops, or straight to fade-out in fast-forward mode, and reports
 * Ended then Destroy once the fade-out clip stops. TriggerFadeOut runs the callback, starts the
 * fade-out and spawns the particles.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Boss reward effect: Item.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class BossRewardGenericItemFX : LoopingFX, IPoolingAware
    {
        [Header("UI")]
        /// <summary>
        /// The icon displayed while the <see cref="BossRewardsWindow"/> is open.
        /// </summary>
        public Image ItemImage;
        public Image FlashImage;
        public Image Flash2Image;

        /// <summary>
        /// The count displayed while the <see cref="BossRewardsWindow"/> is open.
        /// </summary>
        public LocalizableText ItemCount;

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

        /// <summary>
        /// SetHudParticle replaces Particle and SetCount overwrites ParticleCount, so the inspector
        /// values hold only until those run.
        /// </summary>
        [Header("Hud-Particle")]
        /// <summary>
        /// The HudParticle
        /// </summary>
        public Prefetchable Particle;

        /// <summary>
        /// The amount of particles
        /// </summary>
        public int ParticleCount;

        /// <summary>
        /// The hud target position
        /// </summary>
        public HudPositionHelper.Type ParticleTarget;

        // data
        private Action transaction;
        private LoopingFXState state;
        private bool fastForwardMode;

        private Animation animationComp;

        /// <inheritdoc cref="LoopingPopup.StateChanged"/>
        public override event Action<LoopingFX> StateChanged;

        /// <inheritdoc cref="LoopingPopup.State"/>
        public override LoopingFXState State
        {
            get { return state; }
        }

        /// <summary>
        /// Looks up the item config and uses its sprite. When the lookup yields nothing, the images
        /// keep their current sprites.
        /// </summary>
        public void SetItemType(WalletManager.ConsumableItemType _type)
        {
            ItemConfig epConfig = ItemManager.Instance.GetConfigByType(_type);
            if (epConfig)
            {
                SetItemImage(epConfig.Image);
            }
        }

        /// <summary>
        /// A null sprite changes nothing, and each of the three images may be absent.
        /// </summary>
        public void SetItemImage(Sprite _sprite)
        {
            if (_sprite && ItemImage)
            {
                ItemImage.sprite = _sprite;
            }

            if (_sprite && FlashImage)
            {
                FlashImage.sprite = _sprite;
            }

            if (_sprite && Flash2Image)
            {
                Flash2Image.sprite = _sprite;
            }
        }

        public void SetHudParticle(Prefetchable _particle)
        {
            Particle = _particle;
        }

        /// <summary>
        /// Sets the count.
        /// </summary>
        /// <param name="_count">Count.</param>
        /// <param name="_transaction">Transaction.</param>
        public void SetCount(double _count, Action _transaction)
        {
            // Stored here and run later by TriggerFadeOut.
            transaction = _transaction;

            if (ItemCount)
            {
                ItemCount.SetText(GameUtil.DoubleToFormatedString(_count));
            }

            // Caps particles at 20 and truncates the count. Example: 3.7 gives 3 and 150 gives 20.
            ParticleCount = Math.Min(20, (int)_count);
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
            // The reused instance starts from Ended at normal speed. The callback and particle
            // settings are not cleared here.
            state = LoopingFXState.Ended;
            fastForwardMode = false;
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
            // The callback runs before the state change, the fade-out clip and the particles.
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

            // Particles spawn at this object's position toward ParticleTarget only when both a
            // particle manager and a particle prefab exist.
            if (HudParticleManager.Instance != null && Particle != null)
            {
                HudParticleManager.Instance.SpawnParticles(Particle, transform.position, ParticleCount, ParticleTarget);
            }

            NotifyStateChange();
        }

        #endregion

        private void Update()
        {
            if (state == LoopingFXState.FadeIn && !animationComp.isPlaying)
            {
                state = LoopingFXState.Loop;

                // In fast-forward the loop clip is skipped and the fade-out starts at once;
                // TriggerFadeOut sends the notification itself.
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
                // Ended and Destroy are reported in the same frame, one after the other.
                state = LoopingFXState.Ended;
                NotifyStateChange();

                state = LoopingFXState.Destroy;
                NotifyStateChange();
            }
        }

        public override void SetFastForwardMode()
        {
            if (!fastForwardMode)
            {
                fastForwardMode = true;

                // Sets every clip state to triple speed, including one playing now. The guard
                // makes repeat calls do nothing until Reset.
                foreach (AnimationState state in animationComp)
                {
                    state.speed = 3.0f;
                }
            }
        }
    }
}
