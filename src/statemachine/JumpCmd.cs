/*
 * A conditional jump step. On enter it evaluates its condition list against the context; when the
 * list holds, it asks the context to jump to JumpLabel, and otherwise it finishes so the machine
 * moves on to the next step. Its weak references are exactly those of its condition list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.conditions;

namespace aldetor.statemachine
{
    public class JumpCmd : IStateCmd, IHasWeakReference
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.Jump; } }

        public string JumpLabel;
        public GameConditionList Condition = new GameConditionList();

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            // When the jump is taken, Finished is not raised. In MiniStateMachine the jump arrives
            // through the context's JumpSignal and selects the matching LabelCmd instead of the
            // next index.
            if (Condition.Evaluate(ctx))
            {
                ctx.Jump(JumpLabel);
            }
            else if(Finished != null) Finished();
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
            data.PushString(JumpLabel);
            Condition.SerializeTo(data);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            JumpLabel = _data.ReadString();
            // The condition list reads its own entries after the label, mirroring SerializeTo.
            Condition.DeserializeFrom(_data);
        }

        public IStateCmd Clone()
        {
            // The condition list is duplicated for the copy, not shared.
            return new JumpCmd
            {
                JumpLabel = JumpLabel,
                Condition = Condition.Clone()
            };
        }

        public List<IWeakReference> GetWeakReferences()
        {
            return Condition.GetWeakReferences();
        }
    }
}
