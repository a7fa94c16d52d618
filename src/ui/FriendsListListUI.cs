/*
 * Builds the friends tab from the inventory's friend list and outgoing invites. Each entry is
 * drawn from the object pool and its events are wired back to this class. onShow resets to default
 * mode and calls updateUI, which releases the current entries before creating new ones; onHide
 * releases them again. The mode button flips between default and delete mode, which only changes
 * how friend rows look and whether their remove click does anything. Gift, remove and abort clicks
 * apply transactions through TransactionDBManager, and remove and abort first ask for confirmation
 * in an overlay pushed on the nearest parent IScreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using aldetor.transaction;
using aldetor.config;

namespace aldetor.ui
{
	/**
	 * Shows a list of all friends after they have been retrieved
	 */
	public class FriendsListListUI : MenuSubUI
	{
		/// <summary>
		/// Default shows friend rows normally; Delete switches them to FriendDelete and is the only
		/// mode in which onFriendRemove acts.
		/// </summary>
		public enum Mode
		{
			Default,
			Delete
		}
		
		public LocalizableText FriendsCount;
		
		public TutorialAwareButton ModeButton;
		
		public Transform Content;
		/// <summary>
		/// Header among the Content children; outgoing invite rows are inserted right after it, and
		/// it is hidden when there are none.
		/// </summary>
		public Transform Invites;
		public Prefetchable FriendPrefab;
		public Prefetchable HudParticle;
		/// <summary>
		/// Overlays pushed on the parent screen: the daily delete and gift limits, and the
		/// confirmations for removing a friend or aborting an invite.
		/// </summary>
		public IScreen MaxDeletes;
		public IScreen MaxGift;
		public IScreen WarnRemove;
		public IScreen WarnAbort;

		private Mode mode;

		/// <summary>
		/// Pooled entry objects now shown, kept so they can be unsubscribed and released; friend
		/// rows and invite rows are tracked apart because they carry different handlers.
		/// </summary>
		private List<GameObject> friendsUIs = new List<GameObject>();
		private List<GameObject> requestUIs = new List<GameObject>();
		
		public override void onShow()
		{
			// Each show starts in default mode, whatever mode the list was left in.
			mode = Mode.Default;
			
			// Subscribed here and removed in onHide, so onShow and onHide are expected to run in
			// pairs.
			ModeButton.Clicked += onModeButton;
			
			updateUI();
		}

		public override void onHide()
		{
			ModeButton.Clicked -= onModeButton;

			// Entries go back to the pool on hide, so nothing is kept between shows and each
			// onShow rebuilds from current inventory data.
			cleanupFriendEntries();
			cleanupRequestEntries();
		}

		private void onModeButton(TutorialAwareButton _tutorialAwareButton)
		{
			if (mode == Mode.Default)
			{
				mode = Mode.Delete;
			}
			else
			{
				mode = Mode.Default;
			}
			
			// Only friend rows are updated; invite rows keep the OutgoingInvite mode set in
			// updateUI. Rows built later by updateUI read the current mode themselves.
			for (int i = 0; i < friendsUIs.Count; ++i)
			{
				FriendEntryUI _friendUI = friendsUIs[i].GetComponent<FriendEntryUI>();
				if (_friendUI != null)
				{
					if (mode == Mode.Default)
					{
						_friendUI.SetMode(FriendEntryUI.Mode.Friend);
					}
					else
					{
						_friendUI.SetMode(FriendEntryUI.Mode.FriendDelete);
					}
				}
			}
		}
		
		private void updateUI()
		{
			// Clearing first keeps each rebuild from stacking rows and detaches handlers from
			// objects before they return to the pool.
			cleanupFriendEntries();
			cleanupRequestEntries();

			List<string> friendsList = TransactionDBManager.Instance.Inventory.friends.GetFriends();
			List<string> requestsList = TransactionDBManager.Instance.Inventory.friends.GetOutgoingInvites();
			
			// Both lists are sorted in place before rows are created, so row order follows that
			// sort.
			UserInfoManager.Instance.SortByPower(friendsList);
			UserInfoManager.Instance.SortByPower(requestsList);

			int maxFriends = GlobalConfig.Instance.FriendsConfig.MaxFriends;
			// Outgoing invites count toward the limit too: 12 friends and 3 pending invites show
			// as 15 against MaxFriends.
			int friendsAndRequestsCount = friendsList.Count + requestsList.Count;
			
			FriendsCount.SetText(friendsAndRequestsCount, maxFriends);
			
			for (int i = 0; i < friendsList.Count; ++i)
			{
				GameObject _friendUIGo = PooledObjectManager.Instance.GetObject(FriendPrefab);
				_friendUIGo.transform.SetParent(this.Content, false);
				// Friend rows take sibling indices 0 to n-1 at the top of Content, ahead of the
				// Invites header and everything else already there.
				_friendUIGo.transform.SetSiblingIndex(i);

				FriendEntryUI _friendUI = _friendUIGo.GetComponent<FriendEntryUI>();
				if (_friendUI != null)
				{
					if (mode == Mode.Default)
					{
						_friendUI.SetMode(FriendEntryUI.Mode.Friend);
					}
					else
					{
						_friendUI.SetMode(FriendEntryUI.Mode.FriendDelete);
					}
					
					// These handlers must match the ones removed in cleanupFriendEntries.
					_friendUI.RemoveClicked += onFriendRemove;
					_friendUI.GiftClicked += onGift;
					_friendUI.DataUpdated += onDataUpdated;
					
					_friendUI.SetUserId(friendsList[i]);
					// Mode and user id are set before onShow; SetAutoRetrieveData comes last, and
					// any DataUpdated it raises rebuilds the whole list through onDataUpdated.
					_friendUI.onShow();

					_friendUI.SetAutoRetrieveData();
				}
				
				friendsUIs.Add(_friendUIGo);
			}
		
			// The invites header is shown only when there is at least one outgoing invite.
			Invites.gameObject.SetActive(requestsList.Count > 0);
			
			for (int i = 0; i < requestsList.Count; ++i)
			{
				GameObject _friendUIGo = PooledObjectManager.Instance.GetObject(FriendPrefab);
				_friendUIGo.transform.SetParent(Content, false);
				// With the header at index 5, three invites land at 6, 7 and 8 in list order.
				int siblingIndex = Invites.GetSiblingIndex();
				_friendUIGo.transform.SetSiblingIndex(siblingIndex + 1 + i);

				FriendEntryUI friendUI = _friendUIGo.GetComponent<FriendEntryUI>();
				if (friendUI != null)
				{
					friendUI.SetMode(FriendEntryUI.Mode.OutgoingInvite);
					// Invite rows reuse RemoveClicked for aborting the invite and get no gift
					// handler.
					friendUI.RemoveClicked += onAbortInvite;
					friendUI.DataUpdated += onDataUpdated;
					friendUI.SetUserId(requestsList[i]);
					friendUI.onShow();

					friendUI.SetAutoRetrieveData();
				}
				
				requestUIs.Add(_friendUIGo);
			}
		}

		/// <summary>
		/// Any entry reporting new data triggers a full rebuild rather than an update of that one
		/// row.
		/// </summary>
		private void onDataUpdated(FriendEntryUI friendEntryUi)
		{
			updateUI();
		}

		private void onGift(FriendEntryUI _ui)
		{
			// The counter is looked up by "gift_" plus the friend's id and the current time; a
			// count of one or more blocks the send and shows the MaxGift overlay instead.
			int sendCount = TransactionDBManager.Instance.Inventory.friends.friendsCounter.GetCount("gift_" + _ui.UserId, DateTime.Now);
			if (sendCount >= 1)
			{
				GenericWarningOverlay.Config _warning = new GenericWarningOverlay.Config();
				IScreen parent = gameObject.GetComponentInParent<IScreen>();
				// Without a parent IScreen the warning is skipped and nothing is shown.
				if (parent != null)
				{
					_warning.ClosedCallback = () =>
					{
						parent.ScreenController.PopOverlay(null);
					};
					parent.ScreenController.PushOverlay(MaxGift, _warning);
				}
			}
			else
			{
				// CanApply is checked before applying; when it fails nothing happens and no
				// message is shown. On success, particles spawn from the entry's gift button
				// toward the friends token display.
				SendFriendGiftTransaction sendTransaction = new SendFriendGiftTransaction(_ui.UserId, 5, DateTime.Now, true);
				if (TransactionDBManager.Instance.CanApply(sendTransaction))
				{
					TransactionDBManager.Instance.ApplyTransaction(sendTransaction);
					HudParticleManager.Instance.SpawnParticles(HudParticle, _ui.GiftButtonPosition, 5, HudPositionHelper.Type.FriendsTokenUI, null, null);
				}
			}
		}
		
		private void onFriendRemove(FriendEntryUI _ui)
		{
			// Remove clicks are ignored unless the list is in delete mode.
			if (mode == Mode.Delete)
			{
				IScreen parent = gameObject.GetComponentInParent<IScreen>();
				YesNoWarningOverlay.Config _warning = new YesNoWarningOverlay.Config();
			
				UserInfoManager.SearchUserEntry _searchEntry = UserInfoManager.Instance.GetUserInfo(_ui.UserId);
				if (_searchEntry != null)
				{
					// The confirmation shows the friend's name when UserInfoManager has an entry
					// for them; otherwise the text keeps its default.
					_warning.Text = _searchEntry.name;
				}
				
				_warning.ClosedCallback = (_result) =>
				{
					// The confirmation is popped first, so the max-deletes warning can be pushed
					// in its place.
					parent.ScreenController.PopOverlay(null);
					if (_result)
					{
						// Check are we allowed to remove this person today
						int removes = TransactionDBManager.Instance.Inventory.friends.deleteCount.GetCount(DateTime.Now);
						// With MaxDeletesPerDay of 3 and 3 removals already counted, the limit
						// overlay is shown and the friendship stays.
						if (removes >= GlobalConfig.Instance.FriendsConfig.MaxDeletesPerDay)
						{
							GenericWarningOverlay.Config _maxWarning = new GenericWarningOverlay.Config();
							if (parent != null)
							{
								_maxWarning.ClosedCallback = () =>
								{
									parent.ScreenController.PopOverlay(null);
								};
								parent.ScreenController.PushOverlay(MaxDeletes, _maxWarning);
							}
						}
						else
						{
							CancelFriendshipTransaction _cancelTransaction = new CancelFriendshipTransaction(_ui.UserId, DateTime.Now);
							TransactionDBManager.Instance.ApplyTransaction(_cancelTransaction);

							// Rebuild after the transaction so the removed friend's row and the
							// count update.
							updateUI();
						}
					}
				};
				parent.ScreenController.PushOverlay(WarnRemove, _warning);
			}
		}

		private void onAbortInvite(FriendEntryUI _ui)
		{
			Debug.Log("On abort!");
			IScreen parent = gameObject.GetComponentInParent<IScreen>();
			YesNoWarningOverlay.Config _warning = new YesNoWarningOverlay.Config();
			
			UserInfoManager.SearchUserEntry _searchEntry = UserInfoManager.Instance.GetUserInfo(_ui.UserId);
			if (_searchEntry != null)
			{
				_warning.Text = _searchEntry.name;
			}
				
			_warning.ClosedCallback = (_result) =>
			{
				parent.ScreenController.PopOverlay(null);
				if (_result)
				{
					// Unlike removing a friend, aborting an invite has no mode check and no daily
					// limit; confirming applies the transaction and rebuilds.
					AbortFriendInviteTransaction abortTransaction = new AbortFriendInviteTransaction(_ui.UserId);
					TransactionDBManager.Instance.ApplyTransaction(abortTransaction);
					updateUI();
				}
			};
			parent.ScreenController.PushOverlay(WarnAbort, _warning);
		}

		private void cleanupFriendEntries()
		{
			for (int i = 0; i < friendsUIs.Count; ++i)
			{
				GameObject _friendUIGo = friendsUIs[i];
				FriendEntryUI _friendUI = _friendUIGo.GetComponent<FriendEntryUI>();
			
				// Unity's object truth test is used, so a destroyed component counts as missing
				// and only the pool release runs.
				if (_friendUI)
				{
					_friendUI.RemoveClicked -= onFriendRemove;
					_friendUI.GiftClicked -= onGift;
					_friendUI.DataUpdated -= onDataUpdated;
					_friendUI.onHide();
				}
			
				// Released whether or not the entry component was found; the list is then cleared
				// so the next cleanup does not release the same objects twice.
				PooledObjectManager.Instance.ReleaseObject(_friendUIGo.gameObject);
			}
			
			friendsUIs.Clear();
		}

		private void cleanupRequestEntries()
		{
			for (int i = 0; i < requestUIs.Count; ++i)
			{
				GameObject _friendUIGo = requestUIs[i];
				FriendEntryUI _friendUI = _friendUIGo.GetComponent<FriendEntryUI>();
			
				if (_friendUI)
				{
					// Only the handlers attached to invite rows are removed; invite rows never got
					// GiftClicked.
					_friendUI.RemoveClicked -= onAbortInvite;
					_friendUI.DataUpdated -= onDataUpdated;
					_friendUI.onHide();
				}
			
				PooledObjectManager.Instance.ReleaseObject(_friendUIGo.gameObject);
			}
			
			requestUIs.Clear();
		}
	}
}
