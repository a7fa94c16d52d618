/*
 * Shows a repeating pulse that fades a CanvasGroup out while scaling it from MinScale to MaxScale,
 * with an optional pause between pulses. SetHighlight starts or stops the animation, and Update
 * advances the easing. While active, Update moves the object under HighlightLayer; once inactive,
 * it restores the original parent and local transform. In one-time mode, Pulse queues a callback
 * and plays a single pulse, and the queued callbacks run when it ends.
 */
using aldetor.ui;
using aldetor.util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(CanvasGroup))]
	public class PulsingHighlight : Highlight
	{
		// We cache this, since 'GetComponent' implies unnecessary performance
		// drops when call it once per frame
		private CanvasGroup canvasComp;

		// the layer to move the highlight to when turned on
		public Transform HighlightLayer;

		public Vector2 MinScale;
		public Vector2 MaxScale;
		public SplineEasing Easing;
		public float Duration;
		public float Pause;

		// If this is active, the pulse doesn't repeat but a once pulse
		public bool OneTimePules;

		/// <summary>
		/// is highlight on or off
		/// </summary>
		public override bool State
		{
			get { return active; }
		}

		private bool active = false;
		private bool waiting = false;
		private float waitingTime;
		/// <summary>
		/// Callbacks queued by Pulse in one-time mode; null entries are allowed and skipped.
		/// </summary>
		private List<Action> endedCallbacks = new List<Action>();
		private ValueEasing easing;

		/// <summary>
		/// Captured in Awake so the highlight can be put back after being reparented to
		/// HighlightLayer.
		/// </summary>
		Transform originalParent;
		Vector3 originalLocalPosition;
		Quaternion originalLocalRotation;
		Vector3 originalLocalScale;

		private void callEndedCallbacks()
		{
			// Swaps in a fresh list before invoking, so a callback that calls Pulse again queues
			// onto the new list rather than the one being iterated.
			List<Action> tmpCallbacks = endedCallbacks;
			endedCallbacks = new List<Action>();
			for (int i = 0; i < tmpCallbacks.Count; i++) {
				if (tmpCallbacks [i] != null) {
					tmpCallbacks [i] ();
				}
			}
		}

		private CanvasGroup ensureCanvasGroup()
		{
			if (canvasComp == null) {
				canvasComp = GetComponent<CanvasGroup> ();
				// Turning off raycasts and interaction keeps the highlight from catching input
				// aimed at the UI beneath it.
				canvasComp.blocksRaycasts = false;
				canvasComp.interactable = false;
			}
			return canvasComp;
		}

		protected  void Awake()
		{
			ensureCanvasGroup ();

			originalParent = transform.parent;
			originalLocalPosition = transform.localPosition;
			originalLocalRotation = transform.localRotation;
			originalLocalScale = transform.localScale;

			// Starts hidden since active is false at this point.
			gameObject.SetActive (active);
			SetHighlight (active);
		}
			
		/// <summary>
		/// switch highlight on or off
		/// </summary>
		/// <param name="_on">switch highlight on or off</param>
		public override void SetHighlight (bool _on)
		{
			// Acts only on a change of state, so repeated SetHighlight(true) does not restart a
			// running pulse.
			if (_on && !active) {

				active = true;
				waiting = false;
				gameObject.SetActive (true);

				transform.localScale = Vector3.one;

				CanvasGroup cg = ensureCanvasGroup ();
				cg.alpha = 1f;

				// Each pulse runs its value from 0 to 1 over Duration; Update turns that value
				// into alpha and scale.
				easing = new ValueEasing (0f, 1f, Duration, Easing);

			}

			if (!_on && active) {

				easing = null;

				active = false;

				gameObject.SetActive (false);
			}

		}

		public override void SetHighlightLayer (Transform _highlightLayer)
		{
			HighlightLayer = _highlightLayer;
		}


		protected void Update ()
		{
			if (active) {

				if (transform.parent == originalParent && HighlightLayer != null) {
					// worldPositionStays true keeps the highlight visually in place while it moves
					// to the other layer.
					transform.SetParent (HighlightLayer, true);
				}

				if (easing != null) {

					easing.Increase (Time.deltaTime);

					float value = easing.Current;
					CanvasGroup cg = ensureCanvasGroup ();
					// At value 0 the highlight is opaque at MinScale and at 1 transparent at
					// MaxScale, e.g. value 0.5 gives alpha 0.5 and a scale halfway between.
					cg.alpha = 1f - value;
					float scaleX = Mathf.Lerp (MinScale.x, MaxScale.x, value);
					float scaleY = Mathf.Lerp (MinScale.y, MaxScale.y, value);

					transform.localScale = new Vector3 (scaleX, scaleY, 1f);

					if (easing.EndReached) {

						easing = null;

						waiting = true;
						waitingTime = 0f;

						// mode back off good this is a one time pulse
						if (OneTimePules) {
							active = false;
							callEndedCallbacks ();
						}
					}
				}

				// After each pulse, the next one starts once Pause seconds have accumulated.
				if (waiting) {
					waitingTime += Time.deltaTime;
					if (waitingTime >= Pause ) {
						easing = new ValueEasing (0f, 1f, Duration, Easing);
						waiting = false;
					}
				}

			}
			else {
				// Restores the parent and local transform captured in Awake; this runs only while
				// the object is still active, as after a one-time pulse.
				if (transform.parent != originalParent && HighlightLayer != null) {
					transform.SetParent (originalParent);
					transform.localPosition = originalLocalPosition;
					transform.localRotation = originalLocalRotation;
					transform.localScale = originalLocalScale;
				}
			}

		}

		public override void Pulse (Action _callback = null)
		{
			// In repeating mode no pulse starts and the callback runs at once. In one-time mode,
			// if a pulse is already running, SetHighlight does nothing and the callback runs when
			// that pulse ends.
			if (OneTimePules) {
				endedCallbacks.Add (_callback);
				SetHighlight (true);
			}
			else {
				if (_callback != null) {
					_callback ();
				}
			}
		}

	}
}
