/*
 * Shows or hides one notification type on the first NotificationsPanelUI found in the scene, then
 * finishes at once. With no panel present, the step does nothing but still finishes.
 */
using System;
using UnityEngine;
using aldetor.ui;

namespace aldetor.statemachine
{
    public class NotificationCmd : IStateCmd
    {
        public enum NotificationCmdAction { Show, Hide }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.Notification; } }

        public NotificationCmdAction Action;

        public NotificationsPanelUI.NotificationType Notification;

        public void SetContext(StateMachineContext _ctx)
        {
            
        }

        public void OnEnter()
        {
            // The panel is found by a type search on every entry; no reference to it is kept
            // between runs.
            NotificationsPanelUI panel = GameObject.FindObjectOfType<NotificationsPanelUI>();
            if (panel != null)
            {
                // Separate checks: Show adds the notification with a true flag, and Hide removes
                // it.
                if(Action == NotificationCmdAction.Show)
                {
                    panel.AddNotification(Notification, true);
                }
                if (Action == NotificationCmdAction.Hide)
                {
                    panel.RemoveNotification(Notification);
                }
            }
            // Raised even when no panel exists, so a missing UI never stalls the sequence.
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {
        }

        public void OnKill()
        {
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            // Both enums are stored as ints, action first, so their member order must stay stable
            // for saved data.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushInt((int)Action);
            data.PushInt((int)Notification);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Action = (NotificationCmdAction)_data.ReadInt();
            Notification = (NotificationsPanelUI.NotificationType)_data.ReadInt();
        }

        public IStateCmd Clone()
        {
            return new NotificationCmd()
            {
                Action = Action,
                Notification = Notification
            };
        }
    }
}
