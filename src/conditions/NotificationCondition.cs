/*
 * Becomes true once the latest NotificationEvent seen on the event bus carries the configured
 * notification type. Events arrive only between RegisterEvents and UnregisterEvents. Until the
 * first event arrives, Evaluate returns false.
 */
using UnityEngine;
using aldetor.ui;

using aldetor.statemachine;
using aldetor.eventbus;

namespace aldetor.conditions
{		
	public class NotificationCondition : IGameCondition
	{
		public NotificationsPanelUI.NotificationType Notification = NotificationsPanelUI.NotificationType.SilverMine1PopUp;

		/// <summary>
		/// dataValid stays false until the first event, so Evaluate never compares the default
		/// value of currentNotification.
		/// </summary>
		private bool dataValid = false;
		private NotificationsPanelUI.NotificationType currentNotification;

		public NotificationCondition()
		{
		}

		#region IGameCondition implementation

		public bool Evaluate(StateMachineContext _ctx)
		{
			return this.dataValid && this.currentNotification == Notification;
		}

		public SerializableData Serialize()
		{
			SerializableData data = new SerializableData(1);

			data.PushInt((int)StateObjectType.NotificationCondition);
			data.PushInt((int)Notification);

			return data;
		}

		public void Deserialize(SerializableData _data)
		{
			// Reads one int whatever the version, matching the single value that Serialize writes
			// after its type tag.
			Notification = (NotificationsPanelUI.NotificationType)_data.ReadInt();
		}

		public void RegisterEvents()
		{
			EventBus.Instance.Register<NotificationEvent>(this.onNotification);
		}

		private void onNotification(NotificationEvent _event)
		{
			this.dataValid = true;
			this.currentNotification = _event.Notification;
		}

		public void UnregisterEvents()
		{
			EventBus.Instance.Unregister<NotificationEvent>(this.onNotification);
		}
		#endregion
	}
}
