/*
 * Sets or clears the named signal in TutorialManager, then finishes at once, so the step takes no
 * time.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class SignalCmd : IStateCmd
    {
        /// <summary>
        /// Stored as an int, so member order must stay stable for saved data.
        /// </summary>
        public enum SignalCmdType { Clear, Set }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.Signal; } }

        public SignalCmdType ActionType;
        public string Signal;

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            if(ActionType == SignalCmdType.Clear)
            {
                TutorialManager.Instance.ClearSignal(Signal);
            }
            // Separate checks: a value outside the enum does nothing, and the step still finishes.
            if(ActionType == SignalCmdType.Set)
            {
                TutorialManager.Instance.SetSignal(Signal);
            }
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
            // The layout is the type, the action as an int, then the signal name.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushInt((int)ActionType);
            data.PushString(Signal);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            ActionType = (SignalCmdType)_data.ReadInt();
            Signal = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new SignalCmd()
            {
                ActionType = ActionType,
                Signal = Signal
            };
        }
    }
}
