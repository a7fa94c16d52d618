/*
 * Opens the friends list and the mailbox from a scene-wide instance. Each flow freezes time and
 * asks its manager to prefetch data. It then shows the screen directly if the data is already
 * loaded, or a loading overlay first. handleCloseCallback is threaded through so that it runs
 * once, when the flow finally closes.
 */
using System;
using aldetor.ui;
using UnityEngine;

namespace aldetor {
	public class ServerFunctionalityContext : MonoBehaviour {
		private static ServerFunctionalityContext instance;

		[Header("Friends")]
		public IScreen FriendsScreen;
		public IScreen FriendsLoadingOverlay;

		[Header("Mailbox")]
		public IScreen MailboxScreen;
		public IScreen MailboxLoadingOverlay;

		public static ServerFunctionalityContext Instance {
			get {
				return instance;
			}
		}

		/// <summary>
		/// The last object to run Awake becomes the instance.
		/// </summary>
		private void Awake() {
			instance = this;
		}

		/// <summary>
		/// The instance is cleared only while it still refers to this object, so destroying an
		/// older copy leaves a newer one registered.
		/// </summary>
		private void OnDestroy() {
			if(instance != null && instance.GetInstanceID() == GetInstanceID()) {
				instance = null;
			}
		}

		/// <summary>
		/// Passed as the pop callback of whatever closes the flow last, so TimeManager learns that
		/// a menu screen was popped.
		/// </summary>
		private void handleCloseCallback() {
			Debug.Log("Handling close " + ScreenController.MenuInstance.ScreenCount);
			TimeManager.Instance.HandleMenuScreenPopEvent();
		}

		//Friends list

		public void OpenFriendsScreen() {
			TimeManager.Instance.SetTimeFactor(0f);

			FriendsManager.Instance.PrefetchFriendsData();
			if(FriendsManager.Instance.DataLoaded) {
				openFriendsScreen_int(handleCloseCallback);
			} else {
				openFriendsLoading_int(handleCloseCallback);
			}
		}

		private void openFriendsLoading_int(Action _callback) {
			PleaseWaitFriendsOverlay.Config config = new PleaseWaitFriendsOverlay.Config();
			// True means the data has arrived: the overlay is popped with no callback and the list
			// screen is pushed, carrying _callback forward to that screen's close. False pops the
			// overlay with the callback, which ends the flow there.
			config.ClosedCallback = delegate(bool _val) {
				if(_val) {
					ScreenController.MenuInstance.PopOverlay(null);
					openFriendsScreen_int(_callback);
				} else {
					ScreenController.MenuInstance.PopOverlay(_callback);
				}
			};
			ScreenController.MenuInstance.PushOverlay(FriendsLoadingOverlay, config);
		}

		private void openFriendsScreen_int(Action _callback) {
			FriendListScreen.Config config = new FriendListScreen.Config();
			config.ClosedCallback = delegate() {
				ScreenController.MenuInstance.PopScreen(_callback);
			};
			ScreenController.MenuInstance.PushScreen(FriendsScreen, config);
		}

		//Mailbox

		public void OpenMailboxScreen() {
			TimeManager.Instance.SetTimeFactor(0f);

			MailboxManager.Instance.PrefetchMailboxUserData();
			if(MailboxManager.Instance.DataLoaded) {
				openMailboxScreen_int(handleCloseCallback);
			} else {
				openMailboxLoading_int(handleCloseCallback);
			}
		}

		private void openMailboxLoading_int(Action _callback) {
			PleaseWaitMailboxOverlay.Config config = new PleaseWaitMailboxOverlay.Config();
			// This is the same overlay-then-screen flow as the friends list, applied to mailbox
			// data.
			config.ClosedCallback = delegate(bool _val) {
				if(_val) {
					ScreenController.MenuInstance.PopOverlay(null);
					openMailboxScreen_int(_callback);
				} else {
					ScreenController.MenuInstance.PopOverlay(_callback);
				}
			};
			ScreenController.MenuInstance.PushOverlay(MailboxLoadingOverlay, config);
		}

		private void openMailboxScreen_int(Action _callback) {
			aldetor.ui.MailboxScreen.Config config = new aldetor.ui.MailboxScreen.Config();
			config.ClosedCallback = delegate() {
				ScreenController.MenuInstance.PopScreen(_callback);
			};
			ScreenController.MenuInstance.PushScreen(MailboxScreen, config);
		}
	}
}
