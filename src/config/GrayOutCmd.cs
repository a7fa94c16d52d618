/*
 * Tutorial state command that drives the tutorial gray-out overlay. On entry it fades the overlay
 * in, fades it out, or targets an object id with four edge values, then reports Finished at once
 * without waiting for any fade. It ignores the state machine context and does nothing on update or
 * kill. Serialize writes a leading integer followed by the fields, and Deserialize reads those
 * fields back in the same order.
 */
using System;
using UnityEngine;
using aldetor.statemachine;
using aldetor.ui;

namespace aldetor.config
{
    public class GrayOutCmd : IStateCmd
    {
        public enum GrayOutCmdType
        {
            FadeIn,
            FadeOut,
            Set
        }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.GrayOut; } }
        /// <summary>
        /// Stored as its int value when serialized, so reordering GrayOutCmdType changes the
        /// meaning of saved commands.
        /// </summary>
        public GrayOutCmdType Action;
        public string ObjectId;
        public float top;
        public float left;
        public float right;
        public float bottom;

        public void SetContext(StateMachineContext _ctx)
        {

        }

        public void OnEnter()
        {
            if (Action == GrayOutCmdType.FadeIn)
            {
                TutorialGrayOut.Instance.FadeIn();
            }

            if (Action == GrayOutCmdType.FadeOut)
            {
                TutorialGrayOut.Instance.FadeOut();
            }

            if (Action == GrayOutCmdType.Set)
            {
                TutorialGrayOut.Instance.SetObjectId(ObjectId, top, left, right, bottom);
            }

            if (Finished != null)
            {
                // Raised synchronously within OnEnter, so the state machine can advance in the
                // same call.
                Finished();
            }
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
            SerializableData data = new SerializableData(1);
            data.PushInt(36);
            data.PushInt((int) this.Action);
            data.PushString(ObjectId);
            data.PushFloat(this.top);
            data.PushFloat(this.left);
            data.PushFloat(this.right);
            data.PushFloat(this.bottom);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Action = (GrayOutCmdType) _data.ReadInt();
            this.ObjectId = _data.ReadString();
            this.top = _data.ReadFloat();
            this.left = _data.ReadFloat();
            this.right = _data.ReadFloat();
            this.bottom = _data.ReadFloat();
        }

        public IStateCmd Clone()
        {
            // Copies the configured fields only; Finished subscribers are not carried over to the
            // clone.
            return new GrayOutCmd
            {
                Action = this.Action,
                ObjectId = this.ObjectId,
                top = this.top,
                left = this.left,
                right = this.right,
                bottom = this.bottom
            };
        }
    }
}
