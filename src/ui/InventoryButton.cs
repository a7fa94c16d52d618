/*
 * Opens the inventory screen when the attached button is clicked and fades the time factor to 0
 * over 0.3 seconds. When the screen closes, it pops the screen and fades the time factor back to
 * 1.
 */
using UnityEngine;

namespace aldetor.ui
{
	[RequireComponent(typeof(TutorialAwareButton))]
	public class InventoryButton : MonoBehaviour
	{
		private TutorialAwareButton buttonComp;
		public IScreen InventoryScreen;
		
		private void Awake()
		{
			buttonComp = GetComponent<TutorialAwareButton>();
		}

		private void Start()
		{
			buttonComp.Clicked += onButton;
		}
		
		private void OnDestroy()
		{
			buttonComp.Clicked -= onButton;
		}

		private void onButton(TutorialAwareButton _tutorialAwareButton)
		{
			var config = new InventoryScreen.Config();
			// The callback reverses both steps of onButton, so closing the screen restores the
			// time factor.
			config.ClosedCallback = () =>
			{
				ScreenController.MenuInstance.PopScreen(null);
				TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, util.SplineEasing.CubicOut);
			};
			
			ScreenController.MenuInstance.PushScreen(InventoryScreen, config);
			TimeManager.Instance.FadeTimeFactor(0, 0.3f, util.SplineEasing.CubicOut);
		}
	}
}
