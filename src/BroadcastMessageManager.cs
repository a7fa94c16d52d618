/*
 * Turns pending broadcast messages into an info notification and then a chain of message screens.
 * When messages arrive, each one's asset bundle is requested; every bundle load rechecks for a
 * ready message and may raise the notification. Clicking it shows the first ready message as a
 * menu screen with time stopped; closing that marks it viewed and shows the next, while a screen
 * that fails to load is ignored so the chain moves on.
 */
using UnityEngine;
using aldetor.brabemex;
using aldetor.ui;

namespace aldetor
{
    public class BroadcastMessageManager : MonoBehaviour
    {
        public NotificationsPanelUI Notifications;

        void Start()
        {
            // Subscribing before the pull means a received event raised during the pull is still
            // handled.
            BrabeMexBroadcastService.Instance.BroadcastReceived += onBroadcastreceived;
            BrabeMexBroadcastService.Instance.PullBroadcastMessages();
            Notifications.NotificationClicked += onNotificationClicked;
            RemoteAssetManager.Instance.AssetBundleLoaded += onAssetBundleLoaded;
        }

        void OnDestroy()
        {
            BrabeMexBroadcastService.Instance.BroadcastReceived -= onBroadcastreceived;
            Notifications.NotificationClicked -= onNotificationClicked;
            // Each handler added in Start is removed here so the long-lived services and panel
            // stop calling into a destroyed object.
            RemoteAssetManager.Instance.AssetBundleLoaded -= onAssetBundleLoaded;
        }

        private void onBroadcastreceived()
        {
            var messages = BrabeMexBroadcastService.Instance.PendingMessages;
            for(int i = 0; i < messages.Count; i++)
            {
                RemoteAssetManager.Instance.RequestAssetBundle(messages[i].bundleId);
            }
        }

        private void onNotificationClicked(NotificationsPanelUI.NotificationType _notificationType)
        {
            if (_notificationType == NotificationsPanelUI.NotificationType.InfoNotification)
            {
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.InfoNotification);
                showNotifications();
            }
        }

        private void onAssetBundleLoaded(string _s)
        {
            // The loaded bundle's name is not used; any pending message with a loaded bundle is
            // enough. For example, with two pending messages whose bundles are unloaded and
            // loaded, the loop stops at the second and the notification is added if HighestSector
            // is at least 3.
            var messages = BrabeMexBroadcastService.Instance.PendingMessages;
            bool loaded = false;
            for (int i = 0; i < messages.Count; i++)
            {
                if (RemoteAssetManager.Instance.IsBundleLoaded(messages[i].bundleId))
                {
                    loaded = true;
                    break;
                }
            }
            if (loaded && GameProgressManager.Instance.HighestSector >= 3)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.InfoNotification, true);
            }
        }

        private void showNotifications()
        {
            // Picks the first pending message in list order whose bundle is loaded; messages still
            // loading are skipped.
            var messages = BrabeMexBroadcastService.Instance.PendingMessages;
            BrabeMexBroadcastService.BroadcastMessage message = null;
            for (int i = 0; i < messages.Count; i++)
            {
                if (RemoteAssetManager.Instance.IsBundleLoaded(messages[i].bundleId))
                {
                    message = messages[i];
                    break;
                }
            }

            if (message != null)
            {
                // The callbacks capture the local message, so marking it viewed or ignored uses
                // the id of the message this screen was built for.
                RemoteAssetManager.Instance.GetAsset<IScreen> (message.bundleId.name, message.assetId, (IScreen _screen) => 
                    {
                        if (_screen)
                        {
                            BroadcastMessageScreen.Config screenConfig = new BroadcastMessageScreen.Config();
                            screenConfig.EndedCallback = () => 
                            {
                                ScreenController.MenuInstance.PopScreen(null);
                                TimeManager.Instance.HandleMenuScreenPopEvent();
                                BrabeMexBroadcastService.Instance.MarkMessageViewed(message.id);
                                showNotifications();
                            };
                            // Time is stopped while the message is shown; the ended callback pops
                            // the screen and reports the pop to TimeManager.
                            TimeManager.Instance.SetTimeFactor(0.0f);
                            ScreenController.MenuInstance.PushScreen(_screen, screenConfig);
                        }
                        else
                        {
                            BrabeMexBroadcastService.Instance.IgnoreMessage(message.id);
                            showNotifications();
                        }
                    });
            }
            else
            {
                // With no ready message left the chain of screens ends and the info notification
                // is cleared.
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.InfoNotification);
            }
        }
    }
}
