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
    // Supernova event (Config/Events), its boss fight in the eventBosses scene (also with a friend's ship), its map chest,
    // its event chest and its EP screen; the boss list of the Dark Moon event and its chest screen (HalloweenScreen); the
    // boss chain of the Christmas event with its chest and EP screens.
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

        // Taps to a fight (as yourself, unless a friend's entry is tapped on the way); taps on the play field win it, and
        // the level comes back with the event's screen T.
        private static void win<T>(params string[] _taps)
        {
            tap(_taps);
            FrameLoop.RunUntil(() => EventLevelContext.Instance != null && EnemyManager.Instance.GetAll().Count > 0);
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return PlayerBoot.Log().Contains("EventBossDestroyedTransaction_v5");
            }, 1000);
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && showing<T>(), 1500);
            Player.Person.Do("wait 100");
        }

        // From the HUD to the first boss of the map, as yourself.
        private static void winFirstBoss()
        {
            win<BossMapV2Screen>("tap EliteBossButton", "tap Supernova", "tap MapEntry1", "tap FightButton", "tap AttackButton");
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

            // After the reset an entry's tap opens one overlay.
            tap("tap MapEntry1");
            Assert.Single(ScreenController.MenuInstance.GetComponentsInChildren<BossMapV2BossInfoOverlay>());

            // Without taps the boss wins: giving up stores the damage done.
            tap("tap FightButton", "tap AttackButton");
            FrameLoop.RunUntil(() => showing<DeathWarningScreen>(), 3000);
            tap("wait 30", "tap GiveUpButton");
            Assert.Contains("EventBossDamageTransaction", PlayerBoot.Log());
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && showing<BossMapV2Screen>(), 1500);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheBossMapsEPButtonOpensTheEventsEPScreenWhoseButtonLinksToTheShop()
        {
            startInDimension2();
            tap("tap EliteBossButton", "tap Supernova", "tap EPScreenButton");
            Assert.IsType<RegularEventEPScreen>(ScreenController.MenuInstance.CurrentOverlay);
            tap("tap EPButton");
            Assert.IsType<PromoScreen>(ScreenController.MenuInstance.CurrentScreen);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFightWithAFriendsShipRecordsTheFriendWhoseShipIsThenUsedUpForTheDay()
        {
            using BackendServer server = new BackendServer();
            string friend = server.Backend.Accounts.Register().UserId;
            startInDimension2();
            TransactionDBManager.Instance.Inventory.friends.AcceptIncomingInvite(friend);
            tap("tap EliteBossButton", "tap Supernova", "tap MapEntry1", "tap FightButton");
            FrameLoop.RunUntil(() => UserInfoManager.Instance.GetUserInfo(friend) != null);
            win<BossMapV2Screen>("wait 5", "tap FriendButton", "tap AttackButton");
            Assert.Equal(1, TransactionDBManager.Instance.Inventory.friends.friendsCounter.GetCount("useship_" + friend, DateTime.Now));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ABossListWinPaysTheKeysThatTakeTheFirstRewardOfTheDarkMoonChestScreen()
        {
            startInDimension2();
            win<RegularEventBossScreen>("tap EliteBossButton", "tap DarkMoon", "tap AttackButton", "tap AttackButton");
            Assert.Equal(2, TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress("event-darkmoon"));
            ScreenController.MenuInstance.ClearScreens();
            tap("tap MineralShopButton", "tap DarkMoonChest");
            Assert.IsType<HalloweenScreen>(ScreenController.MenuInstance.CurrentScreen);
            tap("tap TakeButton");
            Assert.Contains("TakeEventRewardTransaction", PlayerBoot.Log());
            Assert.Equal(1, TransactionDBManager.Instance.Statistics.events.GetTakenReward("event-darkmoon"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheChristmasBossChainsWinPaysTheGiftsThatItsChestScreenTakesAndItsEPScreenOpens()
        {
            startInDimension2();
            win<ChristmasEventBossScreen>("tap EliteBossButton", "tap Christmas", "tap AttackButton", "tap AttackButton");
            Assert.Equal(2, TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress("event-christmas"));
            tap("tap ProgressButton");
            // The win paid the first tier (5 gifts) with its EP, so the EP screen shows the next one from zero.
            ChristmasEventEPScreen ep = Assert.IsType<ChristmasEventEPScreen>(ScreenController.MenuInstance.CurrentOverlay);
            Assert.Equal("Reward: 60", ep.RewardAmount.text);
            Assert.Equal("EP: 0/300", ep.XPText.text);
            ScreenController.MenuInstance.ClearScreens();
            tap("tap MineralShopButton", "tap ChristmasChest");
            Assert.IsType<ChristmasEventScreen>(ScreenController.MenuInstance.CurrentScreen);
            tap("tap TakeButton");
            Assert.Contains("TakeEventRewardTransaction_v2", PlayerBoot.Log());
            Assert.Equal(1, TransactionDBManager.Instance.Statistics.events.GetTakenReward("event-christmas"));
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
            // The reward closed, the chest overlay closes; then an entry's tap opens one overlay.
            tap("wait 100", "tap ClickCatcher", "wait 200", "tap MapEntry3");
            Assert.Single(ScreenController.MenuInstance.GetComponentsInChildren<BossMapV2BossInfoOverlay>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEventChestAsksForKeysWhenShortAndOpensForTheMapChestsKeys()
        {
            startInDimension2();
            tap("tap MineralShopButton", "tap SupernovaChest");
            Assert.IsType<NotEnoughKeysOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            ScreenController.MenuInstance.ClearScreens();
            // On the shop's next visit the chest's tap opens one overlay, which closes.
            tap("tap MineralShopButton", "tap SupernovaChest");
            Assert.Single(ScreenController.MenuInstance.GetComponentsInChildren<NotEnoughKeysOverlay>());
            tap("tap CloseButton");
            Assert.Null(ScreenController.MenuInstance.CurrentOverlay);
            ScreenController.MenuInstance.ClearScreens();

            winFirstBoss();
            tap("tap MapEntry2", "tap TakeButton");
            ScreenController.MenuInstance.ClearScreens();
            tap("tap MineralShopButton", "tap SupernovaChest");
            Assert.IsType<RegularEventChestScreen>(ScreenController.MenuInstance.CurrentScreen);
            tap("tap TakeButton");
            Assert.Contains("TakeEventRewardTransaction_v2", PlayerBoot.Log());
            // A tap flies the rewards of the chest to the HUD and closes their FX.
            tap("wait 100", "tap ClickCatcher", "wait 200");
            Assert.IsNotType<MultiRewardFX>(ScreenController.MenuInstance.CurrentOverlay);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
