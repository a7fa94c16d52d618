/*
 * Keeps the level's notification panel in step with cloud saves, account conflicts, developer
 * messages, the mailbox, new versions, raffles, free crystals and the Facebook prompt, and opens
 * the matching screen when an entry is clicked. Start reads each source's current state once and
 * subscribes to its change events, and OnDestroy removes the same subscriptions. A click goes
 * through onNotificationClicked, which picks a show or handle method by notification type. That
 * method stops game time, pushes a configured screen on the menu screen controller and supplies a
 * callback that pops the screen, restores time and updates the panel. Several sources share the
 * sync entry, so a click on it is resolved by priority.
 */
using aldetor.config;
using aldetor.DevMsg;
using aldetor.gpsm;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Each IScreen field is the screen pushed by one show or handle method, and each of those
    /// methods pairs it with its own Config type.
    /// </summary>
    public class LevelNotifications : MonoBehaviour
    {
        /// <summary>
        /// The panel that entries are added to and removed from, and whose NotificationClicked
        /// event drives every screen below.
        /// </summary>
        public NotificationsPanelUI Notifications;
        public IScreen DevMessageScreen;
        public IScreen FBConflictScreen;
        public IScreen GoogleConflictScreen;
        public IScreen NewSavegameScreen;
        public IScreen FacebookIntroScreen;
        public IScreen DailyRaffleScreen;
        public IScreen RaffleWheelScreen;
        public IScreen OutdatedClientScreen;
        public IScreen FreeCrytsalsMultiAd;
        public IScreen NewVersionDetected;

        private void Start()
        {
            // A handler subscribed in Start does not see events raised before Start ran, so each
            // source's present state is read here as well as subscribed to.
            if (BrabeMexSavegameService.Instance.HasNewerCloudSaveState)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
            }

            BrabeMexSavegameService.Instance.NewerCloudSaveGameStateDetected += onNewerCloudStateDetected;

            // Pending developer messages that arrived before this component started are flagged
            // here; onNewDevMessage only covers later arrivals.
            if (BrabeMexDevMsgService.Instance.HasPendingDevMessages)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.AdminMessageNotification, true);
            }

            BrabeMexDevMsgService.Instance.DevMsgReceived += onNewDevMessage;

            // Calling onSectorChanged directly checks the Facebook prompt, daily raffle and free
            // crystal entries against current progress before SectorChanged is subscribed for
            // later changes.
            onSectorChanged();
            Notifications.NotificationClicked += onNotificationClicked;
            GameProgressManager.Instance.SectorChanged += onSectorChanged;

            BrabeMexGooglePlayService.Instance.AccountConflict += onGoogleAccountConflict;

            // Google Play and Facebook conflicts share the sync entry with the newer cloud save,
            // so up to three AddNotification calls for the same type can happen in one Start.
            if (BrabeMexGooglePlayService.Instance.HasAccountConflict)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
            }

            BrabeMexFacebookService.Instance.AccountConflict += onFacebookAccountconflict;

            if (BrabeMexFacebookService.Instance.HasAccountConflict)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
            }

            // onNewMailBoxMessages can both add and remove the mailbox entry, so calling it right
            // after subscribing brings the panel in line with the mailbox's current state.
            MailboxManager.Instance.NewMessagesReceived += onNewMailBoxMessages;

            onNewMailBoxMessages();

            // The version check also runs once directly, for a new version that was detected
            // before this component started.
            BrabeMexVersionService.Instance.NewVersionDetected += onNewVersionDetected;

            onNewVersionDetected();
        }

        private void onNewVersionDetected()
        {
            // This only adds the entry; no code in this class removes the NewVersionDetected
            // entry, and showNewVersionInfo leaves it in place.
            if (BrabeMexVersionService.Instance.NewVersionAvailable)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.NewVersionDetected, true);
            }
        }

        private void onNewMailBoxMessages()
        {
            // Visibility and badge count come from different rules. HasNewMessages compares only
            // the newest entry's ID prefix with the seen marker. MessageCount counts every entry
            // whose ID is not in MQMessages. Example: entries with prefixes 100 and 200 and a seen
            // marker of 150 show the entry with a count of 2 when neither ID is in MQMessages.
            if (MailboxManager.Instance.HasNewMessages)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.Mailbox, true);
                Notifications.SetCount(NotificationsPanelUI.NotificationType.Mailbox, MailboxManager.Instance.MessageCount);
            }
            else
            {
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.Mailbox);
            }
        }

        /// <summary>
        /// Account conflict handlers only raise the shared sync entry; it is removed once the
        /// player picks a resolution in handleFacebookConflict or handleGoogleConflict.
        /// </summary>
        private void onFacebookAccountconflict()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
        }

        private void onGoogleAccountConflict()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
        }

        /// <summary>
        /// Each of the three checks only adds an entry, so an entry that no longer qualifies after
        /// a sector change is not removed here.
        /// </summary>
        private void onSectorChanged()
        {
            checkFacebookNotification();
            checkDailyRaffleNotification();
            checkFreeCrystalsNotification();
        }

        private void checkDailyRaffleNotification()
        {
            // The daily raffle entry comes first. The raffle wheel entry is considered only when
            // no daily reward is available, and it also needs HighestSector of at least 10 and a
            // free spin on "DefaultWOF". Example: with UnlockSector 5, HighestSector 8 and no
            // daily reward, nothing is added because 8 < 10.
            if (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.DailyRaffle.UnlockSector)
            {
                if (DailyRaffleManager.Instance.IsRewardAvailable)
                {
                    Notifications.AddNotification(NotificationsPanelUI.NotificationType.DailyRaffleNotification, true);
                }
                else
                {
                    if (GameProgressManager.Instance.HighestSector >= 10)
                    {
                        if (WheelOfFortuneManager.Instance.IsFreeSpinavailable("DefaultWOF"))
                        {
                            Notifications.AddNotification(NotificationsPanelUI.NotificationType.RaffleWheel, true);
                        }
                    }
                }
            }
        }

        private void checkFreeCrystalsNotification()
        {
            // All three conditions must hold: at least one free gift left in the wallet, an ad
            // ready for "FreeCrystals", and HighestSector at or past the configured crystal unlock
            // sector. Because && short-circuits, the ad is not queried when no gifts remain.
            if (WalletManager.Instance.GetFreeGiftAvailableCount() > 0 &&
                IronSrcHelper.Instance.IsAdAvailable("FreeCrystals") &&
                GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.AdPackageConfig.CrystalUnlockSector)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.FreeCrystalNotification, true);
            }
        }

        private void checkFacebookNotification()
        {
            // This check uses CurrentSector rather than HighestSector. It needs the player not
            // logged in to Facebook, a current sector of 8 or more, Dimension above 1, and the
            // "FB_Notify_Seen" key unset. showFacebookIntro sets that key whatever the answer, so
            // after one answer this check never adds the entry again.
            if (!FacebookManager.Instance.IsLoggedIn && GameProgressManager.Instance.CurrentSector >
                7 && GameProgressManager.Instance.Dimension > 1 &&
                !TutorialManager.Instance.ExistsTutorialKey("FB_Notify_Seen"))
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.FacebookNotification, true);
            }
        }

        private void OnDestroy()
        {
            // Removes every handler Start attached, one for one, so the long-lived singleton
            // events and the panel stop calling into this destroyed component.
            Notifications.NotificationClicked -= onNotificationClicked;
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;
            BrabeMexSavegameService.Instance.NewerCloudSaveGameStateDetected -= onNewerCloudStateDetected;
            BrabeMexDevMsgService.Instance.DevMsgReceived -= onNewDevMessage;
            BrabeMexGooglePlayService.Instance.AccountConflict -= onGoogleAccountConflict;
            BrabeMexFacebookService.Instance.AccountConflict -= onFacebookAccountconflict;
            MailboxManager.Instance.NewMessagesReceived -= onNewMailBoxMessages;
            BrabeMexVersionService.Instance.NewVersionDetected -= onNewVersionDetected;
        }

        private void onAccountConflict()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
        }

        private void onNewerCloudStateDetected()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification, true);
        }

        private void onNewDevMessage()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.AdminMessageNotification, true);
        }

        private void showDevMessages()
        {
            // If GetNextDevMessage returns null, nothing is pushed and the time factor is left
            // unchanged.
            DevMsgGetResultEntry message = BrabeMexDevMsgService.Instance.GetNextDevMessage();

            if (message != null)
            {
                TimeManager.Instance.SetTimeFactor(0.0f);
                ui.DevMessageScreen.Config config = new ui.DevMessageScreen.Config();
                config.Text = message.message;
                // When a message screen ends, the screen is popped and the message's actions are
                // processed before checking for more. If messages remain, the method calls itself
                // to push the next one while time stays at 0. Only after the last message is the
                // admin entry removed and TimeManager's menu-pop handling run.
                config.EndedCallback = () =>
                {
                    ScreenController.MenuInstance.PopScreen();
                    BrabeMexDevMsgService.Instance.ProcessDevMsgActions(message);

                    if (BrabeMexDevMsgService.Instance.HasPendingDevMessages)
                    {
                        showDevMessages();
                    }
                    else
                    {
                        Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.AdminMessageNotification);
                        TimeManager.Instance.HandleMenuScreenPopEvent();
                    }
                };

                // Time is set to 0 before the push and FadeTimeFactor is started after it; the
                // same push-then-fade pattern is used by the other show methods.
                ScreenController.MenuInstance.PushScreen(DevMessageScreen, config);
                TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
            }
        }

        /// <summary>
        /// Logout and UseLocal clear the conflict here. UseCloud leaves it set and hands over to the
        /// SyncDown state, telling it through SYNC_AUTH which account to sync from.
        /// </summary>
        private void handleFacebookConflict()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);
            // The conflict screen sets local progress (Ascensions as the dimension, and
            // HighestSector) beside the connected account's "HighestSector" and "Dimension"
            // metadata.
            FacebookConflictScreen.Config config = new FacebookConflictScreen.Config();
            config.LocalUserDimension = GameProgressManager.Instance.Ascensions;
            config.LocalUserHighestSector = GameProgressManager.Instance.HighestSector;
            config.RemoteUserHighestSector = BrabeMexFacebookService.Instance.GetConnctedUserMeta("HighestSector");
            config.RemoteUserDimension = BrabeMexFacebookService.Instance.GetConnctedUserMeta("Dimension");
            // For every resolution the screen is popped, the sync entry removed and time set
            // straight back to 1 before the choice is acted on. A value other than the three
            // checked leaves the conflict set without any entry on the panel.
            config.EndedCallback = (_resolution) =>
            {
                ScreenController.MenuInstance.PopScreen();
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.SyncNotification);
                TimeManager.Instance.SetTimeFactor(1.0f);

                if (_resolution == FacebookConflictScreen.FacebookConflictResolution.Logout)
                {
                    FacebookManager.Instance.LogOut();
                    BrabeMexFacebookService.Instance.ClearAccountConflict();
                }
                else if (_resolution == FacebookConflictScreen.FacebookConflictResolution.UseLocal)
                {
                    BrabeMexFacebookService.Instance.ConnectAccount();
                    BrabeMexFacebookService.Instance.ClearAccountConflict();
                }
                else if (_resolution == FacebookConflictScreen.FacebookConflictResolution.UseCloud)
                {
                    InterSceneContext.Instance.Set("SYNC_AUTH", "FACEBOOK");
                    Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
                }
            };

            ScreenController.MenuInstance.PushScreen(FBConflictScreen, config);
        }

        /// <summary>
        /// Works like handleFacebookConflict for the Google Play account. It reuses
        /// FacebookConflictScreen's Config and resolution values but reads metadata from the Google
        /// Play service, signs out through GooglePlayPlugin, passes "GOOGLE" as SYNC_AUTH and
        /// pushes GoogleConflictScreen.
        /// </summary>
        private void handleGoogleConflict()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);
            FacebookConflictScreen.Config config = new FacebookConflictScreen.Config();
            config.LocalUserDimension = GameProgressManager.Instance.Ascensions;
            config.LocalUserHighestSector = GameProgressManager.Instance.HighestSector;
            config.RemoteUserHighestSector = BrabeMexGooglePlayService.Instance.GetConnctedUserMeta("HighestSector");
            config.RemoteUserDimension = BrabeMexGooglePlayService.Instance.GetConnctedUserMeta("Dimension");
            config.EndedCallback = (_resolution) =>
            {
                ScreenController.MenuInstance.PopScreen();
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.SyncNotification);
                TimeManager.Instance.SetTimeFactor(1.0f);

                if (_resolution == FacebookConflictScreen.FacebookConflictResolution.Logout)
                {
                    GooglePlayPlugin.Instance.SignOut();
                    BrabeMexGooglePlayService.Instance.ClearAccountConflict();
                }
                else if (_resolution == FacebookConflictScreen.FacebookConflictResolution.UseLocal)
                {
                    BrabeMexGooglePlayService.Instance.ConnectAccount();
                    BrabeMexGooglePlayService.Instance.ClearAccountConflict();
                }
                else if (_resolution == FacebookConflictScreen.FacebookConflictResolution.UseCloud)
                {
                    InterSceneContext.Instance.Set("SYNC_AUTH", "GOOGLE");
                    Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
                }
            };

            ScreenController.MenuInstance.PushScreen(GoogleConflictScreen, config);
        }

        private void handleSavegameConflict()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);
            ui.NewSavegameScreen.Config config = new ui.NewSavegameScreen.Config();
            // Missing server metadata is shown as "N/A" through the ?? fallback rather than passed
            // on as null.
            config.CloudDimension = BrabeMexSavegameService.Instance.GetServerStateMeta("Dimension") ?? "N/A";
            config.CloudHighestSector = BrabeMexSavegameService.Instance.GetServerStateMeta("HighestSector") ?? "N/A";
            // The newer-save screen has only one outcome. However it ends, the callback removes
            // the sync entry, restores time and switches to SyncDown with "SESSIONID" as
            // SYNC_AUTH.
            config.EndedCallback = () =>
            {
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.SyncNotification);
                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.SetTimeFactor(1.0f);
                InterSceneContext.Instance.Set("SYNC_AUTH", "SESSIONID");
                Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
            };

            ScreenController.MenuInstance.PushScreen(NewSavegameScreen, config);
        }

        /// <summary>
        /// The Facebook entry is removed before the screen is pushed, so it is gone even if the
        /// player declines.
        /// </summary>
        private void showFacebookIntro()
        {
            Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.FacebookNotification);
            TimeManager.Instance.SetTimeFactor(0.0f);
            ui.FacebookIntroScreen.Config config = new ui.FacebookIntroScreen.Config();
            config.EndedCallback = (_login) =>
            {
                // Set for either answer, which stops checkFacebookNotification from adding the
                // entry again.
                TutorialManager.Instance.SetTutorialKey("FB_Notify_Seen", true);


                if (_login)
                {
                    // The connect callback takes no result; whether login succeeded is read from
                    // FacebookManager.IsLoggedIn inside it.
                    FacebookHelper.Instance.ConnectWithFacebook(ScreenController.MenuInstance, () =>
                    {
                        if (FacebookManager.Instance.IsLoggedIn)
                        {
                            // The one-time "FB_CONNECT" reward of 25 crystals is applied and shown
                            // only when CanApply accepts it. Once logged in, the intro is popped
                            // and the Facebook popup is shown whether or not the reward was
                            // granted.
                            OneTimeRewardTransaction reward = new OneTimeRewardTransaction("FB_CONNECT", 25d, false);

                            if (TransactionDBManager.Instance.CanApply(reward))
                            {
                                TransactionDBManager.Instance.ApplyTransaction(reward);

                                PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                                // The wallet is told about the 25 crystals through the callback
                                // handed to SetCrystals, not right after ApplyTransaction.
                                rewardConfig.SetCrystals(25d, () =>
                                {
                                    WalletManager.Instance.NotifyCrystalsIncreased(25d);
                                });
                                ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, null);
                            }

                            ScreenController.MenuInstance.PopScreen();
                            TimeManager.Instance.HandleMenuScreenPopEvent();
                            FacebookHelper.Instance.ShowFacebookPopup();
                        }
                        else
                        {
                            ScreenController.MenuInstance.PopScreen();
                            TimeManager.Instance.HandleMenuScreenPopEvent();
                        }
                    });
                }
                else
                {
                    ScreenController.MenuInstance.PopScreen();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                }
            };

            ScreenController.MenuInstance.PushScreen(FacebookIntroScreen, config);
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        /// <summary>
        /// The daily raffle entry is removed after the screen is pushed. On close,
        /// checkDailyRaffleNotification runs again and can add the raffle wheel entry if no daily
        /// reward remains and a free spin is available.
        /// </summary>
        private void showDailyRaffle()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);
            ui.DailyRaffleScreen.Config config = new ui.DailyRaffleScreen.Config();
            config.EndedCallback = () =>
            {
                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.HandleMenuScreenPopEvent();
                checkDailyRaffleNotification();
            };

            ScreenController.MenuInstance.PushScreen(DailyRaffleScreen, config);
            TimeManager.Instance.SetTimeFactor(0.0f);
            Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.DailyRaffleNotification);
        }

        /// <summary>
        /// WheelOfFortuneScreen reports through ClosedCallback. On close,
        /// checkDailyRaffleNotification runs again so either raffle entry can reappear.
        /// </summary>
        private void showRaffleWheel()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);
            WheelOfFortuneScreen.Config config = new WheelOfFortuneScreen.Config();
            config.ClosedCallback = () =>
            {
                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.HandleMenuScreenPopEvent();
                checkDailyRaffleNotification();
            };

            ScreenController.MenuInstance.PushScreen(RaffleWheelScreen, config);
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
            Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.RaffleWheel);
        }

        /// <summary>
        /// The entry is removed up front and re-added on close only while free gifts remain,
        /// whether or not the ad was watched. Those re-adds pass false as the second argument,
        /// unlike every other AddNotification call in this class.
        /// </summary>
        private void showFreeCrystals()
        {
            Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.FreeCrystalNotification);
            TimeManager.Instance.SetTimeFactor(0.0f);
            FreeCrystalScreen.Config config = new FreeCrystalScreen.Config();
            config.ClosedCallback = (_viewed) =>
            {
                if (_viewed)
                {
                    // A watched ad records a FreeCrystalsAdViewedTransaction for 10 crystals
                    // stamped with UTC now. It is applied before GetFreeGiftAvailableCount is read
                    // again, so the re-add check runs after this transaction.
                    int crystalAmount = 10;
                    FreeCrystalsAdViewedTransaction tx = new FreeCrystalsAdViewedTransaction(System.DateTime.UtcNow, crystalAmount, false);
                    TransactionDBManager.Instance.ApplyTransaction(tx);

                    if (WalletManager.Instance.GetFreeGiftAvailableCount() > 0)
                    {
                        Notifications.AddNotification(NotificationsPanelUI.NotificationType.FreeCrystalNotification, false);
                    }

                    PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                    rewardConfig.SetCrystals(crystalAmount, () =>
                    {
                        WalletManager.Instance.NotifyCrystalsIncreased(crystalAmount);
                    });
                    // The ad screen is popped before the reward effect, and TimeManager's menu-pop
                    // handling waits for the effect's completion callback.
                    ScreenController.MenuInstance.PopScreen();
                    ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, () =>
                    {
                        TimeManager.Instance.HandleMenuScreenPopEvent();
                    });
                }
                else
                {
                    if (WalletManager.Instance.GetFreeGiftAvailableCount() > 0)
                    {
                        Notifications.AddNotification(NotificationsPanelUI.NotificationType.FreeCrystalNotification, false);
                    }

                    ScreenController.MenuInstance.PopScreen();
                    TimeManager.Instance.HandleMenuScreenPopEvent();
                }
            };

            ScreenController.MenuInstance.PushScreen(FreeCrytsalsMultiAd, config);
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }

        /// <summary>
        /// Each type maps to one action, and types not listed do nothing. For the shared sync
        /// entry, the first pending conflict wins in the order Facebook, Google Play, newer cloud
        /// save. Example: with a Facebook conflict and a newer cloud save both pending, only the
        /// Facebook screen opens. Its callback removes the shared entry, so the cloud save has no
        /// entry until one is added again.
        /// </summary>
        private void onNotificationClicked(NotificationsPanelUI.NotificationType _notificationType)
        {
            if (_notificationType == NotificationsPanelUI.NotificationType.AdminMessageNotification)
            {
                showDevMessages();
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.SyncNotification)
            {
                if (BrabeMexFacebookService.Instance.HasAccountConflict)
                {
                    handleFacebookConflict();
                }
                else if (BrabeMexGooglePlayService.Instance.HasAccountConflict)
                {
                    handleGoogleConflict();
                }
                else if (BrabeMexSavegameService.Instance.HasNewerCloudSaveState)
                {
                    handleSavegameConflict();
                }
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.FacebookNotification)
            {
                showFacebookIntro();
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.DailyRaffleNotification)
            {
                showDailyRaffle();
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.RaffleWheel)
            {
                showRaffleWheel();
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.FreeCrystalNotification)
            {
                showFreeCrystals();
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.Mailbox)
            {
                // ServerFunctionalityContext may be absent, and then a mailbox click is ignored.
                if (ServerFunctionalityContext.Instance != null)
                {
                    ServerFunctionalityContext.Instance.OpenMailboxScreen();
                }
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.NewVersionDetected)
            {
                showNewVersionInfo();
            }
        }

        /// <summary>
        /// Shows the newest version and the update link from the version service; closing pops the
        /// screen and restores time but keeps the entry.
        /// </summary>
        private void showNewVersionInfo()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);
            ui.OutdatedClientScreen.Config config = new ui.OutdatedClientScreen.Config();
            config.Version = BrabeMexVersionService.Instance.NewestVersion;
            config.URL = BrabeMexVersionService.Instance.UpdateLink;
            config.ClosedCallback = () =>
            {
                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.HandleMenuScreenPopEvent();
            };

            ScreenController.MenuInstance.PushScreen(NewVersionDetected, config);
            TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
        }
    }
}
