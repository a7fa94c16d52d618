using System.Collections.Generic;
using aldetor;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The jobs against the server stand-in, through the Player's scenes and taps; two players are two data folders.
    public class OnlineJobTests
    {
        // A fresh player to the level; its data folder.
        private static string fresh()
        {
            PlayerBoot.FreshToLevel();
            FrameLoop.RunUntil(() => BrabeMexUserService.Instance.HasSessionId);
            return Application.persistentDataPath;
        }

        // The player of that folder started again, to the level.
        private static void again(string _dir)
        {
            Application.persistentDataPath = _dir;
            GameRestart.Restart();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0
                && BrabeMexUserService.Instance.HasSessionId);
        }

        // The game menu opened, then the button of that name in it, and frames run until the condition holds.
        private static void menu(string _button, System.Func<bool> _until)
        {
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("tap " + _button);
            FrameLoop.RunUntil(_until);
            // The screen's buttons take clicks from the next frame on (their Start).
            Player.Person.Do("wait 1");
        }

        private static bool showing<T>() where T : IScreen
        {
            return ScreenController.MenuInstance.CurrentScreen is T;
        }

        [Fact]
        public void APlayerFoundBySearchAcceptsTheInviteInTheMailboxAndTakesTheGiftTheOtherSends()
        {
            using BackendServer server = new BackendServer();
            string a = fresh();
            string aId = BrabeMexUserService.Instance.UserId;
            string aHandle = BrabeMexUserService.Instance.UserHandle;
            server.WaitForSync();

            // B searches A's handle and invites.
            string b = fresh();
            string bId = BrabeMexUserService.Instance.UserId;
            menu("FriendsButton", showing<FriendListScreen>);
            Player.Person.Do("tap SearchFieldButton");
            Player.Person.Do("type " + aHandle);
            Player.Person.Do("tap SearchButton");
            FrameLoop.RunUntil(() => Object.FindObjectsOfType<FriendEntryUI>().Length > 0 && Object.FindObjectOfType<FriendEntryUI>().UserId == aId);
            Player.Person.Do("tap AddButton 1");
            Assert.True(TransactionDBManager.Instance.Inventory.friends.IsInvited(aId));
            server.WaitForSync();

            // A accepts in the mailbox.
            again(a);
            menu("MailboxButton", showing<MailboxScreen>);
            Player.Person.Do("tap AccepButton");
            Assert.Contains("AcceptFriendInviteTransaction_v2", PlayerBoot.Log());
            Assert.True(TransactionDBManager.Instance.Inventory.friends.IsFriend(bId));
            server.WaitForSync();

            // B learns it through the message queue and sends a gift.
            again(b);
            FrameLoop.RunUntil(() => TransactionDBManager.Instance.Inventory.friends.IsFriend(aId));
            menu("FriendsButton", showing<FriendListScreen>);
            Player.Person.Do("tap GiftButton");
            Assert.Contains("SendFriendGiftTransaction", PlayerBoot.Log());
            server.WaitForSync();

            // A takes all gifts in the mailbox: the friend tokens go up.
            again(a);
            double tokens = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Friend_Token);
            menu("MailboxButton", () => showing<MailboxScreen>() && Object.FindObjectOfType<FriendTokenGiftEntryUI>() != null);
            Player.Person.Do("tap TakeAllButton");
            FrameLoop.RunUntil(() => WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Friend_Token) > tokens);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ADevMessageShowsAsANotificationAndClosingItGrantsItsCrystals()
        {
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "{\"messages\":[{\"msgId\":\"m1\",\"message\":\"Sorry: 50 crystals\",\"actions\":[{\"type\":\"GiveDiamonds\",\"payload\":{\"Amount\":50}}]}]}");
            using BackendServer server = new BackendServer(_devMsgFile: file);
            fresh();
            FrameLoop.RunUntil(() => BrabeMexDevMsgService.Instance.HasPendingDevMessages);
            double crystals = TransactionDBManager.Instance.Inventory.Currencies.Crystals;
            Player.Person.Do("tap AdminMessageNotification");
            Assert.True(showing<DevMessageScreen>());
            Player.Person.Do("wait 1");
            Player.Person.Do("tap ClickCatcher");
            Assert.Equal(crystals + 50, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Contains("DevMsgTransaction_v3", PlayerBoot.Log());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ANewerAppVersionOnTheServerShowsTheOutdatedClientScreen()
        {
            using BackendServer server = new BackendServer(_appVersion: "1.1.0");
            fresh();
            FrameLoop.RunUntil(() => BrabeMexVersionService.Instance.NewVersionAvailable);
            Player.Person.Do("wait 1");
            Player.Person.Do("tap NewVersionDetected");
            Assert.True(showing<OutdatedClientScreen>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnInviteLinkOpenedOnStartShowsTheInviteAndAcceptingSendsIt()
        {
            using BackendServer server = new BackendServer();
            fresh();
            string aId = BrabeMexUserService.Instance.UserId;
            server.WaitForSync();

            fresh();
            Player.Person.Do("link " + aId + " Alice");
            FrameLoop.RunUntil(() => Object.FindObjectOfType<DeepLinkInviteScreen>() != null);
            Player.Person.Do("wait 1");
            Player.Person.Do("tap AcceptButton");
            Assert.Contains("InviteFriendTransaction", PlayerBoot.Log());
            Assert.True(TransactionDBManager.Instance.Inventory.friends.IsInvited(aId));
            server.WaitForSync();
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheFacebookAndGoogleButtonsInTheOptionsLeaveThePlayerNotSignedInAndGrantNothing()
        {
            using BackendServer server = new BackendServer();
            fresh();
            double crystals = TransactionDBManager.Instance.Inventory.Currencies.Crystals;
            menu("SettingsButton", () => ScreenController.MenuInstance.CurrentOverlay is OptionsScreen);
            Player.Person.Do("tap LoginButton");
            Player.Person.Do("tap SignInButton");
            Player.Person.Do("wait 30");
            Assert.False(FacebookManager.Instance.IsLoggedIn);
            Assert.False(aldetor.gpsm.GooglePlayPlugin.IsInstalled);
            Assert.True(ScreenController.MenuInstance.CurrentOverlay is OptionsScreen);
            Assert.Equal(crystals, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.DoesNotContain("OneTimeRewardTransaction", PlayerBoot.Log());
            Assert.Empty(Engine.Exceptions);
        }
    }
}
