/*
 * Plays one animation clip as a highlight and reports when it ends. Pulse queues an optional
 * callback and starts the clip, and Update polls the Animation component each frame; once playback
 * stops it clears the state and runs every queued callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.ui
{
	public class AnimationHighlight : Highlight
	{
		public Animation AnimComp;

		public AnimationClip AnimClip;
		
		private bool state;
		public override bool State
		{
			get
			{
				return state;
			}
		}

		private List<Action> endedCallbacks = new List<Action>();

		private void callEndedCallbacks()
		{
			// The list is swapped for a fresh one before invoking, so a callback that calls Pulse
			// again queues into the new list; null entries from a Pulse without a callback are
			// skipped.
			List<Action> tmp = endedCallbacks;
			endedCallbacks = new List<Action>();
			for (int i = 0; i < tmp.Count; i++)
			{
				if (tmp[i] != null)
				{
					tmp[i]();
				}
			}
		}

		private void Update()
		{
			if (state && !AnimComp.isPlaying)
			{
				state = false;
				callEndedCallbacks();
			}
		}

		public override void SetHighlight(bool _on)
		{
			if (!state)
			{
				state = true;
				AnimComp.Play(AnimClip.name);;
			}
		}

		public override void Pulse(Action _callback = null)
		{
			endedCallbacks.Add(_callback);
			SetHighlight(true);
		}

		public override void SetHighlightLayer(Transform _highlightLayer)
		{
			
		}
	}
}
