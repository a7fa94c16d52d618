/*
 * Options-menu panel with three buttons. One opens the team screen as an overlay on the enclosing
 * screen's controller, and the other two open fixed web pages in the external browser. onShow
 * subscribes the handlers and onHide removes them.
 */
using aldetor;
using aldetor.ui;
using UnityEngine;

namespace aldetor.ui
{
	public class OptionsTeamUI : MenuSubUI 
	{
		public TutorialAwareButton TeamButton;
		public IScreen TeamScreen;
		public TutorialAwareButton PrivacyPolicyButton;
		public TutorialAwareButton TOSButton;

		public override void onHide()
		{
			TeamButton.Clicked -= onTeamButton;
			PrivacyPolicyButton.Clicked -= onPrivacyPolicyButton;
			TOSButton.Clicked -= onTOSButton;
		}

		public override void onShow()
		{
			TeamButton.Clicked += onTeamButton;
			PrivacyPolicyButton.Clicked += onPrivacyPolicyButton;
			TOSButton.Clicked += onTOSButton;
		}

		private void onPrivacyPolicyButton(TutorialAwareButton _tutorialAwareButton)
		{
			Application.OpenURL("https://www.iubenda.com/privacy-policy/8037777");
		}

		private void onTOSButton(TutorialAwareButton _tutorialAwareButton)
		{
			Application.OpenURL("https://www.studio.example/terms-of-service");
		}

		private void onTeamButton(TutorialAwareButton _tutorialAwareButton)
		{
			// The overlay's close callback pops it off the same controller. Without an enclosing
			// IScreen, nothing opens.
			IScreen parentScreen = this.gameObject.GetComponentInParent<IScreen>();
			if (parentScreen != null)
			{
				// The name has to be fully qualified because the TeamScreen field hides the
				// TeamScreen type inside this class.
				global::aldetor.ui.TeamScreen.Config config = new global::aldetor.ui.TeamScreen.Config();
				config.CloseCallback =  () =>
				{
					parentScreen.ScreenController.PopOverlay();
				};
				parentScreen.ScreenController.PushOverlay(TeamScreen, config);
			}
		}
	}
}
