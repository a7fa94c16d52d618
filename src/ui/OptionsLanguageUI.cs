/*
 * Options-menu entry that opens the language selection overlay on top of the enclosing screen.
 * onShow attaches the button handler and onHide detaches it.
 */
using UnityEngine;
using aldetor;
using aldetor.ui;

namespace aldetor.ui
{
	public class OptionsLanguageUI : MenuSubUI 
	{
		public IScreen LanguageSelection;
		public TutorialAwareButton LanguageButton;

		public override void onShow()
		{
			LanguageButton.Clicked += onLanguageButton;
		}

		public override void onHide()
		{
			LanguageButton.Clicked -= onLanguageButton;
		}

		private void onLanguageButton(TutorialAwareButton _obj)
		{
			// The overlay's close callback pops the top overlay of the same controller that pushed
			// it. With no enclosing IScreen, the click does nothing.
			var parentScreen = this.gameObject.GetComponentInParent<IScreen>();
            if (parentScreen != null)
            {
                LanguageSelectionScreen.Config config = new LanguageSelectionScreen.Config();
                config.ClosedCallback = () =>
                {
                    parentScreen.ScreenController.PopOverlay();
                };
                parentScreen.ScreenController.PushOverlay(LanguageSelection, config);
            }
		}

	}
}
