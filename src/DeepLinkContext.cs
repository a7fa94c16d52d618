/*
 * Shows an invite overlay for a pending invite deep link once the level is in its enemy or
 * boss-fight state. Start subscribes to level state changes and to new deep links, and then checks
 * once right away so that a link that arrived earlier is also handled. OnDestroy unsubscribes, and
 * skips any singleton that is already gone. The check copies the user id and name and clears the
 * link before it opens the overlay. Whichever answer the player gives, the overlay is popped
 * afterwards.
 */
using UnityEngine;
using aldetor.ui;
using aldetor.brabemex;
using aldetor.transaction;

namespace aldetor
{
	public class DeepLinkContext : MonoBehaviour 
	{
		public IScreen InviteScreen;

		void Start()
		{
			LevelContext.Instance.StateChanged += onLevelContextStateChanged;
			DeepLinkManager.Instance.NewDeepLink += onNewDeepLink;

			checkDeepLinkAction();
		}

		void OnDestroy()
		{
			if (LevelContext.Instance != null)
				LevelContext.Instance.StateChanged -= onLevelContextStateChanged;
			
			if (DeepLinkManager.Instance != null)
				DeepLinkManager.Instance.NewDeepLink -= onNewDeepLink;
		}


		private void onNewDeepLink()
		{
			this.checkDeepLinkAction();
		}

		private void onLevelContextStateChanged(LevelContext.ContextState _contextState)
		{
			this.checkDeepLinkAction();
		}

		private void checkDeepLinkAction()
		{
			if (LevelContext.Instance != null)
			{
				if (LevelContext.Instance.State == LevelContext.ContextState.LevelEnemies ||
				    LevelContext.Instance.State == LevelContext.ContextState.BossFight)
				{
					var action = DeepLinkManager.Instance.CurrentAction;
					if (action == DeepLinkManager.DeepLinkAction.InviteUser)
					{
						var userId = DeepLinkManager.Instance.CurrentUserId;
						var userName = DeepLinkManager.Instance.CurrentUserName;
						DeepLinkManager.Instance.ClearDeepLink();

						UserInfoManager.Instance.RequestUserInfo (new System.Collections.Generic.List<string>{ userId });

						DeepLinkInviteScreen.Config data = new DeepLinkInviteScreen.Config();
						data.UserId = userId;
						data.UserName = userName;
						data.ClosedCallback = (_val) =>
						{
							// An invite transaction is applied only on a true answer, for a user
							// other than the player, who is not already a friend.
							if (_val == true && BrabeMexUserService.Instance.UserId != userId && TransactionDBManager.Instance.Inventory.friends.IsFriend(userId) == false)
							{
								aldetor.transaction.InviteFriendTransaction trans = new aldetor.transaction.InviteFriendTransaction(userId, BrabeMexService.Instance.GetServerTime(), System.DateTime.Now);
								TransactionDBManager.Instance.ApplyTransaction(trans);
							}

							ScreenController.MenuInstance.PopOverlay(() =>
								{
									TimeManager.Instance.HandleMenuScreenPopEvent();
								});
						};

						// The time factor is set to zero while the overlay is shown. The pop
						// callback then reports to TimeManager.HandleMenuScreenPopEvent.
						TimeManager.Instance.SetTimeFactor(0f);
						ScreenController.MenuInstance.PushOverlay(InviteScreen, data);
					}
				}
			}
		}
	}
}
