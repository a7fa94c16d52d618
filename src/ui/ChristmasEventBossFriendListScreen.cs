/*
 * Lets the player pick who fights an event boss, either the player's own ship or a friend's, and
 * then starts the boss scene with that choice. Show fills the player row and then picks one of
 * three views. With no friends it shows an invite view; when all friends' info is cached it shows
 * the list; otherwise it shows a wait view while Update polls the cache after a request. Friend
 * rows come from an object pool and report clicks through their Clicked event, and the selection
 * in playerSelected and selectedFriend is mirrored in the highlights. Reset adds the back-button
 * and click-catcher handlers and onObjectReleased removes them, and the release also returns every
 * row to the pool.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;
using UnityEngine;
using Object = System.Object;

namespace aldetor.ui
{
    public class ChristmasEventBossFriendListScreen : IScreen, IPoolingAware
    {
        /// <summary>
        /// Passed to Init. ClosedCallback runs when the screen is dismissed by tapping outside or
        /// pressing back.
        /// </summary>
        public class Config
        {
            public EventConfig EventConfig;
            public Action ClosedCallback;
        }
        
        public UnityEngine.UI.Button ClickCatcher;
        public TutorialAwareButton AttackButton;

        [Header("Player")] 
        public UnityEngine.UI.Text PlayerName;
        public UnityEngine.UI.Text PlayerSector;
        public UnityEngine.UI.Text PlayerPower;
        public UnityEngine.UI.Image PlayerImage;
        public Sprite PlayerDefaultSprite;
        public GameObject LoadingSpinner;
        public TutorialAwareButton PlayerButton;
        public GameObject PlayerHighlight;
        
        [Header("Friends")]
        public Prefetchable FriendEntry;
        public Transform Content;
        public GameObject ScrollView;
        public GameObject WaitView;
        public GameObject InviteView;
        public TutorialAwareButton InviteButton;

        private List<GameObject> friendEntries = new List<GameObject>();
        private bool waitForFriends = false;
        private Config config;
        /// <summary>
        /// Starts true and is set to true again on every Show, so the player's own ship is the
        /// default pick.
        /// </summary>
        private bool playerSelected = true;
        /// <summary>
        /// Read only while playerSelected is false. It keeps the last friend id even after the
        /// player row is picked again.
        /// </summary>
        private string selectedFriend;

        private void OnDestroy()
        {
            // Runs the release cleanup on destroy as well, so the back-button callback is also
            // unregistered when the object is destroyed rather than released.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            AttackButton.Clicked -= onAttackButton;
            PlayerButton.Clicked -= onPlayerClicked;
            InviteButton.Clicked -= onInviteClicked;
            cleanUpFriends();
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void updateHighlights()
        {
            PlayerHighlight.SetActive(playerSelected);
            for (int i = 0; i < friendEntries.Count; i++)
            {
                ChristmasEventBossFriendListEntryUI entry = friendEntries[i].GetComponent<ChristmasEventBossFriendListEntryUI>();
                if (entry != null)
                {
                    // A row is highlighted only when the player row is not selected and the row's
                    // id equals selectedFriend.
                    entry.SetSelected(!playerSelected && entry.UserId == selectedFriend);
                }
            }
        }

        private void onClickCatcher()
        {
            if (config != null && config.ClosedCallback != null)
            {
                // The callback is cleared before it runs, so a second tap or back press on the
                // same config does nothing.
                Action callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback();
            }
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(System.Object _data)
        {
            // Data of any other type leaves config null. The close handlers then do nothing, while
            // onAttackButton needs a Config whose EventConfig is set.
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            AttackButton.Clicked += onAttackButton;
            PlayerButton.Clicked += onPlayerClicked;
            InviteButton.Clicked += onInviteClicked;
            // Power is a tenth of the sum of highest sector, dimension and permanent boosts,
            // rounded to one decimal. Sector 42, dimension 3 and 5 boosts give 4.2 + 0.3 + 0.5 =
            // 5.0, which shows as 5.
            float power = TransactionDBManager.Instance.Statistics.progress.HighestSector * 0.1f;
            power += TransactionDBManager.Instance.Statistics.progress.Dimension * 0.1f;
            power += TransactionDBManager.Instance.ShipData.boosts.PermanentBoostCount * 0.1f;
            PlayerPower.text = (Mathf.RoundToInt(power * 10f) / 10f).ToString();
            PlayerName.text = GameContext.Instance.PlayerName;
            PlayerSector.text = GameProgressManager.Instance.HighestSector.ToString();
            
            // UserImage in this condition uses Unity's object-to-bool conversion, so it is false
            // when no sprite is set.
            bool hasFb = FacebookManager.Instance.IsLoggedIn && FacebookManager.Instance.UserDataAvailable && FacebookManager.Instance.UserImage;
            if (hasFb)
            {
                PlayerImage.sprite = FacebookManager.Instance.UserImage;
            }
            else
            {
                PlayerImage.sprite = PlayerDefaultSprite;
            }
            LoadingSpinner.SetActive(false);
            
            List<string> friends = TransactionDBManager.Instance.Inventory.friends.GetFriends();
            if (friends.Count == 0)
            {
                InviteView.SetActive(true);
                ScrollView.SetActive(false);
                WaitView.SetActive(false);
            }
            else if (UserInfoManager.Instance.AreCached(friends))
            {
                waitForFriends = false;
                ScrollView.SetActive(true);
                WaitView.SetActive(false);
                InviteView.SetActive(false);
                updateFriendsList();
            }
            else
            {
                waitForFriends = true;
                ScrollView.SetActive(false);
                WaitView.SetActive(true);
                InviteView.SetActive(false);
                // While waitForFriends is true, Update keeps checking the cache and builds the
                // list on the first frame when all friends are cached.
                UserInfoManager.Instance.RequestUserInfo(friends);
            }
            playerSelected = true;
            updateHighlights();
        }

        private void onInviteClicked(TutorialAwareButton _tutorialAwareButton)
        {
            if (ServerFunctionalityContext.Instance != null)
            {
                ServerFunctionalityContext.Instance.OpenFriendsScreen();
            }
        }

        void Update()
        {
            if (waitForFriends)
            {
                List<string> friends = TransactionDBManager.Instance.Inventory.friends.GetFriends();
                if (UserInfoManager.Instance.AreCached(friends))
                {
                    waitForFriends = false;
                    ScrollView.SetActive(true);
                    WaitView.SetActive(false);
                    updateFriendsList();
                }
            }
        }

        private void updateFriendsList()
        {
            List<string> friends = TransactionDBManager.Instance.Inventory.friends.GetFriends();
            // The same list is iterated next, so the rows follow whatever order SortByPower leaves
            // it in.
            UserInfoManager.Instance.SortByPower(friends);
            // Releasing the old rows first stops a second call from doubling the list.
            cleanUpFriends();
            for (int i = 0; i < friends.Count; i++)
            {
                GameObject instance = PooledObjectManager.Instance.GetObject(FriendEntry);
                // The row is detached first and then parented with worldPositionStays false, so it
                // keeps its local layout values under Content.
                instance.transform.SetParent(null, false);
                instance.transform.SetParent(Content, false);
                ChristmasEventBossFriendListEntryUI entry= instance.GetComponent<ChristmasEventBossFriendListEntryUI>();
                if (entry != null)
                {
                    // The id must be set before SetAutoRetrieveData, which looks the user up by
                    // it.
                    entry.SetUserId(friends[i]);
                    entry.SetAutoRetrieveData();
                    entry.SetSelected(false);
                    entry.Clicked += onFriendClicked;
                    entry.OnShow();
                }
                friendEntries.Add(instance);
            }
        }

        private void onPlayerClicked(TutorialAwareButton _tutorialAwareButton)
        {
            playerSelected = true;
            updateHighlights();
        }

        private void onFriendClicked(string _s)
        {
            playerSelected = false;
            selectedFriend = _s;
            updateHighlights();
        }

        private void cleanUpFriends()
        {
            for (int i = 0; i < friendEntries.Count; i++)
            {
                GameObject instance = friendEntries[i];
                ChristmasEventBossFriendListEntryUI entry = instance.GetComponent<ChristmasEventBossFriendListEntryUI>();
                if (entry != null)
                {
                    // Unsubscribing before the row goes back to the pool stops a reused row from
                    // calling into this screen.
                    entry.Clicked -= onFriendClicked;
                    entry.OnHide();
                }
                PooledObjectManager.Instance.ReleaseObject(instance);
            }
            friendEntries.Clear();
        }

        private void onAttackButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The event id and the choice reach the next scene through InterSceneContext. The
            // friend id key is written only when a friend is picked.
            InterSceneContext.Instance.Set("GAME_EVENT_ID", config.EventConfig.Id);
            InterSceneContext.Instance.Set("GAME_EVENT_PLAYER_SELECTED", playerSelected);
            if (!playerSelected)
            {
                InterSceneContext.Instance.Set("GAME_EVENT_FRIEND_ID", selectedFriend);
            }
            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.BossDimension);
        }

        /// <summary>
        /// No transition: the callback runs at once.
        /// </summary>
        public override void FadeIn(System.Action _callback)
        {
            _callback();
        }

        public override void FadeOut(System.Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {

        }
        
    }
}
