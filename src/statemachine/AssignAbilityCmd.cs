using System;
using UnityEngine;
using aldetor.config;

namespace aldetor.statemachine
{
    /// <summary>
    /// Puts Ability into the ability slot Slot (null empties the slot), then finishes at once.
    /// </summary>
    public class AssignAbilityCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.AssignAbility; } }

        public int Slot;
        public PlayerShipAbilityConfig Ability;

        public void SetContext(StateMachineContext _ctx)
        {

        }

        public void OnEnter()
        {
            // With events, as AbilityMenuScreen assigns, so the ability UI shows the new slot.
            AbilityManager.Instance.AssignAbility(Slot, Ability, true);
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
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushInt(Slot);
            data.PushGameObject(Ability);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Slot = _data.ReadInt();
            Ability = _data.ReadGameObject() as PlayerShipAbilityConfig;
        }

        public IStateCmd Clone()
        {
            // The ability config is shared with the clone, not copied.
            return new AssignAbilityCmd()
            {
                Slot = Slot,
                Ability = Ability
            };
        }
    }
}
