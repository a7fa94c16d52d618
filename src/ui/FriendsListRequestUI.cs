/*
 * Lists incoming friend invites as pooled entries under Content, or a single placeholder when
 * there are none. updateUI releases the current entries and builds new ones from the inventory.
 * Accepting or denying applies the matching transaction and then rebuilds, so the handled invite
 * drops out of the list. onHide returns everything to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using aldetor.transaction;

namespace aldetor.ui
{
	/**
	 * Shows incoming friend requests
	 */
	public class FriendsListRequestUI : MenuSubUI
	{
		[Header("Content")]
		public Transform Content;
		public Prefetchable NoPendingPrefab;
		public Prefetchable FriendPrefab;
		
		/// <summary>
		/// Holds either the invite rows or the placeholder, so cleanup releases whichever was
		/// built.
		/// </summary>
		private List<GameObject> pendingUIs = new List<GameObject>();
		
		public override void onShow()
		{
			updateUI();
		}

		private void updateUI()
		{
			cleanupPendingEntries();
			
			List<string> pendingList = TransactionDBManager.Instance.Inventory.friends.GetIncomingInvites();
			if (pendingList.Count == 0)
			{
				cleanupPendingEntries();
				
				GameObject _noPendingUiGo = PooledObjectManager.Instance.GetObject(NoPendingPrefab);
				_noPendingUiGo.transform.SetParent(Content, false);
				// The placeholder goes first among Content's children and is added to pendingUIs
				// so the next cleanup returns it to the pool.
				_noPendingUiGo.transform.SetAsFirstSibling();
				
				pendingUIs.Add(_noPendingUiGo);
			}
			else
			{
				for (int i = 0; i < pendingList.Count; ++i)
				{
					GameObject _pendingUiGo = PooledObjectManager.Instance.GetObject(FriendPrefab);
					_pendingUiGo.transform.SetParent(Content, false);

					// Each row is appended last, so rows follow the order returned by
					// GetIncomingInvites.
					_pendingUiGo.transform.SetAsLastSibling();
					
					FriendEntryUI friendEntryUi = _pendingUiGo.GetComponent<FriendEntryUI>();
					if (friendEntryUi != null)
					{
						friendEntryUi.SetMode(FriendEntryUI.Mode.IncomingInvite);
						friendEntryUi.SetUserId(pendingList[i]);
						// These are the only handlers this list attaches, and they are the ones
						// cleanupPendingEntries removes.
						friendEntryUi.AcceptClicked += onAccept;
						friendEntryUi.DenyClicked += onDeny;
                        friendEntryUi.onShow();
						friendEntryUi.SetAutoRetrieveData();
					}

					pendingUIs.Add(_pendingUiGo);
				}
			}
		}

		private void onDeny(FriendEntryUI ui)
		{
			DenyFriendInviteTransaction deny = new DenyFriendInviteTransaction(ui.UserId);
			TransactionDBManager.Instance.ApplyTransaction(deny);
			// The rebuild also releases the row that raised this click.
			updateUI();
		}
		
		private void onAccept(FriendEntryUI ui)
		{
			AcceptFriendInviteTransaction accept = new AcceptFriendInviteTransaction(ui.UserId);
			TransactionDBManager.Instance.ApplyTransaction(accept);
			updateUI();
		}

		public override void onHide()
		{
			cleanupPendingEntries();
		}

		private void cleanupPendingEntries()
		{
			for (int i = 0; i < pendingUIs.Count; ++i)
			{
				GameObject _pendingUiGo = pendingUIs[i];
				
				FriendEntryUI _friendEntryUi = _pendingUiGo.GetComponent<FriendEntryUI>();
				// An object without a FriendEntryUI, as the placeholder may be, is only released
				// to the pool.
				if (_friendEntryUi)
				{
					_friendEntryUi.AcceptClicked -= onAccept;
					_friendEntryUi.DenyClicked -= onDeny;
					_friendEntryUi.onHide();
				}
				
				PooledObjectManager.Instance.ReleaseObject(_pendingUiGo.gameObject);
			}
			
			pendingUIs.Clear();
		}
	}
}
