/*
 * A state-machine command that finishes once TutorialManager.CheckSignal reports true for its
 * Signal string. It tests once on entry and then on every update. Killing it needs no cleanup,
 * because it registers nothing.
 */
using System;

namespace aldetor.statemachine
{
    public class WaitForSignalCmd : IStateCmd
    {              
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.WaitForSignal; } }        

        public string Signal;

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter() {
            // When the signal is already set on entry, Finished fires here rather than one update
            // later.
            if(TutorialManager.Instance.CheckSignal(Signal) == true) {
                if(Finished != null) {
                    Finished();
                }
            } 
        }

        public void OnUpdate(float _dt) {
            if (TutorialManager.Instance.CheckSignal(Signal) == true) {
                if (Finished != null) {
                    Finished();
                }
            }
        }

        public void OnKill() { ;}

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}
        
        /// <summary>
        /// Signal is the only value written after the type id. Deserialize reads it back with no
        /// version check.
        /// </summary>
        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForSignal);
            data.PushString(Signal);
            return data;
        }

        public void Deserialize(SerializableData _data) {
            Signal = _data.ReadString();
        }

        public IStateCmd Clone() {
            return new WaitForSignalCmd {
                Signal = Signal
            };
        }
    } 
}
