/*
 * Plays the app's lifecycle through Player.Person commands and checks the outcome in the
 * transaction log from PlayerBoot.Log, the lifecycle state and the open screens. Tests start from
 * GameRestart.FreshDataFolder or PlayerBoot.FreshToLevel; the restart tests then call
 * GameRestart.Restart, which keeps the data folder, so the second boot reads what the first one
 * saved. The log order is asserted at both ends: its first entries after a new install, its last
 * two after a suspend or an exit. Private lifecycle state is set by reflection where the wall
 * clock would otherwise make the test wait.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using aldetor;
using aldetor.config;
using aldetor.savegame;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.ui;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The lifecycle jobs as a person plays them on the Player: consent, first start, restart, back button
    // and exit, suspend and resume, legacy save files.
    public class LifecycleJobTests
    {
        /// <summary>
        /// Reads the menu layer only; the exit dialog opened from the level sits on the UI FX
        /// overlay, so that test reads the overlay controller instead.
        /// </summary>
        private static IScreen menuScreen()
        {
            return ScreenController.MenuInstance.CurrentScreen;
        }

        [Fact]
        public void DecliningOrClosingTheConsentBringsTheChoiceBackAndAcceptingBootsAfterTheInitTransaction()
        {
            GameRestart.FreshDataFolder();
            PlayerBoot.Start();
            PlayerBoot.UntilConsent();
            // The policy opens the privacy address that the options' privacy button opens; the choice stays.
            Application.OpenedURLs.Clear();
            Player.Person.Do("tap PolicyButton");
            Assert.Equal(new[] { "https://www.iubenda.com/privacy-policy/8037777" }, Application.OpenedURLs);
            Assert.IsType<DSGVOScreen>(menuScreen());

            // Denying opens the declined screen, and its back button returns to the choice; the
            // log check at the end shows denying wrote no transaction between init and acceptance.
            Player.Person.Do("tap DenyButton");
            Assert.IsType<DSGVODeclinedScreen>(menuScreen());
            Player.Person.Do("tap BackButton");
            Assert.IsType<DSGVOScreen>(menuScreen());

            // Close (the back key) asks whether to leave; cancel brings the choice back.
            Player.Person.Do("back");
            Assert.IsType<ExitGameScreen>(menuScreen());
            Player.Person.Do("tap NoButton");
            Assert.IsType<DSGVOScreen>(menuScreen());
            Assert.False(Engine.QuitRequested);

            Player.Person.Do("tap AcceptButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Assert.True(TransactionDBManager.Instance.Statistics.meta.DSVGOAccepted);
            List<string> log = PlayerBoot.Log();
            // The init transaction is the first entry and the acceptance the second, so the
            // install is recorded before the consent and nothing comes between them.
            Assert.Equal(new[] { "InitGameTransaction_v3", "AcceptDSGVOTransaction" }, log.GetRange(0, 2));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFirstStartGivesTheStartingShipAndProgressAndRecordsTheSession()
        {
            // The advertising id is set only around the boot, so the ad id tracking transaction
            // comes from this start and later tests run without an id.
            Application.StandInAdvertisingId = "test-ad-id";
            PlayerBoot.FreshToLevel();
            Application.StandInAdvertisingId = null;

            Statistics.Progress progress = TransactionDBManager.Instance.Statistics.progress;
            Assert.Equal(1, progress.CurrentSector);
            Assert.Equal(1, progress.Dimension);
            ShipData ship = TransactionDBManager.Instance.ShipData;
            Assert.Equal(1, ship.upgrades.GetLevel(ShipPropertyType.Missile));
            Assert.Equal(1, ship.upgrades.GetLevel(ShipPropertyType.Hull));
            Assert.Equal(1, ship.upgrades.GetLevel(ShipPropertyType.Abilities));
            Assert.Equal(3, TransactionDBManager.Instance.Inventory.Consumables.GetItemCount(WalletManager.ConsumableItemType.RepairKit));
            Assert.Contains("SessionTransaction", PlayerBoot.Log());
            Assert.Contains("TrackAdIdTransaction", PlayerBoot.Log());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ARestartLoadsTheWalletUpgradesAndSectorWithoutAskingForConsent()
        {
            PlayerBoot.FreshToLevel();
            // The run is played on to sector 2 first so there is progress to save and, as the
            // asserted missile level 2 shows, enough to pay for one upgrade.
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return TransactionDBManager.Instance.Statistics.progress.CurrentSector >= 2;
            });
            Player.Person.Do("tap UpgradeButton");
            // This tap raises the missile from level 1 to 2, as asserted below.
            Player.Person.Do("tap UpgradeButton 1");
            Player.Person.Do("back");
            // Credits, missile level and sector are read after the menu is closed, so the
            // restarted game has to reproduce exactly these values.
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;
            int missile = TransactionDBManager.Instance.ShipData.upgrades.GetLevel(ShipPropertyType.Missile);
            int sector = TransactionDBManager.Instance.Statistics.progress.CurrentSector;
            Assert.Equal(2, missile);

            // Restart drops every singleton but keeps the data folder, so the saved acceptance
            // lets the second boot reach Level without the consent screen.
            GameRestart.Restart();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Assert.False(menuScreen() is DSGVOScreen);
            Assert.Equal(credits, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.Equal(missile, TransactionDBManager.Instance.ShipData.upgrades.GetLevel(ShipPropertyType.Missile));
            Assert.Equal(sector, TransactionDBManager.Instance.Statistics.progress.CurrentSector);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void BackClosesTheOpenScreenElseAsksToExitWithTimeStoppedAndExitSuspendsAndQuits()
        {
            PlayerBoot.FreshToLevel();

            // A screen open: back closes it through its own handler.
            Player.Person.Do("tap UpgradeButton");
            Assert.IsType<UpgradeMenuScreen>(menuScreen());
            Player.Person.Do("back");
            Assert.Null(menuScreen());

            // No screen open: the exit dialog, game time stopped; cancel sets it back to 1.
            Player.Person.Do("back");
            // The exit dialog from the level opens on the UI FX overlay controller, not the menu,
            // so it is looked up there.
            Assert.IsType<ExitGameScreen>(ScreenController.UiFxOverlayInstance.CurrentScreen);
            Assert.Equal(0f, TimeManager.Instance.TimeFactor);
            Player.Person.Do("tap NoButton");
            Assert.Null(ScreenController.UiFxOverlayInstance.CurrentScreen);
            Assert.Equal(1f, TimeManager.Instance.TimeFactor);
            Assert.False(Engine.QuitRequested);

            // Exit: the suspend and the session end are recorded, and the game quits.
            Player.Person.Do("back");
            Player.Person.Do("tap YesButton");
            Assert.True(Engine.QuitRequested);
            List<string> log = PlayerBoot.Log();
            // The last two entries, suspend and then session end, show the exit writes both before
            // the quit.
            Assert.Equal(new[] { "SuspendTransaction_v2", "SessionTransaction" }, log.GetRange(log.Count - 2, 2));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ResumingAfterTheIdleThresholdShowsTheIdleRewardWhoseCreditsTakingItGivesInTheLevel()
        {
            PlayerBoot.FreshToLevel();
            // Played on to the sector that unlocks the offline reward.
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                // Up to 6000 frames are allowed to reach the unlock sector read from GlobalConfig.
                return TransactionDBManager.Instance.Statistics.progress.HighestSector >= GlobalConfig.Instance.OfflineProgression.UnlockSector;
            }, 6000);

            // Pause writes the same two closing transactions as the exit but leaves the lifecycle
            // in Suspended instead of quitting.
            Player.Person.Do("pause");
            Assert.Equal(Lifecycle.LifecycleState.Suspended, Lifecycle.Instance.State);
            List<string> log = PlayerBoot.Log();
            Assert.Equal(new[] { "SuspendTransaction_v2", "SessionTransaction" }, log.GetRange(log.Count - 2, 2));

            // An hour away. The game reads the wall clock (`resume 3600` on standard input sleeps that long), so the
            // test dates the suspend back instead: the time Lifecycle measures the threshold from, and the one the
            // suspend transaction recorded.
            System.DateTime away = System.DateTime.UtcNow.AddHours(-1);
            // Reflection reaches the private suspendTime field; using the same instant for it and
            // for LastIdleReward keeps both clocks an hour back.
            typeof(Lifecycle).GetField("suspendTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Lifecycle.Instance, new CheatPreventingTimestamp(away));
            TransactionDBManager.Instance.Statistics.progress.LastIdleReward = away;
            Player.Person.Do("resume");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.IdleReward && Object.FindObjectOfType<IdleRewardScreen>() != null);
            IdleRewardScreen screen = Object.FindObjectOfType<IdleRewardScreen>();
            string shown = null;
            // The credits label starts at the formatted zero; after it changes, 60 more wait
            // frames pass before the text is read again, so the test keeps the amount shown at the
            // end.
            FrameLoop.RunUntil(() => (shown = screen.CreditsLabel.GetComponent<Text>().text) != GameUtil.DoubleToFormatedString(0, false), 300);
            Player.Person.Do("wait 60");
            shown = screen.CreditsLabel.GetComponent<Text>().text;

            // Credits before the take; the gain after returning to the level must format, with the
            // same DoubleToFormatedString call, to the text the screen showed.
            double credits = TransactionDBManager.Instance.Inventory.Currencies.Credits;
            Player.Person.Do("tap TakeButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level && Object.FindObjectOfType<LevelContext>() != null);
            // FindLast picks the newest transaction whose name begins with Offline, so an older
            // one cannot satisfy the check.
            Assert.Equal("OfflineProgressionTransaction_v2", PlayerBoot.Log().FindLast(t => t.StartsWith("Offline")));
            Assert.Equal(shown, GameUtil.DoubleToFormatedString(TransactionDBManager.Instance.Inventory.Currencies.Credits - credits, false));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LegacySaveFilesAreMigratedOnceAfterTheInitTransaction()
        {
            GameRestart.FreshDataFolder();
            // Two legacy files are written through SaveGameUtil under their old names, CUR for the
            // wallet and PROG for progress, before the first boot.
            SaveGameUtil.SaveDataToFile(new WalletManager.SaveData_v12 { Credits = 1234, Diamonds = 7 }, "CUR");
            SaveGameUtil.SaveDataToFile(new GameProgressManager.SaveData_v06 { Sector = 3, HighestSector = 4, KilledEnemies = 2 }, "PROG");
            // A file retired earlier is still there; it does not stop the retiring.
            File.WriteAllText(Application.persistentDataPath + "/CUR-A.old", "");
            PlayerBoot.Start();
            PlayerBoot.UntilConsent();
            Player.Person.Do("tap AcceptButton");
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);

            // The legacy Diamonds value arrives as Crystals, and Sector and HighestSector arrive
            // as the current and highest sector.
            Assert.Equal(1234, TransactionDBManager.Instance.Inventory.Currencies.Credits);
            Assert.Equal(7, TransactionDBManager.Instance.Inventory.Currencies.Crystals);
            Assert.Equal(3, TransactionDBManager.Instance.Statistics.progress.CurrentSector);
            Assert.Equal(4, TransactionDBManager.Instance.Statistics.progress.HighestSector);
            List<string> log = PlayerBoot.Log();
            // Both migrations follow init and consent directly, the wallet one before the progress
            // one.
            Assert.Equal(new[] { "InitGameTransaction_v3", "AcceptDSGVOTransaction", "MigrateWalletTransaction", "MigrateProgressTransaction" }, log.GetRange(0, 4));
            // The migrated CUR file is gone under its name, while the earlier CUR-A.old is still
            // there.
            Assert.False(SaveGameUtil.ExistsFile("CUR"));
            Assert.True(File.Exists(Application.persistentDataPath + "/CUR-A.old"));
            Assert.Empty(Engine.Exceptions);

            // Started again: nothing is migrated twice.
            GameRestart.Restart();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            // After two boots the log holds exactly one wallet migration.
            Assert.Single(PlayerBoot.Log().FindAll(t => t == "MigrateWalletTransaction"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
