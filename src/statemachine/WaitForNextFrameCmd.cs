/*
 * A state-machine command with no data that finishes on the first OnUpdate after it is entered,
 * delaying whatever follows by one update. Its serialized form is just the type id.
 */
using System;

namespace aldetor.statemachine
{
    public class WaitForNextFrameCmd : IStateCmd
    {        
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.WaitForNextFrame; } }        

        public void SetContext(StateMachineContext _ctx) { }

        public void OnEnter() {
           
        }

        /// <summary>
        /// Finished is raised on each update call, not only the first.
        /// </summary>
        public void OnUpdate(float _dt) {
            if (Finished != null) {
                Finished();
            }            
        }

        public void OnKill() {
            
        }

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}

        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForNextFrame);
            return data;
        }

        public void Deserialize(SerializableData _data) {
            
        }

        public IStateCmd Clone() {
            return new WaitForNextFrameCmd();
        }
    } 
}
