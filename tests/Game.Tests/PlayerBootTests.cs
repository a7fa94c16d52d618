using aldetor;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class PlayerBootTests
    {
        // The start as Program runs it: the prefabs and scenes registered, the boot scene loaded.
        private static void start()
        {
            Player.Prefabs.Register();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Program.BootScene);
        }

        [Fact]
        public void AFreshStartBootsToTheLevelWhereTapsKillEnemiesForCreditsThatARestartKeeps()
        {
            GameRestart.FreshDataFolder();
            start();
            FrameLoop.RunUntil(() => ScreenController.MenuInstance != null && ScreenController.MenuInstance.CurrentScreen is DSGVOScreen);
            Player.Person.Do("tap AcceptButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);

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
            start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Assert.False(ScreenController.MenuInstance.CurrentScreen is DSGVOScreen);
            Assert.Equal(credits, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
