/*
 * A state-machine command that finishes after Duration seconds of summed frame deltas, or never
 * when Infinite is set. OnEnter resets the timer, so a reused instance counts again from zero.
 */
using System;

namespace aldetor.statemachine
{
    public class WaitCmd : IStateCmd
    {
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.Wait; } }

        public float Duration;
        public bool Infinite;
        
        private float elapsedTime;

        public void SetContext(StateMachineContext _ctx) { }

        public void OnEnter() {
            elapsedTime = 0f;
        }

        public void OnUpdate(float _dt) {
            if (Infinite == false) {
                elapsedTime += _dt;
                // Example: Duration 1.0 with 0.4-second frames reaches 1.2 on the third update and
                // fires. A Duration of zero fires on the first update, not in OnEnter. Finished is
                // raised again on every later update for as long as OnUpdate keeps being called.
                if (elapsedTime >= Duration) {
                    if(Finished != null) {
                        Finished();
                    }
                }
            }
        }

        public void OnKill() { ;}

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}

        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.Wait);
            data.PushFloat(Duration);
            data.PushBool(Infinite);
            return data;
        }

        public void Deserialize(SerializableData _data) {
            // Only version 1 is read. Any other version leaves Duration and Infinite at their
            // current values.
            if (_data.Version == 1) {
                Duration = _data.ReadFloat();
                Infinite = _data.ReadBool();
            }
        }

        public IStateCmd Clone() {
            return new WaitCmd {
                Duration = Duration,
                Infinite = Infinite
            };
        }
    } 
}
