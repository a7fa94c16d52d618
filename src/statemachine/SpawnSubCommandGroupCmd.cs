/*
 * Runs as one step of a state machine: it asks its context to start a named sub command group,
 * then reports itself finished within the same OnEnter call. SetContext must be called before
 * OnEnter; if it is not, nothing is spawned but Finished still fires. Serialize writes the command
 * type first, and StateCmdList reads that type before it hands the data to Deserialize. The
 * remaining fields follow in the order Deserialize reads them back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor.statemachine
{
    public class SpawnSubCommandGroupCmd : IStateCmd, IHasWeakReference
    {
        public event System.Action Finished;

        public string Identifier;
        public WeakCommandGroupReference CommandGrpReference = new WeakCommandGroupReference();
        public bool DestroyChilds;
        private StateMachineContext ctx;

        public StateCmdType Type { get { return StateCmdType.SpawnSubCommandGroup; } }

        public void SetContext (StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter ()
        {
            // A missing context or reference skips only the spawn; the step still completes below.
            if (ctx != null && CommandGrpReference != null)
            {
                ctx.SpawnSubCommandGroup(Identifier, CommandGrpReference, DestroyChilds);
            }
            if (Finished != null)
            {
                Finished();
            }
        }

        public void OnUpdate (float _dt)
        {
        }

        public void OnKill ()
        {

        }

        public void OnDrawGizmo (Transform _transform, bool _selected)
        {

        }

        public SerializableData Serialize ()
        {
            SerializableData data = new SerializableData(2);
            data.PushInt((int)StateCmdType.SpawnSubCommandGroup);
            data.PushBool(DestroyChilds);
            data.PushString(Identifier);
            CommandGrpReference.SerializeTo(data);
            return data;
        }

        public void Deserialize (SerializableData _data)
        {
            // Version 1 data holds a game object slot where the group reference now goes. It is
            // read and dropped so the reader reaches the next fields, and CommandGrpReference
            // keeps its default.
            if (_data.Version == 1)
            {
                _data.ReadGameObject();
                DestroyChilds = _data.ReadBool();
                Identifier = _data.ReadString();
            }
            if (_data.Version == 2)
            {
                DestroyChilds = _data.ReadBool();
                Identifier = _data.ReadString();
                CommandGrpReference = WeakCommandGroupReference.From(_data);
            }
        }

        public IStateCmd Clone ()
        {
            return new SpawnSubCommandGroupCmd() { CommandGrpReference = this.CommandGrpReference, DestroyChilds = this.DestroyChilds, Identifier = this.Identifier };
        }

        public List<IWeakReference> GetWeakReferences ()
        {
            List<IWeakReference> res = new List<IWeakReference>();
            res.Add(this.CommandGrpReference);
            return res;
        }
    }
}
