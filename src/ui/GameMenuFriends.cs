/*
 * Wires the game menu's social buttons (raffle wheel, daily raffle, friends, mailbox, Discord and
 * achievements) and shows the mailbox and achievement badges. Reset subscribes every handler
 * without a guard, and onObjectReleased, also run from OnDestroy, unsubscribes them, so the two
 * must alternate to avoid duplicate handlers. Achievements and the wheel are pushed as full
 * screens and the daily raffle as an overlay on the nearest parent IScreen, each popped by its own
 * callback. Friends and mailbox are handed to ServerFunctionalityContext.
 */
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using aldetor.config;
using aldetor.brabemex;

namespace aldetor.ui
{
	public class GameMenuFriends : MonoBehaviour, IPoolingAware
	{
		[Header("Raffle Wheel")]
		public TutorialAwareButton WheelOfFortuneButton;
		public IScreen WheelOfFortuneScreen;

		[Header("Daily Raffle")]
		public TutorialAwareButton DailyRaffleButton;
		public IScreen DailyRaffleScreen;
		
		[Header("Friends")]
		public TutorialAwareButton FriendsButton;
		public IScreen FriendsScreen;
		public IScreen FriendsLoadingOverlay;

		[Header("Mailbox")]
		public TutorialAwareButton MailboxButton;
		public LocalizableText MailboxText;
		public GameObject MailboxBadge;
		public IScreen MailboxScreen;
		public IScreen MailboxLoadingOverlay;

		[Header("Discord")]
		public TutorialAwareButton DiscordButton;

		[Header("Achievements")]
		public TutorialAwareButton AchievementsButton;
		public IScreen AchievementsScreen;
		public GameObject AchievementsBadge;

		private void OnDestroy()
		{
			onObjectReleased(null);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			WheelOfFortuneButton.Clicked -= onWheelOfFortune;
			DailyRaffleButton.Clicked -= onDailyRaffle;
			FriendsButton.Clicked -= onFriends;
			MailboxButton.Clicked -= onMailbox;
			DiscordButton.Clicked -= onDiscordButton;
			AchievementsButton.Clicked -= onAchievementsButton;
		}

		public void Reset()
		{
			WheelOfFortuneButton.Clicked += onWheelOfFortune;
			DailyRaffleButton.Clicked += onDailyRaffle;
			FriendsButton.Clicked += onFriends;
			MailboxButton.Clicked += onMailbox;
			DiscordButton.Clicked += onDiscordButton;
			AchievementsButton.Clicked += onAchievementsButton;
			
			// Before the mailbox data has loaded the count text is blank and the badge hidden;
			// once loaded, 3 messages show "(3)" with the badge on.
			if (MailboxManager.Instance.DataLoaded)
			{
				MailboxText.SetText("(" + MailboxManager.Instance.MessageCount + ")");
				MailboxBadge.SetActive(MailboxManager.Instance.MessageCount > 0);
			}
			else
			{
				MailboxText.SetText(string.Empty);
				MailboxBadge.SetActive(false);
			}

			// The achievements badge shows whenever an achievement has not been taken.
			AchievementsBadge.SetActive(AchievementManager.Instance.HasUntakenAchievements());
		}

		private void onAchievementsButton(TutorialAwareButton _tutorialAwareButton)
		{
			IScreen parent = gameObject.GetComponentInParent<IScreen>();
			if (parent != null)
			{
				AchievementScreen.Config _overlayConfig = new AchievementScreen.Config();
				_overlayConfig.ClosedCallback = () =>
				{
					// Pushed as a full screen, so the close callback pops a screen rather than an
					// overlay.
					parent.ScreenController.PopScreen(null);
				};

				parent.ScreenController.PushScreen(AchievementsScreen, _overlayConfig);
			}
		}

		private void onDiscordButton(TutorialAwareButton _tutorialAwareButton)
		{
            // Opens the community invite link with whatever the platform uses for web links.
            Application.OpenURL("https://discord.gg/INVITE_CODE");
		}
		
		private void onMailbox(TutorialAwareButton _tutorialAwareButton)
		{
			// Without a ServerFunctionalityContext instance the click does nothing.
			if (ServerFunctionalityContext.Instance != null)
			{
				ServerFunctionalityContext.Instance.OpenMailboxScreen();
			}
		}

		private void onFriends(TutorialAwareButton _tutorialAwareButton)
		{
			if (ServerFunctionalityContext.Instance != null)
			{
				ServerFunctionalityContext.Instance.OpenFriendsScreen();
			}
		}
		
		private void onDailyRaffle(TutorialAwareButton _tutorialAwareButton)
		{
			IScreen parent = gameObject.GetComponentInParent<IScreen>();
			if (parent != null)
			{
				DailyRaffleScreen.Config _screenConfig = new DailyRaffleScreen.Config();
				// The daily raffle is an overlay and closes on EndedCallback rather than a closed
				// callback.
				_screenConfig.EndedCallback = () =>
				{
					parent.ScreenController.PopOverlay(null);
				};
				
				parent.ScreenController.PushOverlay(this.DailyRaffleScreen, _screenConfig);
			}
		}

		private void onWheelOfFortune(TutorialAwareButton _tutorialAwareButton)
		{
			IScreen parent = gameObject.GetComponentInParent<IScreen>();
			if (parent != null)
			{
				WheelOfFortuneScreen.Config _screenConfig = new WheelOfFortuneScreen.Config();
				_screenConfig.ClosedCallback = () =>
				{
					parent.ScreenController.PopScreen(null);
				};
				
				parent.ScreenController.PushScreen(this.WheelOfFortuneScreen, _screenConfig);
			}
		}
	}
}
