/*
 * State command that, on entry, sets, adds to or subtracts from a named numeric variable in the
 * state machine context, then reports Finished at once. Without a context set through SetContext
 * it changes nothing but still finishes. Serialize writes a leading integer followed by name,
 * action and value, and Deserialize reads the last three back in that order.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class ContextVariableCmd : IStateCmd
    {
        public enum ContextVariableAction
        {
            Set,
            Add,
            Subtract
        }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.ContextVariable; } }
        private StateMachineContext ctx;
        public string VariableName;
        public ContextVariableAction Action;
        public double Value;

        public void SetContext(StateMachineContext _ctx)
        {
            this.ctx = _ctx;
        }

        public void OnEnter()
        {
            if (ctx != null)
            {
                if (Action == ContextVariableAction.Set)
                {
                    ctx.StoreVariable(VariableName, Value);
                }

                if (Action == ContextVariableAction.Add)
                {
                    object tmp = ctx.GetVariable(VariableName);
                    // Add and Subtract change only an existing double; a missing variable or one
                    // holding another type is left as is. With 10.0 stored, Subtract with Value
                    // 2.5 stores 7.5.
                    if (tmp is double)
                    {
                        ctx.StoreVariable(VariableName, (double)tmp + Value);
                    }
                }

                if (Action == ContextVariableAction.Subtract)
                {
                    object tmp = ctx.GetVariable(VariableName);
                    if (tmp is double)
                    {
                        ctx.StoreVariable(VariableName, (double)tmp - Value);
                    }
                }
            }

            if (Finished != null)
            {
                // Raised even when no variable was changed.
                Finished();
            }
        }

        public void OnUpdate(float _dt) { }

        public void OnKill() { }

        public void OnDrawGizmo(Transform _transform, bool _selected) { }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt(28);
            data.PushString(this.VariableName);
            data.PushInt((int) this.Action);
            data.PushDouble(this.Value);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            VariableName = _data.ReadString();
            Action = (ContextVariableAction) _data.ReadInt();
            Value = _data.ReadDouble();
        }

        public IStateCmd Clone()
        {
            // A clone keeps the configuration but has no context or Finished subscribers until
            // SetContext is called and handlers are attached.
            return new ContextVariableCmd
            {
                VariableName = this.VariableName,
                Action = this.Action,
                Value = this.Value
            };
        }
    }
}
