/*
 * A state-machine command that registers a callback with TutorialManager for the button named by
 * ButtonId and raises Finished when that callback runs. It does nothing per frame or when killed,
 * so nothing here withdraws the registration.
 */
using System;

namespace aldetor.statemachine
{
    public class WaitForButtonCmd : IStateCmd
    {              
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.WaitForButton; } }        

        public string ButtonId;

        public void SetContext(StateMachineContext _ctx) { }

        public void OnEnter() {
            // The callback checks Finished when it runs, not when it is registered, so handlers
            // attached after OnEnter still receive it.
            TutorialManager.Instance.WaitForTutorialButton(ButtonId, () => {
                if(Finished != null) {
                    Finished();
                }
            });
        }

        public void OnUpdate(float _dt) {
            
        }

        public void OnKill() {
            
        }

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}
        
        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForButton);
            data.PushString(ButtonId);
            return data;
        }

        public void Deserialize(SerializableData _data) {
            ButtonId = _data.ReadString();
        }

        public IStateCmd Clone() {
            return new WaitForButtonCmd {
                ButtonId = ButtonId
            };
        }
    } 
}
