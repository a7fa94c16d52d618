/*
 * Each test starts on a fresh data folder and runs TransactionDBManager's Initialize coroutine
 * until the manager reports ready. Transactions are applied as the game does, by checking CanApply
 * and then ApplyTransaction. One test shows a refused transaction leaves crystals and the live
 * transaction count untouched. The other overwrites the player name in both DB files and shows the
 * state is rebuilt from the transaction log.
 */
using System;
using System.IO;
using System.Text;
using aldetor.transaction;
using aldetor.transaction.db;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TransactionDBTests
    {
        // Runs Initialize as a coroutine, as Lifecycle.Start does, until the DB is ready.
        private static void initialize()
        {
            // Initialize is a coroutine, so it is started on a throwaway GameObject and frames are
            // advanced until IsReady.
            new GameObject("boot").AddComponent<MonoBehaviour>().StartCoroutine(TransactionDBManager.Instance.Initialize());
            FrameLoop.RunUntil(() => TransactionDBManager.Instance.IsReady);
        }

        private static void applyAsTheGameDoes(TransactionV1 _transaction)
        {
            // Both checks are asserted, so a refused transaction fails the test at this step.
            Assert.True(TransactionDBManager.Instance.CanApply(_transaction));
            Assert.True(TransactionDBManager.Instance.ApplyTransaction(_transaction));
        }

        [Fact]
        public void ATransactionWhosePreconditionsFailIsRefusedAndChangesNothing()
        {
            GameRestart.FreshDataFolder();
            initialize();
            // Leaves 10 crystals and the latest live transaction at 1.
            applyAsTheGameDoes(new FreeCrystalsAdViewedTransaction(DateTime.UtcNow, 10));

            RefillEnergyTransaction refill = new RefillEnergyTransaction(20, InventoryEnergy.EnergyTypes.EventEnergy, 5, DateTime.UtcNow);
            // Applied only if CanApply allows it, as the game does; CanApply refuses it here, so
            // nothing runs.
            if (TransactionDBManager.Instance.CanApply(refill))
            {
                TransactionDBManager.Instance.ApplyTransaction(refill);
            }

            Assert.False(TransactionDBManager.Instance.CanApply(refill));
            Assert.Equal(10, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Equal(1UL, TransactionDBManager.Instance.LatestLiveTransaction);
            // The same refill with 10 instead of 20 is allowed against the 10 crystals held, so
            // the refusal came from that amount.
            Assert.True(TransactionDBManager.Instance.CanApply(new RefillEnergyTransaction(10, InventoryEnergy.EnergyTypes.EventEnergy, 5, DateTime.UtcNow)));
        }

        [Fact]
        public void ADBFileWhoseHashDoesNotMatchIsNotLoaded()
        {
            string dir = GameRestart.FreshDataFolder();
            initialize();
            applyAsTheGameDoes(new SetPlayerNameTransaction("Captain Zora"));

            // The files are edited only after Restart, and the next initialize reads them anew.
            GameRestart.Restart();
            foreach (string file in new[] { "livea.db", "liveb.db" })
            {
                string path = Path.Combine(dir, file);
                byte[] bytes = File.ReadAllBytes(path);
                int at = bytes.AsSpan().IndexOf(Encoding.UTF8.GetBytes("Zora"));
                Assert.True(at >= 0);
                // Four bytes replace four, so the file keeps its length and layout and only its
                // content no longer matches the hash.
                Encoding.UTF8.GetBytes("Mall").CopyTo(bytes, at);
                File.WriteAllBytes(path, bytes);
            }
            initialize();

            // Not the tampered name: the state is rebuilt from the transaction log instead.
            Assert.Equal("Captain Zora", TransactionDBManager.Instance.Statistics.meta.Name);
            // Still 1: rebuilding from the log did not add a transaction.
            Assert.Equal(1UL, TransactionDBManager.Instance.LatestLiveTransaction);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
