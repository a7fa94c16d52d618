using System;

namespace aldetor.statemachine
{
    /// <summary>
    /// Blocks tutorial buttons and finishes in the same call. While blocked, only the buttons a
    /// tutorial waits for are allowed; UnblockButtonsCmd lifts the block.
    /// </summary>
    public class BlockButtonsCmd : IStateCmd
    {
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.BlockButtons; } }        

        public void SetContext(StateMachineContext _ctx) { }

        public void OnEnter() {
            TutorialManager.Instance.BlockButtons();
            if(Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            
        }

        /// <summary>
        /// Nothing on kill: a killed sequence runs OnKill of its later UnblockButtonsCmd, which
        /// lifts the block.
        /// </summary>
        public void OnKill() {
            
        }

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}
        
        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.BlockButtons);        
            return data;
        }

        public void Deserialize(SerializableData _data) {
            
        }

        public IStateCmd Clone() {
            return new BlockButtonsCmd();
        }
    } 
}
