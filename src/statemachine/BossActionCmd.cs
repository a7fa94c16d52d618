/*
 * On entry it looks through the weapons on the object that SetContext supplied and turns the
 * matching ones on or off, then raises Finished in the same call, so the command never waits a
 * frame. It keeps no state besides its settings and that context, and does nothing on update or
 * kill. Serialize writes the type tag, then ActionType and Identifier, and Deserialize reads those
 * two back in the same order.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Switches the weapons named Identifier on the context object on or off, then finishes at
    /// once. StateMachine collects the ActivateWeapon identifiers of a boss list, and only those
    /// weapons get a share of the boss DPS.
    /// </summary>
    public class BossActionCmd : IStateCmd
    {
        public enum BossActionType { ActivateWeapon, DeactivateWeapon }

        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.BossAction; } }

        public BossActionType ActionType;
        public string Identifier;

        private StateMachineContext context;

        public void SetContext(StateMachineContext _ctx)
        {
            context = _ctx;
        }

        public void OnEnter()
        {
            // SetContext must run before OnEnter. A context without a game object skips the
            // weapons but still finishes.
            GameObject obj = context.ContextGameObject;
            if (obj != null)
            {
                // Unity's default leaves out inactive children, so weapons on disabled objects are
                // not switched.
                Weapon[] weapons = obj.GetComponentsInChildren<Weapon>();
                for (int i = 0; i < weapons.Length; i++)
                {
                    // Every weapon with this Identifier is switched, so several weapons can toggle
                    // together; if none match, nothing happens.
                    if (weapons[i].Identifier == Identifier)
                    {
                        if (ActionType == BossActionType.ActivateWeapon)
                        {
                            weapons[i].ActivateWeapon();
                        }
                        if (ActionType == BossActionType.DeactivateWeapon)
                        {
                            weapons[i].DeactivateWeapon();
                        }
                    }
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
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            // The enum is stored as its int value, so reordering BossActionType changes what saved
            // data reads back.
            data.PushInt((int)ActionType);
            data.PushString(Identifier);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            ActionType = (BossActionType)_data.ReadInt();
            Identifier = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            // The clone has no context until SetContext is called on it.
            return new BossActionCmd()
            {
                ActionType = ActionType,
                Identifier = Identifier
            };
        }
    }
}
