/*
 * Runs the invite panel of the friends screen. A search typed on the on-screen keyboard is sent to
 * the /v2/discover endpoint, and the results appear as rows under the SearchResults header.
 * Suggested users from UserInfoManager appear as rows under the SuggestedFriends header once the
 * suggestions are ready. Rows are pooled objects tracked in searchResultUIs and suggestedUIs and
 * returned to the pool by the cleanup methods. Clicking Add on any row goes through onUserInvited,
 * which either shows a warning overlay or applies an InviteFriendTransaction and rebuilds both
 * lists, while Update polls the keyboard and the readiness of the suggestions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.brabemex;
using aldetor.transaction;

namespace aldetor.ui
{
    public class FriendsListInviteUI : MenuSubUI
    {
        /// <summary>
        /// Serializable with public fields so JsonUtility can fill it. The field names must match
        /// the keys of the search response.
        /// </summary>
        [Serializable]
        public class SearchUserResponse
        {
            public List<SearchUserEntry> result = new List<SearchUserEntry>();
        }

        [Serializable]
        public class SearchUserEntry
        {
            public string userId;
            public int highestSector;
            public float power;
            public string fbId;
            public string name;
            public int lastLogin;
        }

        [Header("DeepLink")]
        public TutorialAwareButton DeeplinkButton = default(TutorialAwareButton);
        public IScreen DeeplinkOverlay = default(IScreen);

        [Header("Search")]
        public TutorialAwareButton SearchFieldButton = default(TutorialAwareButton);
        public Text SearchText = default(Text);
        public TutorialAwareButton SearchButton = default(TutorialAwareButton);

        [Header("Content")]
        public Transform Content = default(Transform);
        public Transform SearchResults = default(Transform);
        public Transform SuggestedFriends = default(Transform);

        [Header("Entry Prefabs")]
        public Prefetchable PleaseWaitPrefab = default(Prefetchable);
        public Prefetchable SuggestedPrefab = default(Prefetchable);
        public Prefetchable NoUsersFoundPrefab = default(Prefetchable);

        [Header("Overlays")]
        public IScreen AlreadyInvited = default(IScreen);
        public IScreen SelfInvite = default(IScreen);
        public IScreen AlreadyFriend = default(IScreen);
        public IScreen IncomingInvite = default(IScreen);
        public IScreen MaxInvites = default(IScreen);
        public IScreen MaxFriends = default(IScreen);

        /// <summary>
        /// Open keyboard whose text Update copies into SearchText until it is done or cancelled.
        /// </summary>
        private TouchScreenKeyboard keyboard = null;
        /// <summary>
        /// Placeholder text from the scene, captured in Awake and compared against to tell whether
        /// anything was typed.
        /// </summary>
        private string defaultText = string.Empty;
        /// <summary>
        /// Id of the search request in flight, kept so it can be cancelled; null when none is
        /// pending.
        /// </summary>
        private string currentSearchRequest = null;

        /// <summary>
        /// False until the suggested rows are built for the current show, which makes Update build
        /// them once the suggestions are ready.
        /// </summary>
        private bool suggestedUsersUpdated = false;

        /// <summary>
        /// Null means no search has completed, or it failed, and nothing is shown. An empty list
        /// shows the no-users-found row.
        /// </summary>
        private List<SearchUserEntry> searchResults = default(List<SearchUserEntry>);
        private List<GameObject> searchResultUIs = new List<GameObject>();
        private List<GameObject> suggestedUIs = new List<GameObject>();

        private void Awake()
        {
            defaultText = SearchText.text;
        }

        public override void onShow()
        {
            // Forgets results from an earlier visit; the rows themselves were released by onHide.
            searchResults = null;

            suggestedUsersUpdated = false;

            SearchFieldButton.Clicked += onSearchField;
            SearchButton.Clicked += onSearchButton;
            DeeplinkButton.Clicked += onDeepLinkButton;

            SearchResults.gameObject.SetActive(false);
            SearchText.text = defaultText;

            // Suggestions already available are built now; otherwise Update builds them when they
            // arrive.
            if (UserInfoManager.Instance.SuggestedUsersAreUpdated)
            {
                updateSuggestedUI();
            }
        }

        public override void onHide()
        {
            SearchFieldButton.Clicked -= onSearchField;
            SearchButton.Clicked -= onSearchButton;
            DeeplinkButton.Clicked -= onDeepLinkButton;
            // Returns all rows to the pool, then cancels any pending search and forgets its id.
            cleanupEntries();

            if (currentSearchRequest != null)
            {
                BrabeMexService.Instance.CancelRequest(currentSearchRequest);
                currentSearchRequest = null;
            }
        }

        private void onDeepLinkButton(TutorialAwareButton _tutorialAwareButton)
        {
            var overlayConfig = new DeeplinkShareInviteOverlay.Config();
            // The overlay is pushed on the screen controller of the nearest parent IScreen. With
            // none, the button does nothing.
            var parentScreen = gameObject.GetComponentInParent<IScreen>();

            if(parentScreen != null)
            {
                overlayConfig.ClosedCallback = (_val) =>
                {
                    parentScreen.ScreenController.PopOverlay(null);
                    
                    // A true result from the overlay shares an invite carrying this player's user
                    // id and name; the share result is ignored.
                    if(_val)
                    {
                        DeepLinkManager.Instance.ShareInviteCallback(BrabeMexUserService.Instance.UserId, GameContext.Instance.PlayerName, _channel => { });
                    }
                };

                parentScreen.ScreenController.PushOverlay(DeeplinkOverlay, overlayConfig);
            }
        }

        private void cleanupEntries()
        {
            cleanupSearchResultEntries();
            cleanupSuggestedEntries();
        }

        /// <summary>
        /// Rebuilds the search rows from searchResults, skipping the user id in _filtered, which is
        /// used after an invite so that user disappears. Each row is inserted right after the
        /// SearchResults header, so rows come out in reverse order: results A, B, C end up as
        /// header, C, B, A.
        /// </summary>
        private void updateSearchResults(string _filtered = null)
        {
            cleanupSearchResultEntries();

            if (searchResults != null && searchResults.Count > 0)
            {
                for (int i = 0; i < searchResults.Count; ++i)
                {
                    if (_filtered != null && _filtered == searchResults[i].userId)
                    {
                        continue;
                    }

                    // Search results reuse the suggested-row prefab.
                    GameObject go = PooledObjectManager.Instance.GetObject(SuggestedPrefab);

                    go.transform.SetParent(null, false);
                    go.transform.SetParent(Content, false);
                    int index = SearchResults.GetSiblingIndex();
                    go.transform.SetSiblingIndex(index + 1);

                    FriendEntryUI fenUI = go.GetComponent<FriendEntryUI>();
                    fenUI.SetMode(FriendEntryUI.Mode.Invite);

                    fenUI.SetUserId(searchResults[i].userId);
                    fenUI.SetName(searchResults[i].name);
                    fenUI.SetHighestSector(searchResults[i].highestSector);
                    fenUI.SetPower(searchResults[i].power);
                    fenUI.SetLastLogin(searchResults[i].lastLogin);

                    if(searchResults[i].fbId != null)
                    {
                        fenUI.SetFBId(searchResults[i].fbId);
                    }

                    fenUI.onShow();
                    fenUI.AddClicked += onUserInvited;

                    searchResultUIs.Add(go);
                }
            }
            else if (searchResults != null)
            {
                // A completed search with no hits shows one no-users-found row, tracked like the
                // others so cleanup releases it.
                GameObject go = PooledObjectManager.Instance.GetObject(NoUsersFoundPrefab);
                go.transform.SetParent(Content, false);
                int index = SearchResults.GetSiblingIndex();
                go.transform.SetSiblingIndex(index + 1);
                searchResultUIs.Add(go);
            }
        }

        /// <summary>
        /// Placeholder rows have no FriendEntryUI, so only real rows are hidden and unhooked from
        /// onUserInvited. Every row goes back to the pool and the list is emptied.
        /// </summary>
        private void cleanupSearchResultEntries()
        {
            for (int i = 0; i < searchResultUIs.Count; ++i)
            {
                GameObject entry = searchResultUIs[i];
                FriendEntryUI fenUI = entry.GetComponent<FriendEntryUI>();

                if (fenUI)
                {
                    fenUI.onHide();
                    fenUI.AddClicked -= onUserInvited;
                }

                PooledObjectManager.Instance.ReleaseObject(entry.gameObject);
            }

            searchResultUIs.Clear();
        }

        /// <summary>
        /// Info is requested for every suggested id, but rows are built only for users who are not
        /// already friends or invited. Rows start with ??? placeholders and fill themselves in
        /// through SetAutoRetrieveData. The same insert-after-header rule as for search results
        /// reverses their order.
        /// </summary>
        private void updateSuggestedUI()
        {
            cleanupSuggestedEntries();

            var suggestedUserIds = UserInfoManager.Instance.SuggestedFriends;
            UserInfoManager.Instance.RequestUserInfo(suggestedUserIds);

            var suggestedUsersFiltered = new List<string>();
            for(int i = 0; i < suggestedUserIds.Count; ++i)
            {
                if(!TransactionDBManager.Instance.Inventory.friends.IsFriendOrInvited(suggestedUserIds[i]))
                {
                    suggestedUsersFiltered.Add(suggestedUserIds[i]);
                }
            }

            for(int i = 0; i < suggestedUsersFiltered.Count; ++i)
            {
                GameObject go = PooledObjectManager.Instance.GetObject(SuggestedPrefab);

                go.transform.SetParent(null, false);
                go.transform.SetParent(Content, false);
                int index = SuggestedFriends.GetSiblingIndex();
                go.transform.SetSiblingIndex(index + 1);

                FriendEntryUI fenUI = go.GetComponent<FriendEntryUI>();
                fenUI.SetMode(FriendEntryUI.Mode.Invite);
                // Hooked before the row is shown; cleanupSuggestedEntries removes it again.
                fenUI.AddClicked += onUserInvited;
                fenUI.SetUserId(suggestedUsersFiltered[i]);
                fenUI.onShow();
                fenUI.SetAutoRetrieveData();

                suggestedUIs.Add(go);
            }

            // Marks the suggestions as built so Update does not rebuild them each frame.
            suggestedUsersUpdated = true;
        }

        private void cleanupSuggestedEntries()
        {
            for (int i = 0; i < suggestedUIs.Count; ++i)
            {
                GameObject entry = suggestedUIs[i];
                FriendEntryUI fenUI = entry.GetComponent<FriendEntryUI>();

                if (fenUI)
                {
                    fenUI.onHide();
                    fenUI.AddClicked -= onUserInvited;
                }
                PooledObjectManager.Instance.ReleaseObject(entry.gameObject);
            }

            suggestedUIs.Clear();
        }

        private void onSearchField(TutorialAwareButton _tutorialAwareButton)
        {
            // Clears the placeholder so the keyboard opens empty instead of showing it.
            if(SearchText.text == defaultText)
            {
                SearchText.text = string.Empty;
            }

            keyboard = TouchScreenKeyboard.Open(SearchText.text);
        }

        /// <summary>
        /// Also run by Update when the keyboard finishes, with a null button. It ignores an empty
        /// text box and otherwise replaces any pending search with a new one.
        /// </summary>
        private void onSearchButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (string.IsNullOrEmpty(SearchText.text))
            {
                return;
            }

            SearchResults.gameObject.SetActive(true);

            cleanupSearchResultEntries();

            if (currentSearchRequest != null)
            {
                BrabeMexService.Instance.CancelRequest(currentSearchRequest);
                currentSearchRequest = null;
            }

            var data = new Dictionary<string, string>();
            data.Add("action", "search");
            data.Add("sessionId", BrabeMexUserService.Instance.SessionId);
            data.Add("query", SearchText.text);

            // A please-wait row stands in until the callback arrives. Being in searchResultUIs, it
            // is released by the cleanup at the start of updateSearchResults.
            GameObject go = PooledObjectManager.Instance.GetObject(PleaseWaitPrefab);
            go.transform.SetParent(Content, false);
            int index = SearchResults.GetSiblingIndex();
            go.transform.SetSiblingIndex(index + 1);

            searchResultUIs.Add(go);

            // The returned id is stored so the request can be cancelled by a later search or by
            // onHide.
            currentSearchRequest = BrabeMexService.Instance.QueueRequest("/v2/discover", data, onSearchCallback);
        }

        private void onSearchCallback(int _code, string _text)
        {
            // There are three outcomes. Code 200 with hits stores them and asks UserInfoManager
            // for their info. Code 200 with an empty list shows the no-users-found row. Any other
            // code sets searchResults to null, so only the please-wait row is removed.
            currentSearchRequest = null;
            SearchResults.gameObject.SetActive(true);
            var response = new SearchUserResponse();

            if (_code == 200)
            {
                response = JsonUtility.FromJson<SearchUserResponse>(_text);
            }

            if (response != null && response.result.Count > 0)
            {
                searchResults = response.result;
                var userIds = new List<string>();
                for(int i = 0; i < searchResults.Count; ++i)
                {
                    userIds.Add(searchResults[i].userId);
                }
                UserInfoManager.Instance.RequestUserInfo(userIds);
            }
            else if (_code == 200 && response != null)
            {
                searchResults = response.result;
            }
            else
            {
                searchResults = null;
            }

            updateSearchResults();
        }

        /// <summary>
        /// Checks run in this order, and the first that matches shows its warning overlay: already
        /// invited, the player themself, already a friend, an incoming invite from that user,
        /// friends plus outgoing invites at or above MaxFriends, and today's invite count at or
        /// above MaxInvitesPerDay. Only when none match is the invite applied.
        /// </summary>
        private void onUserInvited(FriendEntryUI _ui)
        {
            // Outgoing invites count toward the friend limit: with MaxFriends at 50, 45 friends
            // and 5 pending invites already block a new invite.
            int friendCount = TransactionDBManager.Instance.Inventory.friends.FriendsCount + TransactionDBManager.Instance.Inventory.friends.OutgoingRequestCount;
            int maxFriends = GlobalConfig.Instance.FriendsConfig.MaxFriends;

            if (TransactionDBManager.Instance.Inventory.friends.IsInvited(_ui.UserId))
            {
                var overlayConfig = new GenericWarningOverlay.Config();
                // Each overlay is pushed on the nearest parent IScreen and popped by its own close
                // callback. Without a parent IScreen nothing is shown.
                var parentScreen = gameObject.GetComponentInParent<IScreen>();

                if (parentScreen != null)
                {
                    overlayConfig.ClosedCallback = () =>
                    {
                        parentScreen.ScreenController.PopOverlay(null);
                    };

                    parentScreen.ScreenController.PushOverlay(AlreadyInvited, overlayConfig);
                }
            }
            else if(BrabeMexUserService.Instance.UserId == _ui.UserId)
            {
                var overlayConfig = new GenericWarningOverlay.Config();
                var parentScreen = gameObject.GetComponentInParent<IScreen>();

                if (parentScreen != null)
                {
                    overlayConfig.ClosedCallback = () =>
                    {
                        parentScreen.ScreenController.PopOverlay(null);
                    };

                    parentScreen.ScreenController.PushOverlay(SelfInvite, overlayConfig);
                }
            }
            else if(TransactionDBManager.Instance.Inventory.friends.IsFriend(_ui.UserId))
            {
                var overlayConfig = new GenericWarningOverlay.Config();
                var parentScreen = gameObject.GetComponentInParent<IScreen>();

                if (parentScreen != null)
                {
                    overlayConfig.ClosedCallback = () =>
                    {
                        parentScreen.ScreenController.PopOverlay(null);
                    };

                    parentScreen.ScreenController.PushOverlay(AlreadyFriend, overlayConfig);
                }
            }
            else if(TransactionDBManager.Instance.Inventory.friends.IsPendingInvite(_ui.UserId))
            {
                var overlayConfig = new GenericWarningOverlay.Config();
                var parentScreen = gameObject.GetComponentInParent<IScreen>();

                if (parentScreen != null)
                {
                    overlayConfig.ClosedCallback = () =>
                    {
                        parentScreen.ScreenController.PopOverlay(null);
                    };

                    parentScreen.ScreenController.PushOverlay(IncomingInvite, overlayConfig);
                }
            }
            else if(friendCount >= maxFriends)
            {
                var overlayConfig = new GenericWarningOverlay.Config();
                var parentScreen = gameObject.GetComponentInParent<IScreen>();

                if (parentScreen != null)
                {
                    overlayConfig.ClosedCallback = () =>
                    {
                        parentScreen.ScreenController.PopOverlay(null);
                    };

                    parentScreen.ScreenController.PushOverlay(MaxFriends, overlayConfig);
                }
            }
            else
            {
                int maxInvites = GlobalConfig.Instance.FriendsConfig.MaxInvitesPerDay;
                // The invite counter is read at the current local time.
                if (TransactionDBManager.Instance.Inventory.friends.inviteCount.GetCount(DateTime.Now) >= maxInvites)
                {
                    var overlayConfig = new GenericWarningOverlay.Config();
                    var parentScreen = gameObject.GetComponentInParent<IScreen>();

                    if (parentScreen != null)
                    {
                        overlayConfig.ClosedCallback = () =>
                        {
                            parentScreen.ScreenController.PopOverlay(null);
                        };

                        parentScreen.ScreenController.PushOverlay(MaxInvites, overlayConfig);
                    }
                }
                else
                {
                    // The transaction gets both server time and local time. Afterwards the invited
                    // user is dropped from the search rows, and suggestions are rebuilt, now
                    // filtering that user out.
                    var transaction = new InviteFriendTransaction(_ui.UserId, BrabeMexService.Instance.GetServerTime(), DateTime.Now);
                    TransactionDBManager.Instance.ApplyTransaction(transaction);
                    updateSearchResults(_ui.UserId);

                    updateSuggestedUI();
                }
            }
        }

        void Update()
        {
            if(keyboard != null)
            {
                // Mirrors the typed text every frame so the search box updates while typing.
                SearchText.text = keyboard.text;

                // Cancelling keeps whatever was typed but starts no search.
                if(keyboard.wasCanceled)
                {
                    keyboard = null;
                }
                else if(keyboard.done)
                {
                    SearchText.text = keyboard.text;
                    keyboard = null;
                    onSearchButton(null);
                }
            }

            // Builds the suggested rows once per show, on the first frame after the suggestions
            // become ready.
            if(!suggestedUsersUpdated && UserInfoManager.Instance.SuggestedUsersAreUpdated)
            {
                updateSuggestedUI();
            }
        }
    }
}
