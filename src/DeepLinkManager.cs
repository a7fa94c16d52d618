/*
 * Holds the single pending deep-link action and builds invite links through the Branch SDK.
 * ShareInviteCallback writes the sharing user's id and name into a universal object's metadata
 * under "action", "user" and "name". HandleUniversalObject reads those same keys back from an
 * incoming object and, for an invite that carries a user id, stores it and raises NewDeepLink.
 * Listeners then read the Current properties and call ClearDeepLink once the link is handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor {

public class DeepLinkManager {

	private static DeepLinkManager instance;

	/// <summary>
	/// Raised with no arguments after a deep link is stored; handlers read the details from the
	/// CurrentAction, CurrentUserId and CurrentUserName properties.
	/// </summary>
	public event Action NewDeepLink;

	public enum DeepLinkAction {
		Unknown,
		InviteUser,
	}

	DeepLinkAction currentAction = DeepLinkAction.Unknown;
	string currentUserId;
	string currentUserName;

	public DeepLinkManager() {
	}
	
	/// <summary>
	/// Created on first access; the constructor is public, so separately made instances do not
	/// share this state.
	/// </summary>
	public static DeepLinkManager Instance {
		get {
			if (instance == null) {
				instance = new DeepLinkManager();
			}
			return instance;
		}
	}

	public DeepLinkAction CurrentAction {
		get {
			return currentAction;
		}
	}

	public string CurrentUserId {
		get {
			return currentUserId;
		}
	}

	public string CurrentUserName {
		get {
			return currentUserName;
		}
	}

	private void resetCurrentData() {
		currentAction = DeepLinkAction.Unknown;
		currentUserId = null;
	}

	public void ClearDeepLink() {
		resetCurrentData();
	}

	private void notifyNewDeepLink() {
		if (NewDeepLink != null) {
			NewDeepLink.Invoke();
		}
	}

	private void setInviteFriendAction(string _userId, string _userName) {
		// Resets first so only one deep link is pending at a time, then fires NewDeepLink after
		// all fields are set.
		resetCurrentData();
		currentAction = DeepLinkAction.InviteUser;
		currentUserId = _userId;
		currentUserName = _userName;
		notifyNewDeepLink();
	}

	public void ShareInviteCallback(string _userId, string _name, Action<string> _callback) {
		BranchUniversalObject uo = new BranchUniversalObject();
		// The identifier is built per user, e.g. user "42" gives "invite42".
		uo.canonicalIdentifier = "invite" + _userId;
		uo.contentIndexMode = ContentIndexMode.PUBLIC;
		uo.metadata.Add("action", "invite");
		uo.metadata.Add("user", _userId);
		uo.metadata.Add("name", _name);
		BranchLinkProperties bLinkProperties = new BranchLinkProperties();
		bLinkProperties.feature = "invite_user";
		string text = "Join me in the galactic bounty hunt for glory and fame in Idle Space!";
		// The callback receives the channel Branch reports under "sharedChannel", or null when
		// there are no params, no such key, or a non-string value; _error is not examined.
		Branch.shareLink(uo, bLinkProperties, text, (Dictionary<string, object> _params, string _error) => {
			string sharedChannel = null;
			if (_params != null && _params.ContainsKey("sharedChannel"))
			{
				var val = _params["sharedChannel"];
				if (val is string) {
					sharedChannel = val as string;
				}
			}
			if (_callback != null) {
				_callback.Invoke(sharedChannel);
			}

		});
	}

	public void HandleUniversalObject(BranchUniversalObject _uo) {
		string action = null;
		if (_uo.metadata.TryGetValue("action", out action)) {
			if (action != null) {
				// Only an invite that carries a user id is stored; a missing name is passed on as
				// null.
				if (action == "invite") {
					string invitingUser = null;
					_uo.metadata.TryGetValue("user", out invitingUser);
					string username = null;
					_uo.metadata.TryGetValue("name", out username);
					if (invitingUser != null) {
						setInviteFriendAction(invitingUser, username);
					}
				}
			}
		}
	}
}

}
