/*
 * Tests drive the game through the Player harness, tapping UI objects by name and then checking
 * wallet, ship, research-timer and hangar state. Each test first calls freshFolder, which drops
 * the singletons and the static canvas registry, then boots through consent into a running level.
 * Tests that need the backend open a BackendServer before boot, and dispose it when the test ends.
 * playUntil earns credits or sector progress by tapping the field, and gift credits dust and
 * crystals through a dev-message transaction. Every test ends by asserting that Engine.Exceptions
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using aldetor;
using aldetor.brabemex;
using aldetor.config;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;
using UnityEngine;
using Xunit;
using Person = Player.Person;

namespace Game.Tests
{
    // The jobs of the ship's menus as the Player runs them: ship upgrades, research, the mineral converter, the ability
    // slots and the hangar.
    public class UpgradeJobTests
    {
        // A new data folder, as a fresh install. GameRestart drops the singletons; the canvas registry (a static of
        // CanvasContext) is dropped here too, as a new process starts without it.
        private static void freshFolder()
        {
            // The registry is reached by reflection on a non-public static field named "context",
            // so renaming it makes GetField return null and the next call throw, and changing its
            // type makes the cast throw, failing setup for every test.
            GameRestart.FreshDataFolder();
            ((Dictionary<CanvasContextType, GameObject>)typeof(CanvasContext).GetField("context", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        // The first start through the Player's scenes: consent accepted, the level runs.
        private static void boot()
        {
            PlayerBoot.Start();
            PlayerBoot.UntilConsent();
            Person.Do("tap AcceptButton");
            // Both conditions must hold: the Level state alone can come before any enemy exists,
            // and later taps and menus expect a populated level.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && EnemyManager.Instance.GetAll().Count > 0);
        }

        // Taps the play field until the condition holds.
        private static void playUntil(Func<bool> _condition, int _maxFrames = 6000)
        {
            // The tap comes before the check on each frame, so even a condition that already holds
            // costs one touch; the frame cap goes to RunUntil unchanged.
            FrameLoop.RunUntil(() =>
            {
                Person.Do("touch 1");
                return _condition();
            }, _maxFrames);
        }

        // What an operator's dev message gives (GiveItems, GiveDiamonds), as BrabeMexDevMsgService applies it.
        private static void gift(int _dust, double _crystals)
        {
            DevMsgTransaction_v3 gift = new DevMsgTransaction_v3("research-gift", true);
            gift.AddItem(WalletManager.ConsumableItemType.Radogen_Dust, _dust);
            gift.AddCrystals(_crystals);
            // Asserting the result makes a refused gift fail here, not later at the dust or
            // crystal counts.
            Assert.True(TransactionDBManager.Instance.ApplyTransaction(gift));
        }

        private static double credits()
        {
            // Credits are read from the transaction store's inventory, while dust below comes from
            // the wallet manager.
            return TransactionDBManager.Instance.Inventory.Currencies.Credits;
        }

        private static int dust()
        {
            return WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Radogen_Dust);
        }

        [Fact]
        public void AnUpgradeCostsTheShownCreditsAndRaisesTheLevelAndIsRefusedWithTooFew()
        {
            freshFolder();
            boot();
            int level = ShipManager.Instance.GetLevel(ShipPropertyType.Missile);

            Person.Do("tap UpgradeButton");
            Person.Do("wait 30");
            Assert.IsType<UpgradeMenuScreen>(ScreenController.MenuInstance.CurrentScreen);
            // The price of one level above the current one; it is read before the screen is used
            // so both halves compare against the same number.
            double cost = ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Missile, 1);
            double before = credits();
            // A fresh install must start below one missile level, or the refusal below would check
            // nothing.
            Assert.True(before < cost);
            Person.Do("tap UpgradeButton 1");
            // Refusal leaves both the level and the credits exactly as before.
            Assert.Equal(level, ShipManager.Instance.GetLevel(ShipPropertyType.Missile));
            Assert.Equal(before, credits());

            Person.Do("back");
            playUntil(() => credits() >= cost);
            Person.Do("tap UpgradeButton");
            Person.Do("wait 30");
            UpgradePropertyEntryUI missile = ScreenController.MenuInstance.CurrentScreen.GetComponentInChildren<UpgradePropertyEntryUI>();
            // The entry's label must show the same formatted cost the manager charges.
            Assert.Equal(GameUtil.DoubleToFormatedString(cost, false), missile.CostLabel.text);
            before = credits();
            Person.Do("tap UpgradeButton 1");
            // The charge is exactly the shown cost, e.g. 120 credits before and a cost of 100
            // leave 20.
            Assert.Equal(before - cost, credits());
            Assert.Equal(level + 1, ShipManager.Instance.GetLevel(ShipPropertyType.Missile));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AResearchSpendsMineralsIsClaimedWhenDoneAndSpedUpWithCrystalsButNotByAnAd()
        {
            freshFolder();
            using BackendServer server = new BackendServer();
            boot();
            // Waits up to 30 seconds of wall time until the last server response is under 10
            // minutes old, so the gift and research run with the backend reachable.
            FrameLoop.RunUntil(() => BrabeMexService.Instance.LastServerResponse.TotalMinutes < 10, TimeSpan.FromSeconds(30));
            gift(100, 50);
            TechtreeEntryConfig mg = TechtreeManager.Instance.GetById("techtree-mg-damage");
            TechtreeEntryConfig missile = TechtreeManager.Instance.GetById("techtree-missile-damage");
            string category = mg.Category.ToString();

            Person.Do("tap ResearchButton");
            Assert.IsType<ResearchScreen>(ScreenController.MenuInstance.CurrentScreen);
            Person.Do("wait 1");
            Person.Do("tap MG_Damage");
            Person.Do("wait 1");
            Person.Do("tap UpgradeButton");
            // The gift gave 100 dust; 90 left means this research costs 10.
            Assert.Equal(90, dust());
            // Research timers are keyed by category string, and that key now holds the started
            // entry's id.
            Assert.Equal(mg.Id, TransactionDBManager.Instance.Statistics.timers.GetId(category));

            // Its 5 seconds run on the clock; then the claim button gives the level.
            for (int i = 0; i < 100 && TransactionDBManager.Instance.Statistics.timers.GetTimeLeft(category, DateTime.UtcNow).TotalSeconds > 0; i++)
            {
                // The timer is measured against DateTime.UtcNow, so frames alone never run it
                // down; 100 waits of 100 ms give it at most about 10 seconds.
                Thread.Sleep(100);
                Engine.Frame();
            }
            Person.Do("wait 1");
            Person.Do("tap ClaimButton");
            Assert.Equal(1, mg.GetLevel(TransactionDBManager.Instance.ShipData));
            // Claiming removes the category's timer entry, which frees the category for the next
            // research.
            Assert.False(TransactionDBManager.Instance.Statistics.timers.HasEntry(category));

            // 30 minutes: no ad to watch, so the watch button gives nothing; 13 crystals end it at once, also after a
            // confirmation left with back.
            Person.Do("back");
            Person.Do("tap Missile_Damage");
            Person.Do("tap UpgradeButton");
            // The second research also costs 10 dust, 90 to 80, and runs under the same category
            // key as the first.
            Assert.Equal(80, dust());
            Person.Do("tap WatchButton");
            Assert.True(TransactionDBManager.Instance.Statistics.timers.GetTimeLeft(category, DateTime.UtcNow).TotalMinutes > 29);
            Person.Do("tap SpeedUpButton");
            Person.Do("back");
            // Leaving the confirmation with back spends nothing: the gifted 50 crystals are
            // intact.
            Assert.Equal(50, WalletManager.Instance.Crystals);
            Person.Do("tap Missile_Damage");
            Person.Do("tap SpeedUpButton");
            Person.Do("tap SpeedUpButton");
            // The first tap opens the confirmation and the second accepts it: 50 − 37 = 13
            // crystals.
            Assert.Equal(37, WalletManager.Instance.Crystals);
            FrameLoop.RunUntil(() =>
            {
                // A reward screen may cover the menu after the speed-up; tapping its ClickCatcher
                // dismisses it so the level can be read, within 600 frames.
                if (UnityEngine.Object.FindObjectOfType<PremiumRewardScreen>() != null)
                {
                    Person.Do("tap ClickCatcher");
                }
                return missile.GetLevel(TransactionDBManager.Instance.ShipData) == 1;
            }, 600);
            Assert.False(TransactionDBManager.Instance.Statistics.timers.HasEntry(category));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheMineralConverterMakesOneShardOfFifteenDustAndAllItCan()
        {
            freshFolder();
            boot();
            gift(100, 0);
            Person.Do("tap ResearchButton");
            Person.Do("tap ResourceConverterButton");
            Assert.IsType<ResourceConverterScreen>(ScreenController.MenuInstance.CurrentScreen);

            Person.Do("tap RadogenDust");
            Person.Do("tap CombineOneButton");
            // One conversion takes 15 dust: 100 − 15 = 85, giving the first shard.
            Assert.Equal(85, dust());
            Assert.Equal(1, WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Radogen_Shard));

            // The conversion plays before the buttons take the next tap.
            Person.Do("wait 100");
            Person.Do("tap CombineAllButton");
            Assert.IsType<ResourceConverterConfirmOverlay>(ScreenController.MenuInstance.CurrentOverlay);
            Person.Do("tap YesButton");
            // All that 85 dust can make is 5 shards (75 dust), leaving 10; with the first, 6
            // shards.
            Assert.Equal(10, dust());
            Assert.Equal(6, WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Radogen_Shard));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnUnlockedAbilityIsMarkedSeenAndPutIntoTheChosenSlot()
        {
            freshFolder();
            boot();
            // The boss of sector 5 unlocks the bomb, which goes into the first free slot.
            playUntil(() => GameProgressManager.Instance.HighestSector > 5, 12000);
            PlayerShipAbilityConfig bomb = AbilityManager.Instance.GetAbilityInSlot(0);
            Assert.NotNull(bomb);
            // The ability is unlocked and slotted but not yet marked seen until its entry is
            // tapped in the menu.
            Assert.False(ShipManager.Instance.HasSeenAbility(bomb.Id));

            Person.Do("tap AbilityMenuButton");
            Assert.IsType<AbilityMenuScreen>(ScreenController.MenuInstance.CurrentScreen);
            // Every ability of the data has its object, so the menu lists them all.
            Assert.Equal(Resources.LoadAll<PlayerShipAbilityConfig>("Config/Abilities").Length, UnityEngine.Object.FindObjectsOfType<AbilityInfoUI>().Length);
            Person.Do("tap Ability 1");
            Assert.True(ShipManager.Instance.HasSeenAbility(bomb.Id));
            Assert.IsType<SelectSlotScreen>(ScreenController.MenuInstance.CurrentOverlay);
            Person.Do("tap Slot2");
            // Choosing another slot moves the ability rather than copying it: slot index 0 is
            // emptied and index 1, shown as Slot2, holds it.
            Assert.Null(AbilityManager.Instance.GetAbilityInSlot(0));
            Assert.Equal(bomb.Id, AbilityManager.Instance.GetAbilityInSlot(1).Id);
            // The assignment is also written to the ship data's tech list under the same slot
            // index.
            Assert.Equal(bomb.Id, TransactionDBManager.Instance.ShipData.techs.GetAssignedTech(1));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheHangarOpensFromSectorTwoWhereAPartAndAColourAreChosenAndKeptBackInTheLevel()
        {
            freshFolder();
            using BackendServer server = new BackendServer();
            boot();
            Person.Do("tap SettingsButton");
            Person.Do("tap HangarButton");
            // Before sector 2 the hangar button opens only the locked overlay; OK and the click
            // catcher close it and return to the level.
            Assert.IsType<HangarLockedScreen>(ScreenController.MenuInstance.CurrentOverlay);
            Person.Do("tap OKButton");
            Person.Do("tap ClickCatcher");

            // Waits for sector 2 and for the level to be back in its enemy phase, so the settings
            // menu can be opened again.
            playUntil(() => GameProgressManager.Instance.HighestSector >= 2 && LevelContext.Instance.State == LevelContext.ContextState.LevelEnemies);
            Person.Do("tap SettingsButton");
            Person.Do("tap HangarButton");
            // Entering the hangar is a lifecycle change; the wait also covers the part entries
            // being built.
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Hangar && UnityEngine.Object.FindObjectOfType<ShipPartEntryUI>() != null);
            Person.Do("wait 2");
            // Reaching sector 2 makes a new wing available, flagged as unseen until its entry is
            // chosen.
            Assert.True(ShipPartManager.Instance.HasNewPart(ShipPartType.Wing));

            // The wing list: the standard wings, then the falcon wings; the colours: black, then blue. Blue, black and
            // blue again make one merged log entry, which the server's acknowledgement must count as three.
            Person.Do("tap ShipPart 2");
            Person.Do("tap ShipColor 2");
            Person.Do("wait 1");
            Person.Do("tap ShipColor 1");
            Person.Do("wait 1");
            Person.Do("tap ShipColor 2");
            Assert.Equal("Wing_Falcon", ShipManager.Instance.GetAssignedShipPart(ShipPartType.Wing));
            Assert.Equal(ShipColorStyle.Blue, ShipManager.Instance.GetAssignedColorStyle(ShipPartType.Wing));
            Assert.True(ShipManager.Instance.HasSeenShipPart("Wing_Falcon", 0));
            // Selecting the falcon wing marks it seen under index 0, which clears the wing's
            // new-part flag.
            Assert.False(ShipPartManager.Instance.HasNewPart(ShipPartType.Wing));

            Person.Do("tap AcceptButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && LevelContext.Instance != null);
            // The part and colour persist through the hangar's exit back into the level.
            Assert.Equal("Wing_Falcon", ShipManager.Instance.GetAssignedShipPart(ShipPartType.Wing));
            Assert.Equal(ShipColorStyle.Blue, ShipManager.Instance.GetAssignedColorStyle(ShipPartType.Wing));
            // Waits for the backend to take the logged changes, including the three colour taps
            // merged into one entry.
            server.WaitForSync();
            Assert.Empty(Engine.Exceptions);
        }
    }
}
