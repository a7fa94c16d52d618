/*
 * Makes the context's game object destroy itself through its Destructible component, then finishes
 * at once. The command holds no data beyond its type.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class SelfDestructCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.SelfDestruct; } }

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            // With no context or no object, the destruction is skipped but Finished still fires.
            if (ctx != null)
            {
                GameObject obj = ctx.ContextGameObject;
                if (obj != null)
                {
                    Destructible dest = obj.GetComponent<Destructible>();
                    dest.SelfDestruct();
                }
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
            // Only the type is written, so Deserialize has nothing to read.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            
        }

        public IStateCmd Clone()
        {
            // There are no fields to copy; the new instance receives its own context through
            // SetContext.
            SelfDestructCmd tmp = new SelfDestructCmd
            {
            };
            return tmp;
        }
    }
}
