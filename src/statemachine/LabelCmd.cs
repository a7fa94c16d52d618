/*
 * A jump target that does nothing by itself. MiniStateMachine scans for a LabelCmd whose Label
 * equals the requested label and resumes there; entering the label raises Finished at once, so
 * execution continues with the step after it.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class LabelCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.Label; } }

        /// <summary>
        /// Compared by exact string equality. If several labels share a name, MiniStateMachine
        /// picks the last one in the list.
        /// </summary>
        public string Label;
        
        public void SetContext(StateMachineContext _ctx)
        {
        }

        public void OnEnter()
        {
            if(Finished != null) Finished();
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
            data.PushInt((int)Type);
            data.PushString(Label);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Label = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new LabelCmd
            {
                Label = Label
            };
        }
    }
}
