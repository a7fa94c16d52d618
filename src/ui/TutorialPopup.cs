/*
 * Screen that shows a tutorial message and reports dismissal through Config.ClickCallback. Reset
 * prepares a pooled instance: it clears state, registers the back-button handler and listens for
 * MainText to finish so ContinueText can be highlighted. onObjectReleased removes those
 * subscriptions. Init chooses how the popup is dismissed: with WaitForButton it hides ClickCatcher
 * and waits on TutorialManager for the button with TutorialId; otherwise the catcher's click or
 * the back button dismisses it. FadeIn and FadeOut play optional clips, and Update fires their
 * callback once the animation stops.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[DisallowMultipleComponent]
	public class TutorialPopup : IScreen, IPoolingAware
	{
		public AnimationClip FadeInAnim;

		public AnimationClip FadeOutAnim;

		public Button ClickCatcher;

		public bool WaitForButton;

		public string TutorialId;

		public TextIteratorBehaviour MainText;

		public Highlight ContinueText;

		private Animation animationComp;

		private TutorialPopup.Config config;

		private Action animEndedCallback;

		/// <summary>
		/// Seconds since Reset, counted in Update; used to ignore dismiss clicks during the first
		/// 0.75 seconds.
		/// </summary>
		private float timeElapsed;

		private void Awake()
		{
			this.animationComp = base.GetComponent<Animation>();
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			if (this.ClickCatcher)
			{
				this.ClickCatcher.onClick.RemoveAllListeners();
			}
			// A new delegate built from the same target and method compares equal to the one
			// registered in Reset.
			Lifecycle.Instance.UnregisterBackButtonCallback(new Action(this.onBackButton));
			if (this.MainText != null)
			{
				this.MainText.IteratorEnded -= new Action(this.onIteratorEnded);
			}
		}

		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(new Action(this.onBackButton));
		}

		public void Reset()
		{
			this.animEndedCallback = null;
			this.timeElapsed = 0f;
			this.config = null;
			Lifecycle.Instance.RegisterBackButtonCallback(new Action(this.onBackButton));
			if (this.MainText != null)
			{
				this.MainText.IteratorEnded += new Action(this.onIteratorEnded);
			}
		}

		/// <summary>
		/// Unsubscribes itself, so the continue highlight is applied once per Reset.
		/// </summary>
		private void onIteratorEnded()
		{
			if (this.MainText != null)
			{
				this.MainText.IteratorEnded -= new Action(this.onIteratorEnded);
			}
			if (this.ContinueText != null)
			{
				this.ContinueText.SetHighlight(true);
			}
		}

		/// <summary>
		/// In WaitForButton mode the back button does nothing, because dismissal is left to the
		/// tutorial button.
		/// </summary>
		private void onBackButton()
		{
			if (!this.WaitForButton && this.ClickCatcher)
			{
				this.onButtonClicked();
			}
		}

		public override void Init(object _data)
		{
			this.config = (_data as TutorialPopup.Config);
			if (this.WaitForButton)
			{
				if (this.ClickCatcher)
				{
					this.ClickCatcher.gameObject.SetActive(false);
				}
				TutorialManager.Instance.WaitForTutorialButton(this.TutorialId, new Action(this.onButtonClicked));
			}
			else if (this.ClickCatcher)
			{
				this.ClickCatcher.onClick.AddListener(new UnityEngine.Events.UnityAction(this.onButtonClicked));
			}
		}

		private void onButtonClicked()
		{
			// Example: when not waiting for a button, a click 0.5 seconds after Reset is dropped;
			// dismissals from the tutorial button are never delayed.
			if (!this.WaitForButton && this.timeElapsed < 0.75f)
			{
				return;
			}
			if (this.config != null && this.config.ClickCallback != null)
			{
				Action clickCallback = this.config.ClickCallback;
				// Cleared before it is invoked, so a repeated click, back press or button
				// notification runs the callback at most once.
				this.config.ClickCallback = null;
				clickCallback();
			}
		}

		public override void Show(bool _firstTime)
		{
		}

		public override void FadeIn(Action _callback)
		{
			if (this.animationComp && this.FadeInAnim)
			{
				this.animEndedCallback = _callback;
				this.animationComp.Play(this.FadeInAnim.name);
			}
			else
			{
				_callback();
			}
		}

		public override void FadeOut(Action _callback)
		{
			if (this.animationComp && this.FadeOutAnim)
			{
				this.animEndedCallback = _callback;
				this.animationComp.Play(this.FadeOutAnim.name);
			}
			else
			{
				_callback();
			}
		}

		private void Update()
		{
			this.timeElapsed += Time.deltaTime;
			// Polls isPlaying each frame; the callback is cleared before it runs, so it fires once
			// per fade.
			if (this.animEndedCallback != null && this.animationComp && !this.animationComp.isPlaying)
			{
				Action action = this.animEndedCallback;
				this.animEndedCallback = null;
				action();
			}
		}

		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		/// <summary>
		/// Ignores its input, so a restored popup gets its state from Reset and Init.
		/// </summary>
		public override void Deserialize(SerializableData _data)
		{
		}

		public class Config
		{
			public Action ClickCallback;
		}
	}
}
