/*
 * Shows an ability-unlock reward card with the ability's image, name and description. SetAbility
 * fills the card and stores the transaction, StartFx plays the fade-in, and Update moves to the
 * loop when that clip ends. TriggerFadeOut runs the transaction, plays the fade-out and announces
 * FadeOut. It also sends one particle carrying the ability image to the tech button. When that
 * clip ends, Update announces Ended and then Destroy. In fast-forward mode the loop is skipped and
 * the fade-out starts as soon as the fade-in ends.
 */
using aldetor.config;
using aldetor.util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    [RequireComponent(typeof(UnityEngine.Animation))]
    public class BossRewardUnlockAbilityFX : LoopingFX, IPoolingAware
    {
        [Header("UI")]
        public Image ItemImage;
        public LocalizableText ItemName;
        public Text ItemDescription;

        [Header("Animations")]
        public AnimationClip FadeInAnim;
        public AnimationClip LoopAnim;
        public AnimationClip FadeOutAnim;

        [Header("Hud-Particle")]
        public Prefetchable Particle;

        private Action transaction;
        private PlayerShipAbilityConfig ability;
        private LoopingFXState state;
        private bool fastForwardMode = false;

        private Animation animationComp;

        public override event Action<LoopingFX> StateChanged;
        public override LoopingFXState State
        {
            get
            {
                return state;
            }
        }

        private void Awake()
        {
            animationComp = GetComponent<UnityEngine.Animation>();
        }


        /// <summary>
        /// Must be called before TriggerFadeOut, which reads ability to get the particle's sprite.
        /// </summary>
        public void SetAbility(PlayerShipAbilityConfig _ability, Action _transaction)
        {
            transaction = _transaction;
            ability = _ability;
            ItemImage.sprite = _ability.Image;
            ItemName.SetText(_ability.Name.LocalizedText);
            ItemDescription.text = _ability.Description.LocalizedText;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            
        }

        public void Reset()
        {
            state = LoopingFXState.Ended;
            fastForwardMode = false;
        }

        private void NotifyStateChange()
        {
            if (StateChanged != null)
            {
                StateChanged(this);
            }
        }


        /// <summary>
        /// The third argument of playAnimation is 3 in fast-forward mode and 1 otherwise; entering
        /// FadeIn is not announced.
        /// </summary>
        public override void StartFx(bool _fastMode = false)
        {
            state = LoopingFXState.FadeIn;
            if (fastForwardMode)
            {
                playAnimation(animationComp, FadeInAnim, 3);
            }
            else
            {
                playAnimation(animationComp, FadeInAnim, 1);
            }
        }

        public override void TriggerFadeOut()
        {
            if(transaction != null)
            {
                transaction();
            }
            state = LoopingFXState.FadeOut;
            if (fastForwardMode)
            {
                playAnimation(animationComp, FadeOutAnim, 3);
            }
            else
            {
                playAnimation(animationComp, FadeOutAnim, 1);
            }

            NotifyStateChange();
            // No particle is sent when there is no HudParticleManager instance, but the
            // transaction, the animation and the notification above still happen.
            if (HudParticleManager.Instance != null)
            {
                HudParticleManager.Instance.SpawnParticles(Particle, transform.position, 1, HudPositionHelper.Type.TechButton, ability.Image);
            }
            
        }

        void Update()
        {
            if (state == LoopingFXState.FadeIn && !animationComp.isPlaying)
            {
                // In normal mode the Loop state is announced here. In fast-forward mode
                // TriggerFadeOut runs at once and announces FadeOut instead, so Loop is never
                // reported.
                state = LoopingFXState.Loop;
                if(fastForwardMode)
                {
                   TriggerFadeOut();
                }
                else
                {
                    playAnimation(animationComp, LoopAnim, 1);
                    NotifyStateChange();
                }
            }

            if (state == LoopingFXState.FadeOut && !animationComp.isPlaying)
            {
                state = LoopingFXState.Ended;
                NotifyStateChange();
                state = LoopingFXState.Destroy;
                NotifyStateChange();
            }
        }

        /// <summary>
        /// Only the first call has effect; it raises the speed of every clip state of the Animation
        /// component, whether playing or not.
        /// </summary>
        public override void SetFastForwardMode()
        {
            if (!fastForwardMode)
            {
                fastForwardMode = true;
                foreach (AnimationState ani in animationComp)
                {
                    ani.speed = 3.0f;
                }
            }
        }
    }
}
