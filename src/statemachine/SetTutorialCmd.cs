/*
 * Writes one tutorial key through TutorialManager, either a fixed boolean or the current UTC time,
 * then finishes at once. The same write also runs when the state machine is killed.
 */
using System;
using UnityEngine;
using aldetor.config;

namespace aldetor.statemachine
{
    public class SetTutorialCmd : IStateCmd
    {
        /// <summary>
        /// Set is the only action. DataAction is still checked, so any other stored value makes the
        /// step do nothing.
        /// </summary>
        public enum TutorialDataAction { Set }
        /// <summary>
        /// Stored as an int after DataAction, so member order must stay stable for saved data.
        /// </summary>
        public enum TutorialDataType { Bool, Timestamp }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.SetTutorial; }}
        public TutorialDataAction DataAction;
        public TutorialDataType DataType;
        public string Key;
        public bool BoolVal;

        public void SetContext(StateMachineContext _ctx)
        {

        }

        private void doTutorialAction()
        {
            if (DataAction == TutorialDataAction.Set)
            {
                if (DataType == TutorialDataType.Bool)
                {
                    TutorialManager.Instance.SetTutorialKey(Key, BoolVal);
                }
                // The time is taken when the step runs, not read from stored data, and BoolVal is
                // ignored in this case.
                if (DataType == TutorialDataType.Timestamp)
                {
                    TutorialManager.Instance.SetTutorialKey(Key, DateTime.UtcNow);
                }
            }
        }

        public void OnEnter()
        {
            doTutorialAction();
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt)
        {
        }

        public void OnKill()
        {
            // Runs the same write on kill. For Timestamp keys, the time written is the time of the
            // kill call.
            doTutorialAction();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            // BoolVal is written even for Timestamp keys, keeping one fixed layout: action, type,
            // key, value.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushInt((int)DataAction);
            data.PushInt((int)DataType);
            data.PushString(Key);
            data.PushBool(BoolVal);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            DataAction = (TutorialDataAction)_data.ReadInt();
            DataType = (TutorialDataType)_data.ReadInt();
            Key = _data.ReadString();
            BoolVal = _data.ReadBool();
        }

        public IStateCmd Clone()
        {
            return new SetTutorialCmd()
            {
                DataAction = DataAction,
                DataType = DataType,
                Key = Key,
                BoolVal = BoolVal
            };
        }
    }
}
