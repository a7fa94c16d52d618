/*
 * A state machine step that passes its command group to the level context to trigger it, then
 * finishes immediately. Gold and silver chest groups are not passed on.
 */
using UnityEngine;
using aldetor.config;

namespace aldetor.statemachine
{
    public class TriggerGroupCmd : IStateCmd
    {
        public event System.Action Finished;

        public CommandGroup Group;
        public InstantBoostConfig InstantBoost;

        public StateCmdType Type { get { return StateCmdType.TriggerGroup; } }

        public void SetContext (StateMachineContext _ctx)
        {
        }

        public void OnEnter ()
        {
            if (this.Group.Type == CommandGroup.CommandGroupType.GoldChest ||
                this.Group.Type == CommandGroup.CommandGroupType.SilverChest)
            {
            }
            else if (LevelContext.Instance != null)
            {
                // Without a level context the group is not triggered, but the step still finishes.
                LevelContext.Instance.TriggerGroup(this.Group);
            }

            if (this.Finished != null)
            {
                this.Finished();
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
            data.PushInt((int)StateCmdType.TriggerGroup);
            data.PushGameObject(Group);
            data.PushGameObject(InstantBoost);

            return data;
        }

        public void Deserialize (SerializableData _data)
        {
            // Version 1 records carry only the group, so InstantBoost is not set. Version 2 reads
            // both fields in the order Serialize writes them, and any other version leaves both
            // fields unchanged.
            if (_data.Version == 1)
            {
                Group = _data.ReadGameObject() as CommandGroup;
            }
            if (_data.Version == 2)
            {
                Group = _data.ReadGameObject() as CommandGroup;
                InstantBoost = _data.ReadGameObject() as InstantBoostConfig;
            }
        }

        public IStateCmd Clone ()
        {
            return new TriggerGroupCmd() { Group = this.Group, InstantBoost = this.InstantBoost };
        }
    }
}
