/*
 * Base for animated effects with a fade-in, loop and fade-out lifecycle. playAnimation starts a
 * clip by name and then sets its speed, 1 by default, so a speed of 3 plays it three times faster.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public abstract class LoopingFX : MonoBehaviour
	{
		public abstract event Action<LoopingFX> StateChanged;
		public abstract LoopingFXState State { get; }

		public abstract void StartFx(bool _fastMode = false);
		public abstract void TriggerFadeOut();
		public abstract void SetFastForwardMode();

		protected void playAnimation(Animation _animComp, AnimationClip _clip, float _speed = 1f)
		{
			_animComp.Play(_clip.name);
			_animComp[_clip.name].speed = _speed;
		}
	}
}
