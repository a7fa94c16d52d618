using aldetor.ui;
using UnityEngine;

namespace aldetor.ui
{
	/// <summary>
	/// Shows a tutorial image if the player didn't touched the screen for a few seconds.
	/// This is a persistent gameobject.
	/// </summary>
	public class TouchTutorial : MonoBehaviour
	{

		public GameObject Container;

		private static TouchTutorial instance;

		public static void NotifyTouch()
		{
			if (instance != null) {
				instance.notifyTouch ();
			}
		}

		private void Awake()
		{
			// Only the first instance stays; later copies destroy their own object.
			if (instance != null && instance.GetInstanceID () != GetInstanceID ()) {
				Destroy (gameObject);
				return;
			}

			instance = this;
		}

		private void OnDestroy()
		{
			// Only the registered instance clears the static.
			if (instance != null && instance.GetInstanceID () == GetInstanceID ()) {
				instance = null;
			}
		}

		private void Start()
		{
			Container.SetActive (false);
			elapsedTime = 0f;
		}

		private void notifyTouch()
		{
			elapsedTime = 0f;
			Container.SetActive (false);
		}

		private float elapsedTime = 0f;
		private bool suspended = false;

		public static void SetSuspended(bool _val)
		{
			if (instance != null) {
				instance.suspended = _val;
			}
		}

		private void Update()
		{
			bool shouldCount = false;
			// we don't count time if the tutorial is suspended,
			// if the game is in cutscene mode or when we are in the second dimension
			if (!suspended && !TimeManager.CutsceneActive && GameProgressManager.Instance.Dimension <= 1) {

				// we only show the touch tutorial if the menu has not been opened
				if (FeatureToggles.DontPauseInUpgradeMenu) {
					// With the toggle set, only the upgrade menu being on top still allows
					// counting.
					if (ScreenController.MenuInstance.ScreenCount >= 1 && !(ScreenController.MenuInstance.CurrentScreen is UpgradeMenuScreen)) {
						return;
					}
				} else {
					if (ScreenController.MenuInstance.ScreenCount > 0) {
						return;
					}
				}

				// if the tutorial is active we don't count the time for sector 1 at all until we can reach sector 2
				if (GameProgressManager.Instance.HighestSector < 3) {
					// Time counts only while the hint is hidden.
					if (!Container.activeInHierarchy) {
						shouldCount = true;
					}
				}
				else {

					// in sector 2 and above we show the tutorial if the player is fighting the boss.
					if (GameContext.Instance.ABGroup == "tutorial_v14_test" || GameContext.Instance.ABGroup == "tutorial_v14_test_easy") {
						if (LevelContext.Instance != null) {
							if (LevelContext.Instance.State == LevelContext.ContextState.BossFight) {
								if (!Container.activeInHierarchy) {
									shouldCount = true;
								}
							}

							// when the boss is dead we reset the time to zero
							if (LevelContext.Instance.State != LevelContext.ContextState.BossFight) {
								elapsedTime = 0f;
							}

						}

					}
				}

			}

			// Uses TimeManager's delta so the timer follows that clock.
			if (shouldCount) {
				elapsedTime += TimeManager.DeltaTime;
				// The hint appears after more than two seconds without a touch.
				if (elapsedTime > 2f) {
					// enough time is passed, show the tutorial
					Container.SetActive (true);
				}
			}

		}
	}
}
