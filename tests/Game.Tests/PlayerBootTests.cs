using aldetor;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerBootTests
    {
        [Fact]
        public void AFreshStartBootsToTheLevelWhereTapsKillEnemiesForCreditsThatARestartKeeps()
        {
            PlayerBoot.FreshToLevel();

            // Taps on the play field fire missiles at the enemies; each kill pays credits.
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return TransactionDBManager.Instance.Statistics.kills.enemies >= 2;
            }, 600);
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;
            Assert.True(credits > 0);
            Assert.Empty(Engine.Exceptions);

            // Started again on the same folder: no consent screen, the credits it had.
            GameRestart.Restart();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Assert.False(ScreenController.MenuInstance.CurrentScreen is DSGVOScreen);
            Assert.Equal(credits, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
