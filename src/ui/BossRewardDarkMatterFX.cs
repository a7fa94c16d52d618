/*
 * Shows a dark matter reward amount and animates it in, loops it and animates it out.
 * SetDarkMatter writes the formatted amount and saves a transaction callback. TriggerFadeOut calls
 * that callback, plays the fade-out clip, spawns HUD particles aimed at the dark matter display
 * and raises StateChanged. Update watches the Animation component: when fade-in stops it either
 * plays the loop clip or, in fast-forward mode, fades out right away; when fade-out stops it
 * reports Ended and then Destroy. Reset restores Ended and turns fast-forward off for pooled
 * reuse.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
	public class BossRewardDarkMatterFX : LoopingFX, IPoolingAware
	{
		[Header("UI")]
		public Text Amount;

		[Header("Animations")]
		public AnimationClip FadeInAnim;
		public AnimationClip LoopAnim;
		public AnimationClip FadeOutAnim;

		[Header ("Hud-Particle")]
		public Prefetchable Particle;
		public int ParticleCount;
		
		private LoopingFXState state;
		private Action transaction;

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

		void Awake()
		{
			animationComp = GetComponent<Animation>();
		}
		
		public void SetDarkMatter(double _amount, Action _transaction)
		{
			transaction = _transaction;
			Amount.text = GameUtil.DoubleToFormatedString(_amount);;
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

		public override void StartFx(bool _fastMode = false)
		{
			state = LoopingFXState.FadeIn;
			// Fast-forward mode plays the fade-in at speed 3; a 1.2 s clip ends after 0.4 s.
			if (fastForwardMode)
			{
				playAnimation(animationComp, FadeInAnim, 3f);
			}
			else
			{
				playAnimation(animationComp, FadeInAnim);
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
				playAnimation(animationComp, FadeOutAnim, 3f);
			}
			else
			{
				playAnimation(animationComp, FadeOutAnim);
			}
			// The particle spawn is skipped when there is no HUD particle manager, but
			// StateChanged still fires.
			if (HudParticleManager.Instance != null)
			{	
				HudParticleManager.Instance.SpawnParticles(Particle, transform.position, ParticleCount,
						HudPositionHelper.Type.DarkMatterUI);
			}
			NotifyStateChange();
		}

		void Update()
		{
			if (state == LoopingFXState.FadeIn)
			{
				if (!animationComp.isPlaying)
				{
					state = LoopingFXState.Loop;
					// The loop clip is not played in fast-forward; TriggerFadeOut raises the
					// notification for this step.
					if (fastForwardMode)
					{
						TriggerFadeOut();
					}
					else
					{
						playAnimation(animationComp, LoopAnim);
						NotifyStateChange();
					}
				}
			}

			if (state == LoopingFXState.FadeOut)
			{
				if (!animationComp.isPlaying)
				{
					state = LoopingFXState.Ended;
					NotifyStateChange();
					// Two notifications in one frame: first Ended, then Destroy.
					state = LoopingFXState.Destroy;
					NotifyStateChange();
				}
			}
		}

		public override void SetFastForwardMode()
		{
			if (!fastForwardMode)
			{
				fastForwardMode = true;
				// Every clip state gets speed 3, so one that is already playing speeds up too.
				foreach (AnimationState animationState in animationComp)
				{
					animationState.speed = 3;
				}
			}
		}
	}
}
