/*
 * Animates a boss-reward panel for a missile storm item, showing its name, description and count,
 * then sends particles toward the inventory button when it leaves. SetItem fills the texts, keeps
 * the count for the particles and stores the callback. StartFx plays the fade-in; Update enters
 * Loop when that clip stops, or fades out at once in fast-forward mode, and reports Ended then
 * Destroy after the fade-out clip stops. Reset puts the instance back to Ended with fast-forward
 * off.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
    public class BossRewardMissileStormFX : LoopingFX, IPoolingAware
	{
		[Header("UI")]
		public Text ItemName;
		public Text ItemDescription;
		public LocalizableText ItemCount;

		[Header("Animations")]
		public AnimationClip FadeInAnim;
		public AnimationClip LoopAnim;
		public AnimationClip FadeOutAnim;

        [Header("Hud-Particle")]
        public Prefetchable Particle;

		// data
        private Action transaction;
        /// <summary>
        /// Kept from SetItem to size the particle burst.
        /// </summary>
        private double itemCount;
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
        /// The texts come from the config's localized name and description.
        /// </summary>
        public void SetItem(ItemConfig _item, double _count, Action _transaction)
        {
            transaction = _transaction;
            itemCount = _count;

            ItemName.text = _item.Name.LocalizedText;
            ItemDescription.text = _item.Description.LocalizedText;
            ItemCount.SetText(GameUtil.DoubleToFormatedString(_count));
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
		public override void StartFx(bool _fastMode = false)
		{
			state = LoopingFXState.FadeIn;

			// If fast-forward was set before start, the fade-in speed is tripled.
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
            // The callback runs before the fade-out clip and the particles start.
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

            if (HudPositionManager.Instance != null)
            {
                // At most 20 particles, truncated: a count of 7.9 sends 7 and a count of 50 sends
                // 20.
                HudParticleManager.Instance.SpawnParticles(Particle, transform.position, 
                                                           (int)Math.Min(20, itemCount), 
                                                           HudPositionHelper.Type.InventoryButton);
            }

            NotifyStateChange();
        }

		#endregion

        private void Update()
        {
            if (state == LoopingFXState.FadeIn && !animationComp.isPlaying)
            {
                state = LoopingFXState.Loop;

                // Fast-forward skips the loop clip and fades out at once.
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
                // Ended and Destroy go out in the same frame.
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

                // Every clip state goes to triple speed, including one that is playing.
                foreach (AnimationState state in animationComp)
                {
                    state.speed = 3.0f;
                }
            }
        }
	}
}
