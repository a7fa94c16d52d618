/*
 * Plays the options jobs through taps on a game booted by freshToLevel, then checks their effect
 * on the managers and the transaction log, and for several jobs also after GameRestart.Restart and
 * PlayerBoot.Start. Static state that the engine keeps between tests is cleared by reflection:
 * CanvasContext's canvas table before each fresh boot, and LanguageManager's detection flag where
 * the language file must be read again. Where a test changes shared state such as the client info
 * config or the language, it sets it back.
 */
using System;
using System.Reflection;
using aldetor;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The options jobs as a person plays them on the Player: settings, language, player name, links, tutorial,
    // notifications, FPS display, rating, tracking.
    public class OptionsJobTests
    {
        // A fresh start to the level. CanvasContext keeps its canvases in a static table that Engine.Reset (which
        // destroys without OnDestroy) leaves stale; a restarted app starts with it empty.
        private static void freshToLevel()
        {
            ((System.Collections.IDictionary)typeof(CanvasContext).GetField("context", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            PlayerBoot.FreshToLevel();
        }

        // The game menu (the HUD's settings button), then its settings button: the options screen.
        private static void openOptions()
        {
            freshToLevel();
            // The 100 frames let the level settle before the HUD button is tapped.
            Player.Person.Do("wait 100");
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("wait 10");
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("wait 10");
            // Each options test starts from this overlay being current.
            Assert.IsType<OptionsScreen>(ScreenController.MenuInstance.CurrentOverlay);
        }

        // LanguageManager reads the language file once per process; a restart of the app reads it again.
        private static void forgetLanguage()
        {
            // With the flag false, the next language access reads the language file again, as a
            // new process would.
            typeof(LanguageManager).GetField("languageDetected", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        private static string optionsTitle()
        {
            // Picks the child text named Title; it shows which language's texts are loaded.
            return Array.Find(UnityEngine.Object.FindObjectOfType<OptionsScreen>().GetComponentsInChildren<LocalizableText>(), t => t.name == "Title").text;
        }

        [Fact]
        public void ClosingTheOptionsSyncsSlidersTogglesAndTrackWhichTheAudioManagerGetsAndARestartKeeps()
        {
            openOptions();
            Player.Person.Do("tap CapFPS");
            Player.Person.Do("slide MusicSlider 0.25");
            Player.Person.Do("slide SfxSlider 0.5");
            Player.Person.Do("tap SpaceTrack");
            // The music volume reaches the AudioManager while the options are still open, before
            // any save.
            Assert.Equal(0.25f, AudioManager.Instance.MusicVolume);
            Player.Person.Do("tap ClickCatcher");
            // FindLast with an always-true predicate returns the last log entry, so closing the
            // options must produce this transaction last.
            Assert.Equal("SetSettingsTransaction", PlayerBoot.Log().FindLast(t => true));

            GameRestart.Restart();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Assert.Equal(0.25f, AudioManager.Instance.MusicVolume);
            Assert.Equal(0.5f, AudioManager.Instance.SFXVolume);
            Assert.True(SettingsManager.CapFps);
            // currentMusic is private and is read by reflection; its id shows that the track
            // picked with SpaceTrack was restored.
            Assert.Equal("music-space", ((aldetor.config.MusicTrackConfig)typeof(AudioManager).GetField("currentMusic", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AudioManager.Instance)).Id);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheLanguagePickerSwitchesTheTextsToTheLocaDataOfThatLanguageAndARestartKeepsIt()
        {
            // Forgetting the language first makes this boot read the language file, so the title
            // starts in English.
            forgetLanguage();
            openOptions();
            Assert.Equal("Options", optionsTitle());
            Player.Person.Do("tap LanguageButton");
            Player.Person.Do("wait 10");
            Player.Person.Do("tap German");
            Player.Person.Do("tap ClickCatcher");
            Assert.Equal("Optionen", optionsTitle());

            GameRestart.Restart();
            // The flag is cleared again between Restart and Start so the new start reads the saved
            // choice.
            forgetLanguage();
            PlayerBoot.Start();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Assert.Equal(SupportedLanguages.DE, LanguageManager.Language);
            // English is set back so that later tests see English texts.
            LanguageManager.SetLanguage(SupportedLanguages.EN);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEditButtonTakesTheTypedNameCutTo30CharactersAndIgnoresAnEmptyOne()
        {
            freshToLevel();
            Player.Person.Do("wait 100");
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("wait 10");
            Player.Person.Do("tap EditNameButton");
            // The typed name has 46 characters; only the first 30, ending in "Nautilus a", are
            // kept.
            Player.Person.Do("type Captain Nemo of the Nautilus and the Deep Sea");
            Assert.Equal("Captain Nemo of the Nautilus a", GameContext.Instance.PlayerName);
            Assert.Equal("SetPlayerNameTransaction", PlayerBoot.Log().FindLast(t => true));

            int count = PlayerBoot.Log().Count;
            Player.Person.Do("tap EditNameButton");
            Player.Person.Do("type");
            // An unchanged log count shows that an empty name records no transaction.
            Assert.Equal(count, PlayerBoot.Log().Count);
            Assert.Equal("Captain Nemo of the Nautilus a", GameContext.Instance.PlayerName);
            Assert.Empty(Engine.Exceptions);
        }

        // The Player's start with its first-start tutorial, which the other tests leave out.
        private static void bootWithTutorial()
        {
            // Tutorial prefabs are registered only here, so the other tests boot without the
            // tutorial.
            Player.TutorialPrefabs.Register();
            PlayerBoot.Start();
        }

        [Fact]
        public void AFirstStartsTutorialShowsAPopupThenBlocksAllButTheHighlightedUpgradeButtonAndARestartDoesNotShowItAgain()
        {
            // A new data folder makes this a first start.
            GameRestart.FreshDataFolder();
            // The event list is cleared so that only this test's events are counted below.
            Facebook.Unity.FB.LoggedEvents.Clear();
            bootWithTutorial();
            PlayerBoot.UntilConsent();
            Player.Person.Do("tap AcceptButton");
            FrameLoop.RunUntil(() => ScreenController.TutorialInstance?.CurrentScreen is TutorialPopup);
            Player.Person.Do("wait 60");
            Player.Person.Do("tap ClickCatcher");
            // Tapping the click catcher closes the welcome popup.
            Assert.Null(ScreenController.TutorialInstance.CurrentScreen);
            Assert.True(MainMenu.Instance.UpgradeButton.HighlightObject.State);
            Player.Person.Do("tap SettingsButton");
            // While the upgrade button is highlighted, the settings tap opens no game menu.
            Assert.Null(UnityEngine.Object.FindObjectOfType<GameMenuScreen>());
            Player.Person.Do("tap UpgradeButton");
            // Tapping the highlighted upgrade button ends the highlight and completes TUT_WELCOME.
            Assert.False(MainMenu.Instance.UpgradeButton.HighlightObject.State);
            Assert.True(TutorialManager.Instance.ExistsTutorialKey("TUT_WELCOME"));
            Assert.Equal(new[] { "Tutorial", "Tutorial" }, Facebook.Unity.FB.LoggedEvents);

            GameRestart.Restart();
            bootWithTutorial();
            FrameLoop.RunUntil(() => Lifecycle.Instance.State == Lifecycle.LifecycleState.Level);
            Player.Person.Do("wait 60");
            // The stored tutorial key keeps the popup from showing after the restart.
            Assert.Null(ScreenController.TutorialInstance.CurrentScreen);
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("wait 10");
            // With the tutorial done, the settings button opens the game menu again.
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<GameMenuScreen>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheLinkButtonsOpenTheirURLs()
        {
            openOptions();
            // The list is cleared so that only the URLs opened by these taps are compared.
            Application.OpenedURLs.Clear();
            Player.Person.Do("tap PrivacyPolicyButton");
            Player.Person.Do("tap TOSButton");
            Player.Person.Do("tap HelpCenterButton");
            Player.Person.Do("tap TeamButton");
            Player.Person.Do("wait 10");
            // The team button opens an overlay instead of a URL; the two click-catcher taps below
            // follow it.
            Assert.IsType<TeamScreen>(ScreenController.MenuInstance.CurrentOverlay);
            Player.Person.Do("tap ClickCatcher");
            Player.Person.Do("tap ClickCatcher");
            Player.Person.Do("tap FAQButton");
            Player.Person.Do("tap SupportButton");
            // The opened URLs must match this exact list, in this order.
            Assert.Equal(new[] { "https://www.iubenda.com/privacy-policy/8037777", "https://www.studio.example/terms-of-service", "https://help.studio.example/hc",
                "https://help.studio.example/hc/categories/360000108593", "mailto:support@studio.example?subject=Idle%20Space%20Feedback" }, Application.OpenedURLs);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APauseSchedulesTheRemindersWhichResumeCancelsAndTheOptionsToggleTurnsOff()
        {
            // The notification records are reset so that the counts below start at zero.
            AndroidLocalNotifications.Reset();
            freshToLevel();
            // The boot itself cancels all reminders once.
            Assert.Equal(1, AndroidLocalNotifications.CancelAllCount);
            // Progress is set before the pause so that the pause has reminders to schedule.
            TransactionDBManager.Instance.Statistics.progress.SetHighestSector(5);
            Player.Person.Do("pause");
            Assert.NotEmpty(AndroidLocalNotifications.Pending);
            Player.Person.Do("resume");
            Assert.Empty(AndroidLocalNotifications.Pending);
            // The resume cancels the reminders a second time, clearing the pending list.
            Assert.Equal(2, AndroidLocalNotifications.CancelAllCount);

            Player.Person.Do("wait 100");
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("wait 10");
            Player.Person.Do("tap SettingsButton");
            Player.Person.Do("wait 10");
            // The notification toggle is turned off and the options are closed.
            Player.Person.Do("tap DisableNotifications");
            Player.Person.Do("tap ClickCatcher");
            int scheduled = AndroidLocalNotifications.Scheduled.Count;
            Player.Person.Do("pause");
            // With notifications off, a pause schedules nothing new.
            Assert.Equal(scheduled, AndroidLocalNotifications.Scheduled.Count);
            Player.Person.Do("resume");
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheFpsDisplayShowsOnlyWhenTheClientInfoShowsTheDebugUI()
        {
            // The loaded config asset is shared by later boots, which is why the flag is restored
            // in finally.
            aldetor.config.ClientInfoConfig clientInfo = Resources.Load<aldetor.config.ClientInfoConfig>("Config/ClientInfo");
            try
            {
                clientInfo.ShowDebugUI = true;
                freshToLevel();
                Player.Person.Do("wait 40");
                Assert.StartsWith("FPS: ", UnityEngine.Object.FindObjectOfType<aldetor.debug.FpsDisplay>().GetComponent<UnityEngine.UI.Text>().text);
            }
            finally
            {
                clientInfo.ShowDebugUI = false;
            }
            // A second boot with the flag off must create no FPS display.
            freshToLevel();
            Player.Person.Do("wait 40");
            Assert.Null(UnityEngine.Object.FindObjectOfType<aldetor.debug.FpsDisplay>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AfterAWonBossFightPastSector27TheRatingPopupShowsAndNoRecordsARatingTransaction()
        {
            freshToLevel();
            // Setting the highest sector to 28 puts the player past sector 27, the condition in
            // the test name.
            TransactionDBManager.Instance.Statistics.progress.SetHighestSector(28);
            // Each polled frame also touches once, so the fight proceeds until the rating popup
            // becomes the current screen or the limit of 6000 is reached.
            FrameLoop.RunUntil(() =>
            {
                Player.Person.Do("touch 1");
                return ScreenController.MenuInstance.CurrentScreen is RatingPopupScreen;
            }, 6000);
            Player.Person.Do("tap NoButton");
            Assert.Contains("RatingTransaction", PlayerBoot.Log());
            // The No answer is stored in the rating statistics.
            Assert.Equal(RatingPopupScreen.RatingResult.No, TransactionDBManager.Instance.Statistics.rating.Answer);
            Assert.Null(ScreenController.MenuInstance.CurrentScreen as RatingPopupScreen);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APauseRecordsTheUserBehaviourAsATransactionAndAGameEventGoesToTheTrackerBothOfWhichTheServerTakes()
        {
            using BackendServer server = new BackendServer();
            freshToLevel();
            // Uploads need a session, so the test waits for one before pausing.
            FrameLoop.RunUntil(() => aldetor.brabemex.BrabeMexUserService.Instance.HasSessionId);
            Player.Person.Do("pause");
            Assert.Contains("UserBehaviourTransaction", PlayerBoot.Log());
            Player.Person.Do("resume");
            server.WaitForSync();
            // After the sync the transaction is gone from the log, so the server has taken it.
            Assert.DoesNotContain("UserBehaviourTransaction", PlayerBoot.Log());

            // A tracked game event (the daily reward) is queued and uploaded to the tracker.
            Player.Person.Do("tap DailyRaffleNotification");
            Player.Person.Do("wait 1");
            Player.Person.Do("tap TakeButton");
            // Frames run until the server's tracker has received at least one event.
            FrameLoop.RunUntil(() => server.Backend.Tracker.EventsReceived > 0);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
