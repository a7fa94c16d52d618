/*
 * Tab bar for the friends screen. Each button calls SetTab, which stores the tab, makes only the
 * current tab's button non-clickable and raises TabChanged. Buttons react only between onShow and
 * onHide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class FriendListTabUI : MonoBehaviour
    {
        public enum FriendTab
        {
            List,
            Invite,
            Request
        }

        #region datamembers

        public event Action<FriendTab> TabChanged;

        public TutorialAwareButton ListButton = default(TutorialAwareButton);
        public TutorialAwareButton InviteButton = default(TutorialAwareButton);
        public TutorialAwareButton RequestsButton = default(TutorialAwareButton);

        /// <summary>
        /// List until SetTab is first called.
        /// </summary>
        private FriendTab currentTab = FriendTab.List;

        #endregion

        public FriendTab CurrentTab { get { return currentTab; } }

        /// <summary>
        /// Must be matched by onHide; a second onShow without one would make each click call SetTab
        /// twice.
        /// </summary>
        public void onShow()
        {
            ListButton.Clicked += onListButton;
            InviteButton.Clicked += onInviteButton;
            RequestsButton.Clicked += onRequestButton;
        }

        public void onHide()
        {
            ListButton.Clicked -= onListButton;
            InviteButton.Clicked -= onInviteButton;
            RequestsButton.Clicked -= onRequestButton;
        }

        /// <summary>
        /// Raises TabChanged even when the tab is unchanged, so listeners rebuild their panel on
        /// every call.
        /// </summary>
        public void SetTab(FriendTab _tab)
        {
            currentTab = _tab;
            // Disabling the current tab's button keeps it from being reselected by a click.
            ListButton.Button.interactable = !(currentTab == FriendTab.List);
            InviteButton.Button.interactable = !(currentTab == FriendTab.Invite);
            RequestsButton.Button.interactable = !(currentTab == FriendTab.Request);

            if(TabChanged != null)
            {
                TabChanged(currentTab);
            }
        }

        private void onRequestButton(TutorialAwareButton _tutorialAwareButton)
        {
            SetTab(FriendTab.Request);
        }

        private void onInviteButton(TutorialAwareButton _tutorialAwareButton)
        {
            SetTab(FriendTab.Invite);
        }

        private void onListButton(TutorialAwareButton _tutorialAwareButton)
        {
            SetTab(FriendTab.List);
        }
    }
}
