/*
 * Opens the configured URL when the TutorialAwareButton on the same object raises Clicked, so the
 * link follows that button's tutorial gating.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(TutorialAwareButton))]
	public class ZendeskButton : MonoBehaviour
	{
		public string URL;

		private TutorialAwareButton button;

		private void Awake()
		{
			this.button = base.GetComponent<TutorialAwareButton>();
		}

		private void Start()
		{
			if (this.button != null)
			{
				// Subscribes in Start and unsubscribes in OnDestroy, so the handler does not
				// outlive the component.
				this.button.Clicked += new Action<TutorialAwareButton>(this.onButton);
			}
		}

		private void OnDestroy()
		{
			if (this.button != null)
			{
				this.button.Clicked -= new Action<TutorialAwareButton>(this.onButton);
			}
		}

		private void onButton(TutorialAwareButton _obj)
		{
			Application.OpenURL(this.URL);
		}
	}
}
