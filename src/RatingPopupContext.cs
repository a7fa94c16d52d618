/*
 * Shows a rating popup when the level context enters LevelEnemies, but only if the player has
 * never answered it, has a highest sector of 28 or more, has just won a boss fight, and the
 * cooldown has passed. Game time fades to a stop while the screen is up and fades back once the
 * answer comes in.
 */
using System;
using aldetor;
using aldetor.config;
using aldetor.eventbus;
using aldetor.tracking;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;
using UnityEngine;

namespace aldetor {
	public class RatingPopupContext : MonoBehaviour {
		public IScreen RatingScreen;

		/// <summary>
		/// The subscription is made only if LevelContext exists when Start runs, and it is removed
		/// again in OnDestroy.
		/// </summary>
		private void Start() {
			if(LevelContext.Instance != null) {
				LevelContext.Instance.StateChanged += onLevelContextStateChanged;
			}
		}

		private void OnDestroy() {
			if(LevelContext.Instance != null) {
				LevelContext.Instance.StateChanged -= onLevelContextStateChanged;
			}
		}

		private void onLevelContextStateChanged(LevelContext.ContextState _contextState) {
			if(_contextState != LevelContext.ContextState.LevelEnemies) {
				return;
			}

			//after answered for one
			GameContext gameCtx = GameContext.Instance;
			if(gameCtx.RatingPopupAnswered) {
				return;
			}

			if(GameProgressManager.Instance.HighestSector <= 27) {
				return;
			}

			//after boss
			BossFightResultEvent bossEvent = EventBus.Instance.GetLastEvent<BossFightResultEvent>();
			if(bossEvent == null || !bossEvent.Won) {
				return;
			}

			//cooldown
			int viewCount = gameCtx.RatingPopupShownCount;
			DateTime lastViewDateUTC = gameCtx.RatingPopupViewTime;
			int cooldown = 24;
			if(viewCount > 1) {
				cooldown = 48;
			}
			if(viewCount > 0) {
				if(DateTime.UtcNow.Subtract(lastViewDateUTC).TotalHours < cooldown) {
					return;
				}
			}

			//Show dialog
			RatingPopupScreen.Config config = new RatingPopupScreen.Config();
			// The callback pops the screen, stores the answer as a transaction and tracks it. For
			// Rate or Mail it then opens an external link before restoring time.
			config.EndedCallback = delegate(RatingPopupScreen.RatingResult _result) {
				ScreenController.MenuInstance.PopScreen(null);
				RatingTransaction transaction = new RatingTransaction(DateTime.UtcNow, _result);
				TransactionDBManager.Instance.ApplyTransaction(transaction);
				TrackingUtility.TrackRating(_result, gameCtx.RatingPopupShownCount);
				if(_result == RatingPopupScreen.RatingResult.Rate) {
					string url = "market://details?id=com.example.spaceclicker";
					Application.OpenURL(url);
				}
				if(_result == RatingPopupScreen.RatingResult.Mail) {
					string mailto = "support@studio.example";
					// EscapeURL turns spaces into '+', which a mailto subject would show as
					// written, so they are rewritten as %20.
					string subject = WWW.EscapeURL("Idle Space Feedback").Replace("+", "%20");
					string url = "mailto:" + mailto + "?subject=" + subject;
					Application.OpenURL(url);
				}
				TimeManager.Instance.FadeTimeFactor(1f, 0.3f, SplineEasing.CubicOut);
			};

			TimeManager.Instance.FadeTimeFactor(0f, 0.3f, SplineEasing.CubicOut);
			ScreenController.MenuInstance.PushScreen(RatingScreen, config);
		}

		private void Update() {
		}
	}
}
