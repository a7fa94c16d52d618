/*
 * Fades a CanvasGroup in, holds it at full alpha, then fades it out, as a state machine advanced
 * in Update. Pulse queues a completion callback and starts a fade-in unless a fade-in or hold is
 * already running. When the fade-out ends the queued callbacks run, or in Endless mode a new pulse
 * starts instead. SetHighlight maps on to Pulse and off to an immediate reset to alpha 0.
 */
using aldetor.ui;
using aldetor.util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(CanvasGroup))]
	/// <summary>
	/// Animates an attached gameobject. This component expects to be attached
	/// to a gameobject with a CanvasGroup component
	/// </summary>
	public class PulsingWarning : Highlight
	{

		public bool StartAutomatically;
		public bool Endless;

		[Header("Fade In")]
		public SplineEasing FadeInEasing;
		public float FadeInDuration;

		[Header("Wait")]
		public float WaitDuration;

		[Header("Fade Out")]
		public SplineEasing FadeOutEasing;
		public float FadeOutDuration;

		public enum PulseState {
			None,
			FadeIn,
			FadeOut,
			Wait
		}

		private CanvasGroup canvasGroup;
		private ValueEasing easing;
		private PulseState state = PulseState.None;

		/// <summary>
		/// Callbacks collected from every Pulse call until the current cycle finishes.
		/// </summary>
		private List<Action> endedCallbacks = new List<Action>();

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup> ();
			canvasGroup.alpha = 0f;
		}

		private void Start()
		{
			if (StartAutomatically) {
				Pulse (null);
			}
		}

		private void callEndedCallbacks()
		{
			List<Action> tmpCallbacks = endedCallbacks;
			endedCallbacks = new List<Action>();
			for (int i = 0; i < tmpCallbacks.Count; i++) {
				if (tmpCallbacks [i] != null) {
					tmpCallbacks [i] ();
				}
			}
		}

		/// <summary>
		/// Pulse-Animation
		/// </summary>
		public override void Pulse(Action _callback = null)
		{
			endedCallbacks.Add (_callback);

			if (state == PulseState.None || state == PulseState.FadeOut) {
				state = PulseState.FadeIn;
				// Starting from the current alpha lets a pulse during a fade-out reverse smoothly
				// instead of jumping.
				easing = new ValueEasing (canvasGroup.alpha, 1f, FadeInDuration, FadeInEasing);
			}
		}

		private void Update()
		{
			if (easing != null) {
				easing.Increase (Time.deltaTime);
				canvasGroup.alpha = easing.Current;

				if (easing.EndReached) {
					easing = null;

					if (state == PulseState.FadeIn) {
						state = PulseState.Wait;
						// An easing from 1 to 1 serves as a timer for WaitDuration.
						easing = new ValueEasing (1f, 1f, WaitDuration, SplineEasing.Linear);
					}
					else if (state == PulseState.Wait) {
						state = PulseState.FadeOut;
						easing = new ValueEasing (canvasGroup.alpha, 0f, FadeOutDuration, FadeOutEasing);
					}
					else if (state == PulseState.FadeOut) {
						state = PulseState.None;
						if (Endless) {
							// In Endless mode the cycle restarts without running the queued
							// callbacks.
							Pulse (null);
						}
						else {
							callEndedCallbacks ();
						}
					}
				}
			}
		}

		public override bool State {
			get {
				return state != PulseState.None;
			}
		}

		public override void SetHighlight(bool _on)
		{
			if (_on) {
				Pulse (null);
			}
			else {
				// Stops at once without running the queued callbacks.
				easing = null;
				state = PulseState.None;
				canvasGroup.alpha = 0f;
			}
		}

		public override void SetHighlightLayer(Transform _highlightLayer) {}
	}
}
