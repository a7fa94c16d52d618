/*
 * Plays a fade-in clip, then a loop clip, then a fade-out clip on an Animation component, tracking
 * progress as a LoopingFXState. Update detects the end of the fade-in and fade-out clips through
 * isPlaying. StateChanged therefore fires only on entering Loop and Ended; StartFx and
 * TriggerFadeOut change state without raising it.
 */
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
	public class PurchaseSucceededFX : LoopingFX, IPoolingAware
	{
		public AnimationClip FadeInAnim;
		public AnimationClip LoopAnim;
		public AnimationClip FadeOutAnim;

		private LoopingFXState state;
		private bool fastMode = false;

		private Animation animationComp;

		public override event System.Action<LoopingFX> StateChanged;

		public override LoopingFXState State {
			get { return state; }
		}

		private void Awake()
		{
			animationComp = GetComponent<Animation> ();
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
		
		}

		public void Reset()
		{
			// Marks the effect finished without raising StateChanged.
			state = LoopingFXState.Ended;
		}

		private void NotifyStateChange()
		{
			if (StateChanged != null) {
				StateChanged (this);
			}
		}

		public override void StartFx(bool _fastMode)
		{
			fastMode = _fastMode;
			state = LoopingFXState.FadeIn;
			animationComp.Play (FadeInAnim.name);

			if (fastMode) {
				// Fast mode plays the fade clips at three times speed; the loop clip's speed is
				// not set here.
				animationComp [FadeInAnim.name].speed = 3f;
			} else {
				animationComp [FadeInAnim.name].speed = 1f;
			}
		}

		public override void TriggerFadeOut ()
		{
			state = LoopingFXState.FadeOut;
			animationComp.Play (FadeOutAnim.name);

			if (fastMode) {
				animationComp [FadeOutAnim.name].speed = 3f;
			} else {
				animationComp [FadeOutAnim.name].speed = 1f;
			}
		}



		private void Update()
		{
			if (state == LoopingFXState.FadeIn && !animationComp.isPlaying) {
				state = LoopingFXState.Loop;
				animationComp.Play (LoopAnim.name);

				NotifyStateChange ();
			}

			if (state == LoopingFXState.FadeOut && !animationComp.isPlaying) {
				state = LoopingFXState.Ended;

				NotifyStateChange ();
			}
		}

		public override void SetFastForwardMode ()
		{
			// not supported
		}
	}
}
