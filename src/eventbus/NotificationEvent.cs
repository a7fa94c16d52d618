/*
 * Event payload carrying a NotificationsPanelUI notification type.
 */
using aldetor.ui;
using UnityEngine;

namespace aldetor.eventbus {
public class NotificationEvent {
	public NotificationsPanelUI.NotificationType Notification;
	public NotificationEvent() {
	}
}

}
