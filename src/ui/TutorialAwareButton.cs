/*
 * Extends TutorialAwareUI for buttons. It registers with TutorialManager as a button alongside the
 * base UI registration. It forwards Button clicks to Clicked and TutorialClick only when
 * TutorialManager allows this tutorial id. Start, release, reset, destroy and id changes each
 * repeat the base's UI registration step for the button registration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Button))]
	public class TutorialAwareButton : TutorialAwareUI
	{
		private Button buttonComp;

		public Button Button
		{
			get
			{
				// Looks the Button up lazily, so the property works even before Awake has run.
				if (this.buttonComp == null)
				{
					this.buttonComp = base.GetComponent<Button>();
				}
				return this.buttonComp;
			}
		}

		public event Action<TutorialAwareButton> Clicked;

		public event Action<string> TutorialClick;

		/// <summary>
		/// This method hides the base Awake, so it calls base.Awake explicitly to keep the canvas
		/// group and tutorial id setup.
		/// </summary>
		new private void Awake()
		{
			base.Awake();
			this.buttonComp = base.GetComponent<Button>();
		}

		new private void Start()
		{
			base.Start();
			TutorialManager.Instance.RegisterButton(this);
			this.buttonComp.onClick.AddListener(new UnityEngine.Events.UnityAction(this.onButtonClicked));
		}

		public override void onObjectReleased(GameObject _releasedObject)
		{
			TutorialManager.Instance.UnregisterButton(this);
			base.onObjectReleased(_releasedObject);
		}

		public override void Reset()
		{
			base.Reset();
			TutorialManager.Instance.RegisterButton(this);
		}

		private new void OnDestroy()
		{
			TutorialManager.Instance.UnregisterButton(this);
			base.OnDestroy();
		}

		/// <summary>
		/// Unregisters before the id changes and registers again afterwards, so TutorialManager
		/// sees the button under its new id. Because this hides the base method, a call made
		/// through a TutorialAwareUI reference runs only the base version.
		/// </summary>
		public new void SetTutorialId(string _id)
		{
			TutorialManager.Instance.UnregisterButton(this);
			base.SetTutorialId(_id);
			TutorialManager.Instance.RegisterButton(this);
		}

		private void onButtonClicked()
		{
			// Removes the highlight even when TutorialManager then blocks the click.
			base.onInternalClick();
			if (TutorialManager.Instance.IsButtonAllowed(this.TutorialId))
			{
				string tutorialId = this.TutorialId;
				if (this.TutorialClick != null)
				{
					this.TutorialClick(tutorialId);
				}
				if (this.Clicked != null)
				{
					this.Clicked(this);
				}
			}
		}
	}
}
