/*
 * Fades a full-screen CanvasGroup between transparent and opaque. It runs as a scene-persistent
 * singleton and blocks input while the group is shown. A fade call starts a linear easing from the
 * current alpha. Update advances the easing by frame time and fires the optional callback at the
 * end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using aldetor;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class CanvasFader : MonoBehaviour
	{
		private static CanvasFader instance = null;

		public CanvasGroup canvasGroup;

		ValueEasing alphaEasing;

		private Action easingFinishedCallback;

		// in use by CanvasFader while fading in and out!
		private bool isBlocking;

		public static CanvasFader Instance
		{
			get
			{
				return instance;
			}
		}

		public bool IsBlocking
		{
			get
			{
				return isBlocking;
			}
		}

		void Awake()
		{
			//Check if instance already exists
			if( instance != null && instance != this )
			{
				//If instance already exists and it's not this:
				//then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of a CanvasFader.
				Destroy( gameObject );
				return;
			}

			instance = this;
			DontDestroyOnLoad( gameObject );

			isBlocking = false;

			canvasGroup.gameObject.SetActive( false );
		}

		void Start()
		{
			canvasGroup.alpha = 0.0f;
		}


		public void FadeToBlack( float _duration, Action _callback = null )
		{
			isBlocking = true;

			canvasGroup.gameObject.SetActive( true );
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;

			// Starting a fade replaces any callback still pending from an earlier fade, which then
			// never runs.
			easingFinishedCallback = _callback;
			alphaEasing = new ValueEasing( canvasGroup.alpha, 1.0f, _duration, SplineEasing.Linear );
		}

		public void FadeToTransparent( float _duration, Action _callback = null )
		{
			isBlocking = true;

			canvasGroup.gameObject.SetActive( true );
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;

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
					// Raycast blocking ends with every fade, but the group is hidden and
					// IsBlocking cleared only after reaching zero alpha. After a fade to black,
					// IsBlocking stays true.
					canvasGroup.blocksRaycasts = false;
					canvasGroup.interactable = false;

					if( canvasGroup.alpha == 0.0f )
					{
						canvasGroup.gameObject.SetActive( false );
						isBlocking = false;
					}

					if( easingFinishedCallback != null )
					{
						// The field is cleared before invoking, so the callback may start another
						// fade with its own callback.
						Action tempCallback = easingFinishedCallback;
						easingFinishedCallback = null;
						tempCallback();
					}
				}
			}
		}


	}
}
