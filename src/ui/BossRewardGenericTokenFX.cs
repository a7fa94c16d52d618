/*
 * Animates a boss-reward panel for a token, showing its icon and count, then sends capped
 * particles when it leaves. Callers set the particle, its count and target through SetParticle,
 * the icon and count through SetTokenImage and the callback through SetTransaction, then call
 * StartFx. Update moves from FadeIn to Loop when the fade-in clip stops, or straight to fade-out
 * in fast-forward mode, and reports Ended then Destroy after the fade-out clip stops.
 * TriggerFadeOut runs the callback, starts the fade-out and spawns the particles, and Reset puts
 * the instance back to Ended with fast-forward off.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	/// <summary>
	/// Boss reward effect: Token.
	/// </summary>
    [RequireComponent(typeof(Animation))]
	public class BossRewardGenericTokenFX : LoopingFX, IPoolingAware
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
        /// Filled by SetParticle. The count is capped by MaxParticles only when the particles
        /// spawn.
        /// </summary>
        private Prefetchable Particle;
        private int ParticleCount;
        private HudPositionHelper.Type ParticleTarget;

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
        /// Stores the count uncapped; TriggerFadeOut applies the MaxParticles limit.
        /// </summary>
        public void SetParticle(Prefetchable _particle, int _count, HudPositionHelper.Type _target)
        {
            Particle = _particle;
            ParticleCount = _count;
            ParticleTarget = _target;
        }

        /// <summary>
        /// Sets the token image.
        /// </summary>
        /// <param name="_sprite">Sprite.</param>
        /// <param name="_count">Count.</param>
        public void SetTokenImage(Sprite _sprite, int _count)
        {
            Icon.sprite = _sprite;

            // A count of zero shows an empty label instead of a number, while the icon still
            // changes.
            if (_count == 0)
            {
                Count.SetText(string.Empty);
            }
            else
            {
                Count.SetText(GameUtil.DoubleToFormatedString(_count));
            }
        }

        /// <summary>
        /// Sets the transaction callback.
        /// Should be called before StartFx.
        /// </summary>
        /// <param name="_transaction">Transaction.</param>
        public void SetTransaction(Action _transaction)
        {
            // Run by TriggerFadeOut before the fade-out clip starts.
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

            // Example: MaxParticles 10 and a count of 25 send 10 particles, while a count of 4
            // sends 4. Nothing spawns without both a manager and a particle prefab.
            if (HudParticleManager.Instance != null && Particle != null)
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

                // Fast-forward skips the loop clip and fades out at once; TriggerFadeOut sends the
                // notification.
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
                // Ended and Destroy reach listeners in the same frame.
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

                // Every clip state goes to triple speed, including one already playing. Later
                // calls do nothing until Reset.
                foreach (AnimationState state in animationComp)
                {
                    state.speed = 3.0f;
                }
            }
        }
	}
}
