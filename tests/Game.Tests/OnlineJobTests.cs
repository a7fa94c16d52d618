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
    }
}
