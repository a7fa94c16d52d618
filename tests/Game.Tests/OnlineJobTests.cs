/*
 * Plays whole sessions through the game's screens against a BackendServer, covering friend invites
 * and gifts, the unsynced count, save restore, developer messages, broadcasts, the version check,
 * invite links and Facebook sign-in. Each player is a data folder. fresh() boots a new one to the
 * level and returns its folder, and again() points persistentDataPath back at a folder and
 * restarts. Calls to server.WaitForSync() between players let the server take one player's
 * transactions before the other player acts on them. Every test asserts that no exception reached
 * the engine.
 */
using System.Collections.Generic;
using aldetor;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;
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
            // Later jobs talk to the server, so a session id must exist before the helper returns.
            FrameLoop.RunUntil(() => BrabeMexUserService.Instance.HasSessionId);
            // The folder is captured now because the next fresh() moves persistentDataPath to
            // another folder; again() uses it to return to this player.
            return Application.persistentDataPath;
        }

        // The player of that folder started again, to the level.
        private static void again(string _dir)
        {
            // The path is set before Restart and Start so that the boot loads this player's saves
            // rather than the last player's.
            Application.persistentDataPath = _dir;
            GameRestart.Restart();
            PlayerBoot.Start();
            // Waiting for the level, its enemies and a session id means the menu taps and server
            // messages that follow meet a ready game.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0
                && BrabeMexUserService.Instance.HasSessionId);
        }

        // The game menu opened, then the button of that name in it, and frames run until the condition holds.
        private static void menu(string _button, System.Func<bool> _until)
        {
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("tap " + _button);
            // The condition is the caller's, for example that a given screen is current, because
            // screens open over several frames.
            FrameLoop.RunUntil(_until);
            // The screen's buttons take clicks from the next frame on (their Start).
            Player.Person.Do("wait 1");
        }

        // The friend list opened, the handle searched, the found player invited.
        private static void invite(string _handle, string _id)
        {
            menu("FriendsButton", showing<FriendListScreen>);
            Player.Person.Do("tap SearchFieldButton");
            Player.Person.Do("type " + _handle);
            Player.Person.Do("tap SearchButton");
            // Search results come back from the server, so frames run until an entry exists and it
            // belongs to the wanted user.
            FrameLoop.RunUntil(() => Object.FindObjectsOfType<FriendEntryUI>().Length > 0 && Object.FindObjectOfType<FriendEntryUI>().UserId == _id);
            Player.Person.Do("tap AddButton 1");
        }

        /// <summary>
        /// An expression-bodied property is re-evaluated on every access, so after a restart it
        /// reads the newly loaded inventory, not the previous one.
        /// </summary>
        private static aldetor.transaction.db.InventoryFriends friends => TransactionDBManager.Instance.Inventory.friends;

        /// <summary>
        /// The first test declares a local also named tokens, which is why that test reaches this
        /// property as OnlineJobTests.tokens.
        /// </summary>
        private static int tokens => WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Friend_Token);

        private static bool showing<T>() where T : IScreen
        {
            // Written as a generic method so that showing<T> can be passed directly as the
            // Func<bool> that menu() waits on.
            return ScreenController.MenuInstance.CurrentScreen is T;
        }

        [Fact]
        public void APlayerFoundBySearchAcceptsTheInviteInTheMailboxAndTakesTheGiftTheOtherSends()
        {
            using BackendServer server = new BackendServer();
            string a = fresh();
            string aId = BrabeMexUserService.Instance.UserId;
            string aHandle = BrabeMexUserService.Instance.UserHandle;
            // A's account has to be on the server before B can find A's handle by search.
            server.WaitForSync();

            // B searches A's handle and invites.
            string b = fresh();
            string bId = BrabeMexUserService.Instance.UserId;
            invite(aHandle, aId);
            // The invite is already recorded in B's local inventory before any sync takes place.
            Assert.True(friends.IsInvited(aId));
            server.WaitForSync();

            // A accepts in the mailbox.
            again(a);
            menu("MailboxButton", showing<MailboxScreen>);
            Player.Person.Do("tap AccepButton");
            // The log is checked right after the tap, so the transaction is recorded within that
            // tap.
            Assert.Contains("AcceptFriendInviteTransaction_v2", PlayerBoot.Log());
            Assert.True(TransactionDBManager.Instance.Inventory.friends.IsFriend(bId));
            server.WaitForSync();

            // B learns it through the message queue and sends a gift.
            again(b);
            // B only becomes A's friend when the server's message about A's accept arrives, so
            // frames run until then.
            FrameLoop.RunUntil(() => TransactionDBManager.Instance.Inventory.friends.IsFriend(aId));
            menu("FriendsButton", showing<FriendListScreen>);
            Player.Person.Do("tap GiftButton");
            Assert.Contains("SendFriendGiftTransaction", PlayerBoot.Log());
            server.WaitForSync();

            // A takes all gifts in the mailbox: the friend tokens go up.
            again(a);
            // This local double shadows the class's tokens property for the rest of the test.
            double tokens = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Friend_Token);
            // Gift entries arrive after the mailbox screen opens, so the wait also requires one to
            // be present before TakeAllButton is tapped.
            menu("MailboxButton", () => showing<MailboxScreen>() && Object.FindObjectOfType<FriendTokenGiftEntryUI>() != null);
            Player.Person.Do("tap TakeAllButton");
            FrameLoop.RunUntil(() => WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Friend_Token) > tokens);

            // A sends a gift back and removes B in the list's delete mode.
            again(a);
            menu("FriendsButton", showing<FriendListScreen>);
            Player.Person.Do("tap GiftButton");
            Player.Person.Do("tap ModeButton");
            // RemoveButton and YesButton come after ModeButton, in the list's delete mode,
            // followed by the confirmation.
            Player.Person.Do("tap RemoveButton");
            Player.Person.Do("tap YesButton");
            Assert.False(friends.IsFriend(bId));
            Assert.Contains("CancelFriendshipTransaction", PlayerBoot.Log());
            server.WaitForSync();

            // B learns it through the message queue and takes that one gift: 5 tokens.
            again(b);
            // The friendship ends on B's side only when the cancel message arrives from the
            // server.
            FrameLoop.RunUntil(() => !friends.IsFriend(aId));
            Assert.Contains("MQFriendsMgmtFriendshipCanceledTransaction", PlayerBoot.Log());
            int before = OnlineJobTests.tokens;
            menu("MailboxButton", () => showing<MailboxScreen>() && Object.FindObjectOfType<FriendTokenGiftEntryUI>() != null);
            Player.Person.Do("tap Takebutton");
            // The single gift A sent before removing B adds 5 tokens to B's count.
            Assert.Equal(before + 5, OnlineJobTests.tokens);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ADeniedAndAnAbortedInviteReachTheOtherPlayerThroughTheMessageQueue()
        {
            using BackendServer server = new BackendServer();
            string a = fresh();
            string aId = BrabeMexUserService.Instance.UserId;
            string aHandle = BrabeMexUserService.Instance.UserHandle;
            server.WaitForSync();
            string b = fresh();
            invite(aHandle, aId);
            // The invite must reach the server before A restarts, or A's mailbox would have
            // nothing to deny.
            server.WaitForSync();

            // A denies in the mailbox.
            again(a);
            // Waiting for a request entry ensures that DenyButton exists when it is tapped.
            menu("MailboxButton", () => showing<MailboxScreen>() && Object.FindObjectOfType<FriendRequestEntryUI>() != null);
            Player.Person.Do("tap DenyButton");
            Assert.Contains("DenyFriendInviteTransaction_v2", PlayerBoot.Log());
            server.WaitForSync();

            // B learns it, invites again and aborts that invite in the list.
            again(b);
            // B's pending invite clears only through the server's message about the denial.
            FrameLoop.RunUntil(() => !friends.IsInvited(aId));
            Assert.Contains("MQFriendsMgmtInviteDeniedTransaction", PlayerBoot.Log());
            invite(aHandle, aId);
            // ListButton switches to the list where the new invite can be removed and the removal
            // confirmed.
            Player.Person.Do("tap ListButton");
            Player.Person.Do("tap RemoveButton");
            Player.Person.Do("tap YesButton");
            Assert.False(friends.IsInvited(aId));
            server.WaitForSync();

            // A learns it, and the aborted invite is gone from the mailbox.
            again(a);
            // The log is polled because the abort message arrives after the level is ready.
            FrameLoop.RunUntil(() => PlayerBoot.Log().Contains("MQFriendsMgmtInviteAbortedTransaction"));
            menu("MailboxButton", showing<MailboxScreen>);
            // No request entry is left after the mailbox opens, so the aborted invite is gone.
            Assert.Null(Object.FindObjectOfType<FriendRequestEntryUI>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheUnsyncedCountInTheGameMenuGoesToZeroOnceTheServerHasTheTransactions()
        {
            using BackendServer server = new BackendServer();
            fresh();
            // The next assert depends on these touches leaving at least one transaction not yet
            // synced.
            Player.Person.Do("touch 30");
            Player.Person.Do("tap SettingsButton");
            // The Text component is captured once and its text is polled, so the wait below sees
            // each update.
            Text version = Object.FindObjectOfType<GameMenuVersionUI>().Version;
            Assert.DoesNotContain("(Not synced: 0)", version.text);
            // The wait is capped at 30 seconds.
            FrameLoop.RunUntil(() => version.text.EndsWith("(Not synced: 0)"), System.TimeSpan.FromSeconds(30));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnOlderCopyOfTheSaveMeetsAServerValidationErrorAndRestoreBringsBackTheServersDB()
        {
            using BackendServer server = new BackendServer();
            string a = fresh();
            server.WaitForSync();
            // A's files are copied after the first sync, so the copy holds an older state than the
            // server will have after A plays on.
            string old = GameRestart.FreshDataFolder();
            foreach (string file in System.IO.Directory.GetFiles(a))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(old, System.IO.Path.GetFileName(file)));
            }
            again(a);
            Player.Person.Do("touch 30");
            // This sync moves the server's DB past the copy, and the credits read next belong to
            // that newer state.
            server.WaitForSync();
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;

            // Pointing the game at the older copy before restarting makes the boot send stale data
            // that the server rejects.
            Application.persistentDataPath = old;
            GameRestart.Restart();
            PlayerBoot.Start();
            // The error screen shows once the level's enemies come (the level's GameDBContext).
            FrameLoop.RunUntil(() => LevelContext.Instance != null && LevelContext.Instance.State == LevelContext.ContextState.LevelEnemies
                && showing<ServerSyncErrorScreen>());
            Player.Person.Do("wait 1");
            Player.Person.Do("tap RestoreButton");
            // Restore goes through the SyncDown state before returning to the level; both waits
            // are needed because the second condition also held before the restore.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.SyncDown);
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);
            // The credits equal those recorded after the later sync, so the server's DB replaced
            // the copy.
            Assert.Equal(credits, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.True(TransactionDBManager.Instance.Statistics.meta.DSVGOAccepted);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ARestoreDevMessageWithAnotherAccountsCredentialsBringsThatGameToThisDeviceThroughTheSyncDownScene()
        {
            // The temporary file is given to the server as its developer message source and is
            // filled only later, once this account's id and password exist.
            string file = System.IO.Path.GetTempFileName();
            using BackendServer server = new BackendServer(_devMsgFile: file);
            fresh();
            Player.Person.Do("touch 30");
            server.WaitForSync();
            string userId = BrabeMexUserService.Instance.UserId;
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;
            // The operator sends a restore of this account (its credentials) to the player's new device.
            System.IO.File.WriteAllText(file, "{\"messages\":[{\"msgId\":\"r1\",\"message\":\"Your game\",\"actions\":[{\"type\":\"RestoreGameDB\",\"payload\":{\"NewAccount\":true,\"Env\":\"Live\",\"User\":\""
                + userId + "\",\"Pass\":\"" + TransactionDBManager.Instance.User.Password + "\"}}]}]}");

            // A second fresh() boots a new player in a new folder; the message is meant to bring
            // the first account onto it.
            fresh();
            FrameLoop.RunUntil(() => BrabeMexDevMsgService.Instance.HasPendingDevMessages);
            Player.Person.Do("tap AdminMessageNotification");
            Player.Person.Do("wait 1");
            Player.Person.Do("tap ClickCatcher");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.SyncDown);
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);
            // The user name now equals the first account's id, so the restore switched accounts.
            Assert.Equal(userId, TransactionDBManager.Instance.User.UserName);
            Assert.Equal(credits, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ABroadcastIsFetchedAndItsBundleRequestedButTheServerHasNoBundleSoNothingIsShown()
        {
            string file = System.IO.Path.GetTempFileName();
            // The broadcast file is written before the server is created and names a bundle that
            // the server cannot serve.
            System.IO.File.WriteAllText(file, "{\"messages\":[{\"id\":\"b1\",\"bundleId\":{\"name\":\"news\",\"hash\":\"0123456789abcdef0123456789abcdef\",\"crc\":\"0\"},\"assetId\":\"News\"}]}");
            using BackendServer server = new BackendServer(_broadcastFile: file);
            // The server stand-in prints each request it answers.
            System.IO.StringWriter printed = new System.IO.StringWriter();
            System.IO.TextWriter console = System.Console.Out;
            // Console output is redirected so that the server's printed request lines can be
            // searched.
            System.Console.SetOut(printed);
            fresh();
            // Frames run until the server has answered the bundle request with 404.
            FrameLoop.RunUntil(() => printed.ToString().Contains("GET /game-bundles/android/news_0123456789abcdef0123456789abcdef -> 404"));
            System.Console.SetOut(console);
            // Extra frames give the game time to act on the failed bundle; the message then stays
            // pending and no view is recorded.
            Player.Person.Do("wait 120");
            Assert.Single(BrabeMexBroadcastService.Instance.PendingMessages);
            Assert.DoesNotContain("ViewBroadcastTransaction", PlayerBoot.Log());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ADevMessageShowsAsANotificationAndClosingItGrantsItsCrystals()
        {
            string file = System.IO.Path.GetTempFileName();
            // The message's single action is GiveDiamonds with an amount of 50.
            System.IO.File.WriteAllText(file, "{\"messages\":[{\"msgId\":\"m1\",\"message\":\"Sorry: 50 crystals\",\"actions\":[{\"type\":\"GiveDiamonds\",\"payload\":{\"Amount\":50}}]}]}");
            using BackendServer server = new BackendServer(_devMsgFile: file);
            fresh();
            FrameLoop.RunUntil(() => BrabeMexDevMsgService.Instance.HasPendingDevMessages);
            double crystals = TransactionDBManager.Instance.Inventory.Currencies.Crystals;
            Player.Person.Do("tap AdminMessageNotification");
            Assert.True(showing<DevMessageScreen>());
            Player.Person.Do("wait 1");
            Player.Person.Do("tap ClickCatcher");
            // The 50 crystals appear as soon as the message is closed, before any sync.
            Assert.Equal(crystals + 50, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Contains("DevMsgTransaction_v3", PlayerBoot.Log());

            // The server's acknowledgement of the gift replays it onto the acknowledged DB without raising its wallet
            // event again (the HUD would ease back to the acknowledged balance).
            int raised = 0;
            // The handler is added after the local grant so that it counts only raises caused by
            // the sync.
            WalletManager.Instance.DiamondsIncreased += _amount => raised++;
            server.WaitForSync();
            Assert.Equal(0, raised);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ANewerAppVersionOnTheServerShowsTheOutdatedClientScreen()
        {
            using BackendServer server = new BackendServer(_appVersion: "1.1.0");
            fresh();
            // The version check answers asynchronously, so frames run until it reports a new
            // version.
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
            // The link command opens an invite link for player A's id, as it would on a start from
            // a link.
            Player.Person.Do("link " + aId + " Alice");
            FrameLoop.RunUntil(() => Object.FindObjectOfType<DeepLinkInviteScreen>() != null);
            Player.Person.Do("wait 1");
            Player.Person.Do("tap AcceptButton");
            Assert.Contains("InviteFriendTransaction", PlayerBoot.Log());
            // Accepting from the link screen records the same invite state as inviting from the
            // friend list.
            Assert.True(friends.IsInvited(aId));
            server.WaitForSync();

            // Sharing one's own link: Branch (stand-in) answers not available and the overlay is gone.
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("tap ShareButton");
            Player.Person.Do("tap ShareButton 2");
            // After the share attempt the share overlay is no longer current.
            Assert.False(ScreenController.MenuInstance.CurrentOverlay is DeeplinkShareInviteOverlay);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheFacebookButtonInTheOptionsSignsInWithTheAccountAndShowsItsName()
        {
            using BackendServer server = new BackendServer();
            fresh();
            // The account is set before the login tap so that the sign-in finds it.
            Facebook.Unity.FB.StandInSetAccount("token-1", "fb-1", "Zora");
            try
            {
                // The first SettingsButton opens the game menu and the second, tapped inside
                // menu(), opens the options overlay.
                menu("SettingsButton", () => ScreenController.MenuInstance.CurrentOverlay is OptionsScreen);
                Player.Person.Do("tap LoginButton");
                FrameLoop.RunUntil(() => FacebookManager.Instance.IsLoggedIn);
                // The account name reaches the options UI some frames after login, hence the wait
                // before reading it.
                Player.Person.Do("wait 30");
                Assert.Equal("Zora", Object.FindObjectOfType<OptionsFacebookUI>().UserName.text);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                // The Facebook state is reset even when an assert fails, so later tests start
                // signed out.
                Facebook.Unity.FB.StandInReset();
            }
        }

        [Fact]
        public void TakingTheFacebookAccountsCloudGameWhileTheServerFailsItsSyncBootsBackToTheLevel()
        {
            // The server knows the Facebook account as another player, then fails the sync of its saves.
            int facebook = 0;
            using LocalServer server = new LocalServer(path => path.EndsWith("/v2/auth") ? (200, "{\"userId\":\"user-0001\",\"password\":\"p\",\"sessionId\":\"s1\"}")
                : path.EndsWith("/v2/facebook") && facebook++ == 0 ? (200, "{\"userId\":\"fb-1\",\"meta\":[]}") : (500, ""));
            // This test uses a LocalServer so it can script exactly which requests fail.
            WWW.BackendUrl = server.Url;
            fresh();
            Facebook.Unity.FB.StandInSetAccount("token-1", "fb-1", "Zora");
            try
            {
                menu("SettingsButton", () => ScreenController.MenuInstance.CurrentOverlay is OptionsScreen);
                Player.Person.Do("tap LoginButton");
                FrameLoop.RunUntil(() => BrabeMexFacebookService.Instance.HasAccountConflict);
                // The notification takes clicks from the next frame on.
                Player.Person.Do("wait 1");
                Player.Person.Do("tap SyncNotification");
                // Choosing the cloud game starts a SyncDown that the server fails, and the waits
                // below check that the game still returns to a level.
                Player.Person.Do("tap UseCloudButton");
                FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.SyncDown);
                FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                Facebook.Unity.FB.StandInReset();
            }
        }
    }
}
