/*
 * Fires the ProjectileWeapon on the context's game object from LaunchTransform, then finishes at
 * once. A missing context, object or weapon skips the shot, and Finished is still raised.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class LaunchProjectileCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.LaunchProjectile; } }

        /// <summary>
        /// Passed straight to Shoot. It is written with PushGameObject and read back with an
        /// as-cast, so a stored object that is not a Transform comes back as null.
        /// </summary>
        public Transform LaunchTransform;

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            if (ctx != null)
            {
                GameObject obj = ctx.ContextGameObject;
                if (obj != null)
                {
                    ProjectileWeapon weapon = obj.GetComponent<ProjectileWeapon>();
                    if (weapon != null)
                    {
                        weapon.Shoot(LaunchTransform);
                    }
                }
            }
            // Raised whether or not a shot was made, so the machine never waits on this step.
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
            data.PushGameObject(LaunchTransform);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            LaunchTransform = _data.ReadGameObject() as Transform;
        }

        public IStateCmd Clone()
        {
            return new LaunchProjectileCmd()
            {
                LaunchTransform = LaunchTransform
            };
        }
    }
}
