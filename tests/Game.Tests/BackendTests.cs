using System;
using aldetor;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.ui;
using aldetor.util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BackendTests
    {
        private static void apply(TransactionV1 _transaction)
        {
            Assert.True(TransactionDBManager.Instance.ApplyTransaction(_transaction));
        }

        private static void earn()
        {
            apply(new InitGameTransaction_v3(1, "A", "android", ""));
            DailyRewardTransaction daily = new DailyRewardTransaction();
            daily.SetCrystalReward(25);
            apply(daily);
            CompleteSectorTransaction_v2 sector = new CompleteSectorTransaction_v2();
            sector.SetCredits(200);
            sector.SetCollectedDarkMatter(3);
            apply(sector);
            apply(new SetPlayerNameTransaction("Captain Zora"));
        }

        [Fact]
        public void AGameThatRegistersAndAppliesTransactionsIsSyncedUpToItsLatestId()
        {
            GameRestart.FreshDataFolder();
            using BackendServer server = new BackendServer();
            BackendServer.StartGame();
            earn();

            server.WaitForSync();

            Assert.Equal(4UL, server.LatestTransaction(BrabeMexUserService.Instance.UserId));
            Assert.Equal(4UL, TransactionDBManager.Instance.LatestAckTransaction);
            Assert.Equal(4UL, BrabeMexGameDBService.Instance.LastServerTransaction);
            Assert.False(BrabeMexGameDBService.Instance.HasValidationError);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ARestoreOnAFreshFolderBringsBackTheUploadedWallet()
        {
            GameRestart.FreshDataFolder();
            using BackendServer server = new BackendServer();
            BackendServer.StartGame();
            earn();
            server.WaitForSync();
            string userId = BrabeMexUserService.Instance.UserId;
            string password = TransactionDBManager.Instance.User.Password;

            // Another device: it registers, then restores the account as RestoreGameDBDevMsg asks SyncDownContext to.
            GameRestart.FreshDataFolder();
            BackendServer.StartGame();
            InterSceneContext.Instance.Set("SYNCDOWN_CHECK_CREDENTIALS_USER", userId);
            InterSceneContext.Instance.Set("SYNCDOWN_CHECK_CREDENTIALS_PASS", password);
            InterSceneContext.Instance.Set("SYNC_AUTH", "DEVMSG_CREDENTIALS");
            GameObject scene = new GameObject("syncDownScene");
            scene.AddComponent<SyncDownContext>().LoadingBar = scene.AddComponent<LoadingBar>();
            // Written and rebooting (the session is cleared). There is no Lifecycle here to reboot into: a restart on
            // the same folder stands in for it.
            TransactionDBManager restored = TransactionDBManager.Instance;
            FrameLoop.RunUntil(() => restored.CurrentState == TransactionDBManager.State.Server_Recovery
                && !BrabeMexUserService.Instance.HasSessionId);
            GameRestart.Restart();
            BackendServer.StartGame();

            TransactionDBManager db = TransactionDBManager.Instance;
            InventoryCurrencies wallet = db.Inventory.Currencies;
            Assert.Equal((200.0, 25.0, 3.0), (wallet.Credits, wallet.Crystals, wallet.CollectedDarkMatter));
            Assert.Equal("Captain Zora", db.Statistics.meta.Name);
            Assert.Equal(userId, db.User.UserName);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnInviteSentByOneUserShowsUpInTheOthersMailbox()
        {
            string friendDevice = GameRestart.FreshDataFolder();
            using BackendServer server = new BackendServer();
            BackendServer.StartGame();
            string friend = BrabeMexUserService.Instance.UserId;

            GameRestart.FreshDataFolder();
            BackendServer.StartGame();
            string sender = BrabeMexUserService.Instance.UserId;
            apply(new InitGameTransaction_v3(1, "A", "android", ""));
            apply(new InviteFriendTransaction(friend, BrabeMexService.Instance.GetServerTime(), DateTime.Now));
            server.WaitForSync();

            Application.persistentDataPath = friendDevice;
            GameRestart.Restart();
            BackendServer.StartGame();

            FrameLoop.RunUntil(() => MailboxManager.Instance.Messages.Count > 0);
            MailboxManager.MailboxObj invite = Assert.Single(MailboxManager.Instance.Messages);
            Assert.IsType<MailboxManager.FriendRequest>(invite);
            Assert.Equal(sender, invite.UserId);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
