/*
 * Sequences the in-game overlay screens and hyperspace transitions as a scene singleton. Each Show
 * method clears the UI-effects screen stack, pushes one screen with a config, and wraps the
 * caller's callback so the screen is popped before that callback runs. The fade methods drive
 * LevelBackgroundManager and Hyperspeed together. KillAllTransitions stops both and empties the
 * UI-effects stack.
 */
using System;
using aldetor.ui;
using UnityEngine;

namespace aldetor {
	public class InGameTransitionManager : MonoBehaviour {

		private static InGameTransitionManager instance;

		/// <summary>
		/// Screen references assigned in the Unity inspector; each Show method pushes its matching
		/// one.
		/// </summary>
		[Header("Screens")]
		public IScreen BossIntroduction;
		public IScreen BossEscaped;
		public IScreen PlayerDiedFX;
		public IScreen PlayerDied;
		public IScreen PlayerRespawn;
		public IScreen IdleReward;
		public IScreen PremiumPurchase;

		/// <summary>
		/// Null until an object of this type has run Awake.
		/// </summary>
		public static InGameTransitionManager Instance { get { return instance; } }

		private void Awake() {
			// Comparing instance IDs lets the registered object pass if Awake runs on it again. A
			// second copy destroys its whole GameObject and returns before taking the slot.
			if (instance != null && instance.GetInstanceID() != GetInstanceID()) {
				Destroy(gameObject);
				return;
			}

			instance = this;
		}

		public void KillAllTransitions() {
			ScreenController.UiFxInstance.ClearScreens();
			LevelBackgroundManager.Instance.KillTransition();
			Hyperspeed.HyperspaceInstance.KillTransition();
		}

		public void ShowPremiumPurchase(double _amount, Action _callback) {
			PremiumPurchaseScreen.Config config = new PremiumPurchaseScreen.Config();
			config.Amount = _amount;
			config.EndedCallback = () => {
				ScreenController.UiFxInstance.PopScreen();
				if(_callback != null) {
					_callback();
				}
			};

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(PremiumPurchase, config);

		}

		public void ShowBossIntroduction(bool _fastMode, Action _callback) {
			Debug.Log("Boss Intro: mode: " + _fastMode);
			IncommingBossScreen.Config config = new IncommingBossScreen.Config {
				EndedCallback = () => {
					ScreenController.UiFxInstance.PopScreen();
					if (_callback != null) {
						_callback();
					}
				}
			};

			config.FastMode = _fastMode;

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(BossIntroduction, config);
		}

		public void ShowBossEscaped(bool _fastMode, Action _callback) {
			// Reuses IncommingBossScreen.Config, so the escaped screen takes the same fast-mode
			// and end-callback settings as the introduction.
			IncommingBossScreen.Config config = new IncommingBossScreen.Config {
				EndedCallback = () => {
					ScreenController.UiFxInstance.PopScreen();
					if (_callback != null) {
						_callback();
					}
				}
			};

			config.FastMode = _fastMode;

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(BossEscaped, config);
		}

		public void ShowPlayerDied(Action<bool> _callback) {
			PlayerDiedScreen.Config config = new PlayerDiedScreen.Config();

			// This flow uses two stacks: an effect screen on UiFxInstance and the config-driven
			// screen on MenuInstance. The ended callback pops both and passes the screen's
			// continue flag on to the caller.
			config.EndedCallback = (bool _continue) => {
				ScreenController.UiFxInstance.PopScreen();
				ScreenController.MenuInstance.PopScreen();
				if (_callback != null) {
					_callback(_continue);
				}
			};

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(PlayerDiedFX);
			ScreenController.MenuInstance.PushScreen(PlayerDied, config);
		}

		public void ShowPlayerRespawn(Action _respawn, Action _callback) {
			PlayerRespawnScreen.Config config = new PlayerRespawnScreen.Config();
			// _respawn is handed to the screen as it is, while _callback is null-checked inside
			// the wrapper.
			config.ShowPlayerCallback = _respawn;
			config.EndedCallback = () => {
				ScreenController.UiFxInstance.PopScreen();
				if (_callback != null) {
					_callback();
				}
			};

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(PlayerRespawn, config);
		}

		public void FadeInHyperSpeed(bool _fastMode, Action _callback) {
			LevelBackgroundManager.Instance.HyperspeedInAnim(_fastMode);
			Hyperspeed.HyperspaceInstance.FadeIn(_fastMode, () => {
				if(_callback != null) {
					_callback();
				}
			});
		}

		public void FadeOutHyperSpeed(bool _fastMode, Action _callback) {
			// Waits 1 second, or 0.3 in fast mode, before starting the background out animation
			// and the hyperspace fade-out. The caller's callback is handed to FadeOut.
			float delay = 1f;
			if(_fastMode) {
				delay = 0.3f;
			}

			Hyperspeed.HyperspaceInstance.Wait(delay, () => {
				LevelBackgroundManager.Instance.HyperspeedOutAnim(_fastMode);
				Hyperspeed.HyperspaceInstance.FadeOut(_fastMode, () => {
					if(_callback != null) {
						_callback();
					}
				});
			});
		}
	}
}
