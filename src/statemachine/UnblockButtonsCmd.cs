/*
 * A state-machine command that tells TutorialManager to unblock buttons and finishes immediately
 * on entry. It has no fields, so its serialized form holds only the command type id and
 * Deserialize reads nothing.
 */
using System;

namespace aldetor.statemachine
{
    public class UnblockButtonsCmd : IStateCmd
    {
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.UnblockButtons; } }        

        public void SetContext(StateMachineContext _ctx) { }

        public void OnEnter() {
            TutorialManager.Instance.UnblockButtons();
            if(Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            
        }

        /// <summary>
        /// OnKill unblocks as well, so the buttons get unblocked whether the command is entered or
        /// killed.
        /// </summary>
        public void OnKill() {
            TutorialManager.Instance.UnblockButtons();
        }

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}
        
        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.UnblockButtons);        
            return data;
        }

        public void Deserialize(SerializableData _data) {
            
        }

        public IStateCmd Clone() {
            return new UnblockButtonsCmd();
        }
    } 
}
