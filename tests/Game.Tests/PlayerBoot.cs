using System;
using System.Collections.Generic;
using aldetor;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    // The Player's start for tests that drive its scenes through Player.Person.Do, as a person on standard input does.
    public static class PlayerBoot
    {
        // The start as Program runs it: the prefabs and scenes registered, the boot scene loaded.
        public static void Start()
        {
            Player.Program.Register();
            SceneManager.LoadScene(Player.Program.BootScene);
        }

        // Runs until the consent screen shows.
        public static void UntilConsent()
        {
            FrameLoop.RunUntil(() => ScreenController.MenuInstance != null && ScreenController.MenuInstance.CurrentScreen is DSGVOScreen);
        }

        // A first start on a fresh folder: consent accepted, run until the level has enemies.
        public static void FreshToLevel()
        {
            GameRestart.FreshDataFolder();
            Start();
            UntilConsent();
            Player.Person.Do("tap AcceptButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);
        }

        // The type names of the transaction log, oldest first.
        public static List<string> Log()
        {
            return TransactionManager.Instance.ReadTransactions(0).ConvertAll(t => t.GetType().Name);
        }
    }
}
