/*
 * Wires the FAQ, support and settings buttons of a pooled menu section: Reset subscribes the
 * handlers once and onObjectReleased removes them. FAQ opens a help page in the browser, settings
 * pushes the options screen as an overlay on the nearest parent IScreen, and support opens a mail
 * draft.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.brabemex;
using TMPro;

namespace aldetor.ui
{
	public class GameMenuAldetorUI : MonoBehaviour, IPoolingAware
	{
		public TutorialAwareButton FAQButton;
		public TutorialAwareButton SupportButton;
		public TutorialAwareButton SettingsButton;
		
		public IScreen SettingsScreen;
		
		/// <summary>
		/// Guards Reset so repeated calls between releases do not subscribe the handlers twice.
		/// </summary>
		private bool eventsRegistered = false;

		public void onObjectReleased(GameObject _releasedObject)
		{
			SupportButton.Clicked -= onSupportButton;
			SettingsButton.Clicked -= onSettingsButton;
			FAQButton.Clicked -= onFAQButton;
			
			// Cleared so the next Reset after reuse from the pool subscribes again.
			eventsRegistered = false;
		}

		public void Reset()
		{
			if (!eventsRegistered)
			{
				SupportButton.Clicked += onSupportButton;
				SettingsButton.Clicked += onSettingsButton;
				FAQButton.Clicked += onFAQButton;

				eventsRegistered = true;
			}
		}

		private void onFAQButton(TutorialAwareButton _tutorialAwareButton)
		{
			Application.OpenURL("https://help.studio.example/hc/categories/360000108593");
		}

		private void onSettingsButton(TutorialAwareButton _tutorialAwareButton)
		{
			IScreen parent = gameObject.GetComponentInParent<IScreen>();
			if (parent != null)
			{
				OptionsScreen.Config _screenConfig = new OptionsScreen.Config();
				// The options screen's close callback pops the overlay it was pushed as.
				_screenConfig.CloseCallback = () =>
				{
					parent.ScreenController.PopOverlay(null);
				};
				
				parent.ScreenController.PushOverlay(this.SettingsScreen, _screenConfig);
			}
		}

		private void onSupportButton(TutorialAwareButton _tutorialAwareButton)
		{
			string recipient = "support@studio.example";
			string subject = "Idle Space Feedback";

			if (BrabeMexUserService.Instance.HasHandle)
			{
				// The player's handle is added to the subject when one exists.
				subject += " " + BrabeMexUserService.Instance.UserHandle;
			}

			string safeSubject = WWW.EscapeURL(subject).Replace("+","%20");
			
			Application.OpenURL("mailto:" + recipient + "?subject=" + safeSubject);
		}
	}
}
