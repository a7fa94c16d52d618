/*
 * Hosts the friends screen. A tab bar switches between the list, invite and request panels, and a
 * tap on ClickCatcher or the back button closes the screen through the Config callback. Reset
 * wires the handlers and picks the opening tab. onObjectReleased, also run from OnDestroy, undoes
 * that wiring and hides every panel, so the two must stay paired for each pooled use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
    public class FriendListScreen : IScreen, IPoolingAware
    {
        #region configuration
        public class Config
        {
            public Action ClosedCallback = default(Action);
        }
        #endregion

        #region datamembers
        public Button ClickCatcher = default(Button);
        public FriendListTabUI Tabs = default(FriendListTabUI);

        public MenuSubUI ListUI = default(MenuSubUI);
        public MenuSubUI InviteUI = default(MenuSubUI);
        public MenuSubUI RequestUI = default(MenuSubUI);

        /// <summary>
        /// Set by Init. It is null when Init got anything other than a Config, and then closing
        /// does nothing.
        /// </summary>
        private Config config = default(Config);
        #endregion

        private void OnDestroy()
        {
            // Runs the same teardown as a pool release, so handlers are not left registered when
            // the object is destroyed.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            Tabs.TabChanged -= onTabschanged;
            Tabs.onHide();

            ListUI.onHide();
            InviteUI.onHide();
            RequestUI.onHide();
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
            // TabChanged is subscribed before the SetTab below, so the first SetTab already shows
            // a panel.
            Tabs.TabChanged += onTabschanged;
            Tabs.onShow();

            // Opens on the list tab when there is at least one friend, otherwise on the invite
            // tab.
            if(TransactionDBManager.Instance.Inventory.friends.GetFriends().Count > 0)
            {
                Tabs.SetTab(FriendListTabUI.FriendTab.List);
            }
            else
            {
                Tabs.SetTab(FriendListTabUI.FriendTab.Invite);
            }
        }

        private void onTabschanged(FriendListTabUI.FriendTab _friendTab)
        {
            // All panels are hidden first, so the previously shown one gets its onHide before the
            // new one gets onShow. Only the selected panel is then activated and shown.
            ListUI.onHide();
            InviteUI.onHide();
            RequestUI.onHide();

            ListUI.gameObject.SetActive(_friendTab == FriendListTabUI.FriendTab.List);
            InviteUI.gameObject.SetActive(_friendTab == FriendListTabUI.FriendTab.Invite);
            RequestUI.gameObject.SetActive(_friendTab == FriendListTabUI.FriendTab.Request);

            switch(_friendTab)
            {
                case FriendListTabUI.FriendTab.List:
                    {
                        ListUI.onShow();
                        break;
                    }
                case FriendListTabUI.FriendTab.Invite:
                    {
                        InviteUI.onShow();
                        break;
                    }
                case FriendListTabUI.FriendTab.Request:
                    {
                        RequestUI.onShow();
                        break;
                    }
            }
        }

        private void onClickCatcher()
        {
            if (config != null &&
                config.ClosedCallback != null)
            {
                // The callback is cleared before it runs, so a second tap or back press while the
                // screen closes does not call it again.
                Action callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback();
            }
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
        }

        /// <summary>
        /// No animation: the callback runs at once.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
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
