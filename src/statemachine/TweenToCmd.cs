/*
 * A state-machine command that moves the context's target to a fixed position and Euler rotation,
 * either at once or over Duration seconds. SetContext must run before OnEnter, because both paths
 * read or write through the context. OnEnter builds two Vector3Easing objects starting from the
 * current pose. OnUpdate advances both by the frame delta, applies the result, and raises Finished
 * when the position easing reports its end.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
    public class TweenToCmd : IStateCmd
    {
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.TweenTo; } }

        public Vector3 Position;
        public Vector3 Rotation;
        public util.SplineEasing Easing;
        public float Duration;

        private StateMachineContext context;
        private util.Vector3Easing positionEasing;
        private util.Vector3Easing rotationEasing;

        public void SetContext(StateMachineContext _ctx) {
            context = _ctx;
        }

        public void OnEnter() {
            // A zero or negative Duration snaps to the target and finishes inside OnEnter. No
            // easing is created, so OnUpdate then does nothing.
            if (Duration <= 0f) {
                context.ApplyPosition(Position, Quaternion.Euler(Rotation));
                if(Finished != null) {
                    Finished();
                }
            } else {
                Vector3 startPos = context.GetPosition();
                Quaternion startRot = context.GetRotation();
                positionEasing = new util.Vector3Easing(startPos, Position, Duration, Easing);
                // Rotation is eased as Euler angles, not as a quaternion. Each start angle is moved
                // to lie within 180 degrees of its target so it turns the short way.
                Vector3 startEuler = startRot.eulerAngles;
                // Example: target y = 10 and current y = 350. DeltaAngle(10, 350) is -20, so the
                // start becomes -10 and the tween turns 20 degrees instead of 340.
                startEuler = Rotation + new Vector3(Mathf.DeltaAngle(Rotation.x, startEuler.x), Mathf.DeltaAngle(Rotation.y, startEuler.y), Mathf.DeltaAngle(Rotation.z, startEuler.z));
                rotationEasing = new util.Vector3Easing(startEuler, Rotation, Duration, Easing);
            }
        }

        public void OnUpdate(float _dt) {
            if (positionEasing != null && rotationEasing != null) {
                positionEasing.Increase(_dt);
                rotationEasing.Increase(_dt);
                context.ApplyPosition(positionEasing.Current, Quaternion.Euler(rotationEasing.Current));
                // Both easings get the same Duration and the same delta, and only the position one
                // is checked. Both are then cleared, so Finished fires once and later updates do
                // nothing.
                if (positionEasing.EndReached == true) {
                    positionEasing = null;
                    rotationEasing = null;
                    if(Finished != null) {
                        Finished();
                    }
                }
            }
        }

        /// <summary>
        /// Killing mid-tween leaves the pose where the last update put it.
        /// </summary>
        public void OnKill() {

        }
        
        public void OnDrawGizmo(Transform _transform, bool _selected) { ;}

        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TweenTo);
            data.PushVector(Position);
            data.PushVector(Rotation);
            data.PushInt((int)Easing);
            data.PushFloat(Duration);
            return data;
        }

        /// <summary>
        /// No version is read, so the fields must come back in the same order Serialize pushed
        /// them.
        /// </summary>
        public void Deserialize(SerializableData _data) {
            Position = _data.ReadVector();
            Rotation = _data.ReadVector();
            Easing = (util.SplineEasing)_data.ReadInt();
            Duration = _data.ReadFloat();
        }

        public IStateCmd Clone() {
            return new TweenToCmd {
                Position = Position,
                Rotation = Rotation,
                Easing = Easing,
                Duration = Duration
            };
        }
    } 
}
