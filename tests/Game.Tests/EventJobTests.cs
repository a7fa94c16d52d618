using System;
using aldetor;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The event jobs as a person plays them in the Player (Player.Person): the reminder, the boss map of the
    // Supernova event (Config/Events), its boss fight in the eventBosses scene, its map chest and its event chest.
    public class EventJobTests
    {
        // A fresh start in the level, in the second dimension (events open there; the jump itself is
        // CombatJobTests' job), with the menu that pops up on its own closed.
        private static void startInDimension2()
        {
            PlayerBoot.FreshToLevel();
            TransactionDBManager.Instance.Statistics.progress.Dimension = 2;
            Player.Person.Do("wait 100");
            ScreenController.MenuInstance.ClearScreens();
        }

        private static void tap(params string[] lines)
        {
            foreach (string line in lines)
            {
                Player.Person.Do(line);
                Player.Person.Do("wait 5");
            }
        }

        private static bool showing<T>()
        {
            return ScreenController.MenuInstance != null && ScreenController.MenuInstance.GetComponentInChildren<T>() != null;
        }

        // From the HUD to the first boss of the map, as yourself; taps on the play field win the fight.
        private static void winFirstBoss()
        {
            tap("tap EliteBossButton", "tap Supernova", "tap MapEntry1", "tap FightButton", "tap AttackButton");
            FrameLoop.RunUntil(() => EventLevelContext.Instance != null && EnemyManager.Instance.GetAll().Count > 0);
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return PlayerBoot.Log().Contains("EventBossDestroyedTransaction_v5");
            }, 1000);
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && showing<BossMapV2Screen>(), 1500);
            Player.Person.Do("wait 100");
        }

        [Fact]
        public void TheEventReminderOpensTheEventScreenWhosePlayButtonOpensTheEliteBossSelection()
        {
            startInDimension2();
            tap("tap SupernovaNotification");
            Assert.IsType<EventNotificationScreen>(ScreenController.MenuInstance.CurrentScreen);
            tap("tap PlayButton");
            Assert.IsType<EliteBossSelectionScreen>(ScreenController.MenuInstance.CurrentScreen);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AWonBossFightPaysEPAndSpendsEnergyALostOneStoresTheDamageAndTheResetStartsTheMapAgain()
        {
            startInDimension2();
            float energy = TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(InventoryEnergy.EnergyTypes.EventEnergy, DateTime.UtcNow);
            winFirstBoss();
            Assert.Equal(2, TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress("event-supernova"));
            Assert.True(TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(InventoryEnergy.EnergyTypes.EventEnergy, DateTime.UtcNow) < energy);

            tap("tap ResetButton", "tap YesButton");
            Assert.Contains("ResetEventProgressTransaction", PlayerBoot.Log());
            Assert.Equal(1, TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress("event-supernova"));

            // Without taps the boss wins: giving up stores the damage done.
            tap("tap MapEntry1", "tap FightButton", "tap AttackButton");
            FrameLoop.RunUntil(() => showing<DeathWarningScreen>(), 3000);
            tap("wait 30", "tap GiveUpButton");
            Assert.Contains("EventBossDamageTransaction", PlayerBoot.Log());
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && showing<BossMapV2Screen>(), 1500);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheMapChestAfterTheFirstBossGivesItsKeys()
        {
            startInDimension2();
            winFirstBoss();
            int keys = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Supernova_Key);
            tap("tap MapEntry2");
            Assert.IsType<BossMapV2ChestInfoOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            tap("tap TakeButton");
            Assert.Contains("OpenEventMapChestTransaction", PlayerBoot.Log());
            Assert.Equal(keys + 3, WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Supernova_Key));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEventChestAsksForKeysWhenShortAndOpensForTheMapChestsKeys()
        {
            startInDimension2();
            tap("tap MineralShopButton", "tap SupernovaChest");
            Assert.IsType<NotEnoughKeysOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            ScreenController.MenuInstance.ClearScreens();

            winFirstBoss();
            tap("tap MapEntry2", "tap TakeButton");
            ScreenController.MenuInstance.ClearScreens();
            tap("tap MineralShopButton", "tap SupernovaChest");
            Assert.IsType<RegularEventChestScreen>(ScreenController.MenuInstance.CurrentScreen);
            tap("tap TakeButton");
            Assert.Contains("TakeEventRewardTransaction_v2", PlayerBoot.Log());
            Assert.Empty(Engine.Exceptions);
        }
    }
}
