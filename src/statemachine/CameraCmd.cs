/*
 * On entry it sends a move to the CameraMover singleton and raises Finished without waiting for a
 * tween's Duration. It keeps no context and does nothing on update or kill. Serialize writes the
 * type tag, then action, position, easing and duration, and Deserialize reads them in that order.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Moves the game camera through CameraMover, then finishes at once. Position is an offset
    /// from the camera's default position; TweenTo eases there over Duration with Easing.
    /// </summary>
    public class CameraCmd : IStateCmd
    {
        public enum CameraActionType { SetPosition, TweenTo }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.Camera; } }

        public CameraActionType ActionType;
        public Vector3 Position;
        public util.SplineEasing Easing;
        public float Duration;

        public void SetContext(StateMachineContext _ctx)
        {
        }

        public void OnEnter()
        {
            // Scenes without a CameraMover skip the move but still finish.
            if (CameraMover.Instance != null)
            {
                if (ActionType == CameraActionType.SetPosition)
                {
                    CameraMover.Instance.SetPosition(Position);
                }
                // Duration and Easing matter only for TweenTo; SetPosition ignores them, though
                // they are still serialized.
                if (ActionType == CameraActionType.TweenTo)
                {
                    CameraMover.Instance.TweenToPosition(Position, Duration, Easing);
                }
            }
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {
        }

        /// <summary>
        /// Nothing is undone on kill, so the camera keeps the last position or tween it was given.
        /// </summary>
        public void OnKill()
        {
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushInt((int)ActionType);
            data.PushVector(Position);
            // Easing is stored as its int value, so reordering SplineEasing members changes what
            // saved commands read back.
            data.PushInt((int)Easing);
            data.PushFloat(Duration);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            ActionType = (CameraActionType)_data.ReadInt();
            Position = _data.ReadVector();
            Easing = (util.SplineEasing)_data.ReadInt();
            Duration = _data.ReadFloat();
        }

        public IStateCmd Clone()
        {
            return new CameraCmd()
            {
                ActionType = ActionType,
                Position = Position,
                Easing = Easing,
                Duration = Duration
            };
        }
    }
}
