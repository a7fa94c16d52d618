using System;
using UnityEngine;

using aldetor.util;

namespace aldetor.ui
{
	/// <summary>
	/// Persistent singleton that shows a full-screen loading CanvasGroup while the game waits (for
	/// example on a store purchase) and blocks input and the back button from FadeIn until FadeOut
	/// has ended.
	/// </summary>
	public class LoadingCanvas : MonoBehaviour
	{
		private static LoadingCanvas instance = null;

		public CanvasGroup canvasGroup;

		ValueEasing alphaEasing;

		private Action easingFinishedCallback;

		private bool isBlocking;

		/// <summary>
		/// Null until a loading canvas's Awake has run.
		/// </summary>
		public static LoadingCanvas Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// True from FadeIn until a FadeOut has reached full transparency.
		/// </summary>
		public bool IsBlocking
		{
			get
			{
				return isBlocking;
			}
		}

		void Awake()
		{
			// A second loading canvas destroys itself, so the first one stays.
			if( instance != null && instance != this )
			{
				Destroy( gameObject );
				return;
			}

			instance = this;
			// Survives scene loads like the CanvasFader, since shops in every scene use it.
			DontDestroyOnLoad( gameObject );

			isBlocking = false;

			// Hidden until the first FadeIn.
			canvasGroup.alpha = 0.0f;
			canvasGroup.gameObject.SetActive( false );
		}

		void OnDestroy()
		{
			if( instance == this )
			{
				instance = null;
			}
		}

		/// <summary>
		/// Starts from the current alpha, so a FadeIn during a FadeOut turns back from where it
		/// is. A new call replaces any pending callback without invoking it.
		/// </summary>
		public void FadeIn( float _duration, Action _callback = null )
		{
			isBlocking = true;

			canvasGroup.gameObject.SetActive( true );
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;

			easingFinishedCallback = _callback;
			alphaEasing = new ValueEasing( canvasGroup.alpha, 1.0f, _duration, SplineEasing.Linear );
		}

		/// <summary>
		/// Input stays blocked until the canvas is fully transparent; then it is hidden.
		/// </summary>
		public void FadeOut( float _duration, Action _callback = null )
		{
			easingFinishedCallback = _callback;
			alphaEasing = new ValueEasing( canvasGroup.alpha, 0.0f, _duration, SplineEasing.Linear );
		}

		void Update()
		{
			if( alphaEasing != null )
			{
				alphaEasing.Increase( Time.deltaTime );
				canvasGroup.alpha = alphaEasing.Current;
				if( alphaEasing.EndReached )
				{
					alphaEasing = null;

					if( canvasGroup.alpha == 0.0f )
					{
						canvasGroup.blocksRaycasts = false;
						canvasGroup.interactable = false;
						canvasGroup.gameObject.SetActive( false );
						isBlocking = false;
					}

					if( easingFinishedCallback != null )
					{
						// Cleared before invoking, so the callback can start another fade with its
						// own callback.
						Action tempCallback = easingFinishedCallback;
						easingFinishedCallback = null;
						tempCallback();
					}
				}
			}
		}
	}
}
