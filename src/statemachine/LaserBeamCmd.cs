/*
 * Tells the LaserWeapon on the context's game object to activate, deactivate or retarget its beam,
 * then finishes at once. If the context, its object or the weapon component is missing, the step
 * does nothing but still finishes.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class LaserBeamCmd : IStateCmd
    {
        /// <summary>
        /// Stored as its int value, so reordering these members changes what saved commands do.
        /// </summary>
        public enum LaserBeamCmdType
        {
            Activate, Deactivate, Retarget
        }
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.LaserBeam; } }

        public LaserBeamCmdType ActionType;

        /// <summary>
        /// Set by SetContext; OnEnter tolerates it still being null.
        /// </summary>
        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            if(ctx != null)
            {
                GameObject obj = ctx.ContextGameObject;
                if(obj != null)
                {
                    LaserWeapon weapon = obj.GetComponent<LaserWeapon>();
                    if(weapon != null)
                    {
                        // These are separate checks rather than a switch. A deserialized int
                        // outside the three values matches none of them, and nothing happens.
                        if (ActionType == LaserBeamCmdType.Activate) weapon.ActivateBeam();
                        if (ActionType == LaserBeamCmdType.Deactivate) weapon.DeactivateBeam();
                        if (ActionType == LaserBeamCmdType.Retarget) weapon.Retarget();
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
            data.PushInt((int)ActionType);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            ActionType = (LaserBeamCmdType)_data.ReadInt();
        }

        public IStateCmd Clone()
        {
            return new LaserBeamCmd()
            {
                ActionType = ActionType
            };
        }
    }
}
