/*
 * Drives a three-stage animated effect. StartFx plays the fade-in clip, and Update switches to the
 * loop clip once fade-in stops playing. TriggerFadeOut plays the fade-out clip, and Update then
 * marks the effect Ended. StateChanged listeners hear about the moves into Loop and into Ended,
 * and Reset puts the state back to Ended for pooled reuse.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
	public class BossDefeatedFX : LoopingFX, IPoolingAware
	{
		public AnimationClip FadeInAnim;

		public AnimationClip LoopAnim;

		public AnimationClip FadeOutAnim;
		
		private LoopingFXState state;
		public override event Action<LoopingFX> StateChanged;
		public override LoopingFXState State
		{
			get
			{
				return state;
			}
		}

		private Animation animationComp;
		
		void Awake()
		{
			animationComp = GetComponent<Animation>();
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
		}

		public void Reset()
		{
			state = LoopingFXState.Ended;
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

			animationComp.Play(FadeInAnim.name);
		}

		public override void TriggerFadeOut()
		{
			state = LoopingFXState.FadeOut;

			animationComp.Play(FadeOutAnim.name);
		}

		void Update()
		{
			// Completion is found by polling isPlaying each frame. Nothing in Update reacts while
			// in Loop, so leaving the loop takes a TriggerFadeOut call.
			if (state == LoopingFXState.FadeIn)
			{
				if (!animationComp.isPlaying)
				{
					state = LoopingFXState.Loop;
					animationComp.Play(LoopAnim.name);
					NotifyStateChange();
				}
			}

			if (state == LoopingFXState.FadeOut)
			{
				if (!animationComp.isPlaying)
				{
					state = LoopingFXState.Ended;
					NotifyStateChange();
				}
			}
		}

		public override void SetFastForwardMode() {

		}
	}
}
