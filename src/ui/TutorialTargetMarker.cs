/*
 * Animated marker that follows a world Transform on screen. Start fades it in and shrinks it from
 * scale 3 to ScaleSize. FadeOut fades it to zero and scales it from 2 to 1, then runs a callback.
 * Every frame it follows the target through the main camera and spins.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui
{
	[RequireComponent(typeof(CanvasGroup))]
	public class TutorialTargetMarker : MonoBehaviour
	{
		public float ScaleSize = 2f;

		private CachedCamera cachedCamera = new CachedCamera();

		private Transform target;

		private ValueEasing alphaEasing;

		private ValueEasing scaleEasing;

		private Action easingCallback;

		private float elapsedTime;

		private CanvasGroup canvasGroup;

		private void Start()
		{
			this.canvasGroup = base.GetComponent<CanvasGroup>();
			this.canvasGroup.alpha = 0f;
			// Alpha starts at 0, so this easing runs from 0 to 1 over 0.5 seconds.
			this.alphaEasing = new ValueEasing(this.canvasGroup.alpha, 1f, 0.5f, SplineEasing.BackOut);
			this.scaleEasing = new ValueEasing(3f, this.ScaleSize, 0.5f, SplineEasing.BackOut);
		}

		public void SetTarget(Transform _transform)
		{
			this.target = _transform;
		}

		public void FadeOut(Action _action)
		{
			this.alphaEasing = new ValueEasing(this.canvasGroup.alpha, 0f, 0.5f, SplineEasing.BackIn);
			// Scale restarts from 2, not from the current value.
			this.scaleEasing = new ValueEasing(2f, 1f, 0.5f, SplineEasing.BackIn);
			this.easingCallback = _action;
		}

		private void Update()
		{
			this.elapsedTime += Time.deltaTime;
			if (this.alphaEasing != null)
			{
				this.alphaEasing.Increase(Time.deltaTime);
				this.canvasGroup.alpha = this.alphaEasing.Current;
				if (this.alphaEasing.EndReached)
				{
					this.alphaEasing = null;
					// The callback is tied to the alpha easing only; fading in leaves
					// easingCallback null.
					if (this.easingCallback != null)
					{
						Action action = this.easingCallback;
						this.easingCallback = null;
						action();
					}
				}
			}
			if (this.scaleEasing != null)
			{
				this.scaleEasing.Increase(Time.deltaTime);
				base.transform.localScale = Vector2.one * this.scaleEasing.Current;
				if (this.scaleEasing.EndReached)
				{
					this.scaleEasing = null;
				}
			}
			if (this.target)
			{
				// Places the marker at the target's screen-pixel position each frame, so it moves
				// as the camera or the target moves.
				base.transform.position = this.cachedCamera.Main.WorldToScreenPoint(this.target.position);
			}
			// Spins at 50 degrees per second of elapsed time around the screen axis.
			base.transform.rotation = Quaternion.Euler(0f, 0f, 50f * this.elapsedTime);
		}
	}
}
