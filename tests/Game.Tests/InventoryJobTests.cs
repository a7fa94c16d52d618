/*
 * Drives the inventory features end to end through Player.Person commands. Each test boots a new
 * game in its own data folder with startFresh, taps through screens by object name, and then
 * checks the transaction database, the wallet, the boost manager or the visible UI. Items reach
 * the wallet through give, which applies a developer-message transaction directly, so a test
 * starts with exactly the items it needs. Taps here send no wait frames, so tests advance the
 * engine themselves with Engine.RunFrames or FrameLoop before reading UI state. Each test asserts
 * that the engine recorded no exceptions.
 */
using System;
using System.Linq;
using aldetor;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Item = aldetor.WalletManager.ConsumableItemType;

namespace Game.Tests
{
    // The inventory jobs as a person plays them in the Player: items from the inventory, free crystals by ad, the
    // wheel of fortune, the daily raffle and the achievements.
    public class InventoryJobTests
    {
        // A fresh game as Program starts it (after the setup, if any), consent given, in the level.
        private static void startFresh(Action setup = null)
        {
            // The new data folder and restart come first, so no save from an earlier test reaches
            // this boot; the setup runs after that and before PlayerBoot.Start, so it can prepare
            // state the game sees while booting.
            GameRestart.FreshDataFolder();
            setup?.Invoke();
            PlayerBoot.Start();
            PlayerBoot.UntilConsent();
            // The new folder holds no accepted consent, so the consent screen must be accepted
            // before the level can load.
            tap("AcceptButton");
            // Waiting for enemies as well as the Level state makes sure the play field is filled
            // before any test taps it.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);
        }

        private static void tap(string name)
        {
            // Sends exactly one tap and no wait frames, unlike the helper in EventJobTests; a test
            // that needs the UI to react first runs frames itself.
            Player.Person.Do("tap " + name);
        }

        // Items as a dev message from the operator brings them.
        private static void give(Item item, int amount)
        {
            // Applying the transaction straight to the database skips any delivery path; the
            // assert stops the test at once if the database rejects the message.
            DevMsgTransaction_v3 message = new DevMsgTransaction_v3("test-" + item, true);
            message.AddItem(item, amount);
            Assert.True(TransactionDBManager.Instance.ApplyTransaction(message));
        }

        private static int count(Item item)
        {
            return WalletManager.Instance.GetItemCount(item);
        }

        // The button of that name that a person sees: the last active one, as `tap` picks it.
        private static Button button(string name)
        {
            // When no button has that name, Last throws, which fails the test at the lookup
            // instead of at a later assert.
            return UnityEngine.Object.FindObjectsOfType<Button>().Last(b => b.gameObject.name == name);
        }

        // Taps the reward screen away (each tap skips or closes one effect).
        private static void closeRewards()
        {
            // Each pass checks for the reward screen first and taps ClickCatcher only while it is
            // still there, so a screen already gone costs no tap; if it is still open after 600
            // frames, RunUntil's assert fails.
            FrameLoop.RunUntil(() =>
            {
                if (UnityEngine.Object.FindObjectOfType<PremiumRewardScreen>() == null)
                {
                    return true;
                }
                tap("ClickCatcher");
                return false;
            }, 600);
        }

        [Fact]
        public void TheDailyRaffleGivesTheRewardOfTheDayOnce()
        {
            startFresh();
            tap("DailyRaffleNotification");
            Assert.IsType<DailyRaffleScreen>(ScreenController.MenuInstance.CurrentScreen);
            // The take is followed by closeRewards, so the wallet and the raffle statistics are
            // read only after the reward screens are gone.
            tap("TakeButton");
            closeRewards();
            // Day 1 of the raffle (Config/DailyRaffle): a time warp; the screen closes.
            Assert.Equal(1, count(Item.TimeWarp_4h));
            Assert.Equal(1, TransactionDBManager.Instance.Statistics.dailyRaffle.RewardsTaken);
            Assert.Null(ScreenController.MenuInstance.CurrentScreen);

            // The same day, from the game menu: the take button is off.
            tap("SettingsButton");
            tap("DailyRaffleButton");
            Assert.IsType<DailyRaffleScreen>(ScreenController.MenuInstance.CurrentOverlay);
            // The button is looked up only after the overlay has opened; an inactive take button
            // together with the unchanged time warp count shows the second take of the day is
            // refused.
            Assert.False(button("TakeButton").interactable);
            Assert.Equal(1, count(Item.TimeWarp_4h));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ATimeWarpGivesFourHoursOfProgressInTheTimeWarpScene()
        {
            startFresh();
            give(Item.TimeWarp_4h, 1);
            tap("InventoryButton");
            // UseTimeWarp opens a confirm overlay, and tapping the item's own entry there confirms
            // it and switches the lifecycle to the TimeWarp state.
            tap("UseTimeWarp");
            Assert.IsType<InventoryConfirmTimeWarpOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            tap("TimeWarp_4h");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.TimeWarp && UnityEngine.Object.FindObjectOfType<IdleRewardScreen>() != null);
            // The take tap is sent every frame until the lifecycle is back in Level, so the test
            // does not depend on the frame the button starts to react; 600 frames is the limit.
            FrameLoop.RunUntil(() =>
            {
                tap("TakeButton");
                return Lifecycle.Instance.State == Lifecycle.LifecycleState.Level;
            }, 600);

            Assert.Equal(0, count(Item.TimeWarp_4h));
            // A sector above 1 and credits above 0 show the warp simulated play, and the offline
            // progression transaction in the log shows how it was paid.
            Assert.True(TransactionDBManager.Instance.Statistics.progress.CurrentSector > 1);
            Assert.True(TransactionDBManager.Instance.Inventory.Currencies.Credits > 0);
            Assert.Contains(TransactionManager.Instance.ReadTransactions(0), t => t is OfflineProgressionTransaction_v2);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void DoubleCreditsAndDoubleDamageItemsRunAndShowInTheActiveItems()
        {
            startFresh();
            give(Item.Credits_x2_20min, 1);
            give(Item.MG_Damage_x2_20min, 1);
            tap("InventoryButton");
            // Each item needs its own trip through the inventory: the inventory is opened again
            // before the second item is used.
            tap("UseDoubleCredits");
            tap("Credits_x2_20min");
            tap("InventoryButton");
            tap("UseDoubleDamage");
            tap("MG_Damage_x2_20min");
            // Two frames let both boosts start and the active items bar build its icons before the
            // checks.
            Engine.RunFrames(2);

            Assert.Equal(0, count(Item.Credits_x2_20min));
            Assert.Equal(0, count(Item.MG_Damage_x2_20min));
            Assert.True(BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.Credits_x2) > 0);
            Assert.True(BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.MGDamage_x2) > 0);
            TemporaryBoostIconUI[] icons = UnityEngine.Object.FindObjectOfType<ActiveItemsUI>().GetComponentsInChildren<TemporaryBoostIconUI>();
            // Icons are sorted by boost type before comparing, so the layout order of the bar does
            // not matter; the expected array has to be in that same sorted order.
            Assert.Equal(new[] { BoostManager.TemporaryBoostType.Credits_x2, BoostManager.TemporaryBoostType.MGDamage_x2 }, icons.Select(i => i.BoostType).OrderBy(t => t));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AHyperDriveKillsFastWhileItLasts()
        {
            startFresh();
            give(Item.HyperDrive_30sec, 1);
            // The kill counter is read before the drive starts, so the later comparison counts
            // only kills made from here on.
            ulong kills = TransactionDBManager.Instance.Statistics.kills.enemies;
            tap("InventoryButton");
            tap("UseHyperDrive");
            tap("HyperDrive_30sec");
            Assert.Equal(0, count(Item.HyperDrive_30sec));
            // The drive must turn on within 60 frames and off again within 3000; its icon must be
            // in the active items bar while it runs and gone afterwards.
            FrameLoop.RunUntil(() => HyperDriveContext.Instance.Active, 60);
            Assert.NotEmpty(UnityEngine.Object.FindObjectOfType<ActiveItemsUI>().GetComponentsInChildren<TemporaryBoostIconUI>());
            FrameLoop.RunUntil(() => !HyperDriveContext.Instance.Active, 3000);
            Assert.True(TransactionDBManager.Instance.Statistics.kills.enemies > kills);
            Assert.Empty(UnityEngine.Object.FindObjectOfType<ActiveItemsUI>().GetComponentsInChildren<TemporaryBoostIconUI>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ABountyRushRushesToTheNextBossWhichTakesOneRush()
        {
            startFresh();
            give(Item.BountyRush_x5, 1);
            tap("InventoryButton");
            tap("UseBountyRush");
            tap("BountyRush_x5");
            Assert.Equal(0, count(Item.BountyRush_x5));
            // One x5 item sets five rushes at once; the count drops by one only when a rush is
            // used up.
            Assert.Equal(5, BountyRushContext.Instance.RushCount);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<BountyRushIconUI>());
            // It rushes to the boss of sector 5; the ship falls there and the person gives up: one rush is used.
            FrameLoop.RunUntil(() =>
            {
                if (UnityEngine.Object.FindObjectOfType<DeathWarningScreen>() != null)
                {
                    tap("GiveUpButton");
                }
                // 6000 frames are allowed because the rush crosses several sectors before the boss
                // fight ends it.
                return BountyRushContext.Instance.RushCount < 5;
            }, 6000);
            Assert.Equal(5, TransactionDBManager.Instance.Statistics.progress.CurrentSector);
            // Every sector on the way is settled once: its enemies are counted once.
            Assert.Equal((ulong)Enumerable.Range(1, 5).Sum(s => aldetor.balancing.SectorBalancing.Instance.GetEnemyCountForSector(s)), TransactionDBManager.Instance.Statistics.kills.enemies);
            Assert.Contains(TransactionManager.Instance.ReadTransactions(0), t => t is ReduceBountyRushTransaction);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WithoutAnAdTheWatchButtonsAndFreeCrystalsGrantNothing()
        {
            startFresh();
            // No ad: no free crystal notification.
            Assert.False(UnityEngine.Object.FindObjectOfType<NotificationsPanelUI>().NotificationActive(NotificationsPanelUI.NotificationType.FreeCrystalNotification));
            tap("InventoryButton");
            // One frame lets the inventory screen refresh its watch buttons before their
            // interactable state is read.
            Engine.RunFrames(1);
            Assert.False(button("WatchDoubleCredits").interactable);
            // Tapped anyway: the ad cannot show, nothing is granted.
            tap("WatchDoubleCredits");
            tap("WatchDoubleDamage");
            Assert.Equal(0, BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.Credits_x2));
            Assert.Equal(0, BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.MGDamage_x2));
            Assert.Equal(0, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFreeCrystalAdClosedEarlyGrantsNothing()
        {
            // An ad is ready; the ad package (Config/Global) offers three gifts a day from sector 1.
            startFresh(() => IronSource.Agent.StandInSetAdAvailable(true));
            // The finally block turns the ad off again even when an assertion fails, so an
            // available ad does not carry over into later tests.
            try
            {
                tap("FreeCrystalNotification");
                Assert.IsType<FreeCrystalScreen>(ScreenController.MenuInstance.CurrentScreen);
                Engine.RunFrames(1);
                tap("WatchFreeCrystals");
                // The placement being shown must be FreeCrystals, which proves the screen's watch
                // button asked for that ad.
                Assert.Equal("FreeCrystals", IronSource.Agent.StandInShowingPlacement);
                // Finishing the ad with false ends it early; the frame after it lets the game
                // handle that result before the screen is closed.
                IronSource.Agent.StandInFinishAd(false);
                Engine.RunFrames(1);
                tap("CloseButton");
                Assert.Null(ScreenController.MenuInstance.CurrentScreen);
                Assert.Equal(0, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
                Assert.Empty(Engine.Exceptions);
            }
            finally
            {
                IronSource.Agent.StandInSetAdAvailable(false);
            }
        }

        [Fact]
        public void TheWheelSpinsFreeOnceADayThenForItsItemCost()
        {
            startFresh();
            tap("SettingsButton");
            tap("WheelOfFortuneButton");
            // The first spin of the day is free; the test waits up to 600 frames for the reward
            // screen to appear.
            tap("SpinButton");
            FrameLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<PremiumRewardScreen>() != null, 600);
            closeRewards();
            // The wheel named DefaultWOF stores today's date as its last use; both sides of the
            // check use local time through DateTime.Now.
            Assert.Equal(DateTime.Now.Date, TransactionDBManager.Instance.Statistics.wheelOfFortune.Get("DefaultWOF").lastUsed.Date);

            // No second free spin today, and no friend token to pay with.
            Engine.RunFrames(1);
            Assert.False(button("SpinButton").interactable);

            give(Item.Friend_Token, 1);
            WheelOfFortuneScreen wheel = (WheelOfFortuneScreen)ScreenController.MenuInstance.CurrentScreen;
            // After the friend token arrives, the button is checked only once the wheel UI has
            // reached Stopped, so a wheel still turning cannot make the check fail.
            FrameLoop.RunUntil(() => wheel.Wheel.State == WheelUI.WheelUIState.Stopped, 300);
            Assert.True(button("SpinButton").interactable);
            tap("SpinButton");
            // The paid spin takes the token at the tap itself, before its reward screen appears.
            Assert.Equal(0, count(Item.Friend_Token));
            FrameLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<PremiumRewardScreen>() != null, 600);
            closeRewards();
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnUnlockedAchievementIsMarkedAndItsCrystalsTaken()
        {
            startFresh();
            // Kills until the first rank of "Destroy enemy ships" (10): the notice shows and marks it seen.
            FrameLoop.RunUntil(() =>
            {
                // Each pass taps the play field once; up to 3000 frames are allowed for the tenth
                // kill and its notice.
                Player.Person.Do("touch 1");
                return UnityEngine.Object.FindObjectOfType<AchievementUnlockedScreen>() != null;
            }, 3000);
            // The notice must store seen rank 1 within 10 frames of appearing.
            FrameLoop.RunUntil(() => TransactionDBManager.Instance.Statistics.achievements.GetSeenRank("achievement-enemies-killed") == 1, 10);

            tap("SettingsButton");
            tap("AchievementsButton");
            Assert.IsType<AchievementScreen>(ScreenController.MenuInstance.CurrentScreen);
            // The first row is that achievement, ready to take; the second (bosses) is not reached.
            AchievementEntryUI[] rows = ScreenController.MenuInstance.CurrentScreen.GetComponentsInChildren<AchievementEntryUI>();
            Assert.True(rows[0].TakeButton.Button.interactable);
            Assert.False(rows[1].TakeButton.Button.interactable);
            Player.Person.Do("tap TakeButton 1");
            // The take pays 5 crystals and stores taken rank 1; the seen rank came from the
            // notice, the taken rank comes only from this tap.
            Assert.Equal(5, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Equal(1, TransactionDBManager.Instance.Statistics.achievements.GetTakenRank("achievement-enemies-killed"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
