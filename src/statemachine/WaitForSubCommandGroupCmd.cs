/*
 * A state-machine command that waits until the context reports that the sub group named by GroupId
 * is inactive, checking on entry and on every update. Without a context it never finishes, because
 * both checks require ctx to be non-null.
 */
using System;

namespace aldetor.statemachine
{
    public class WaitForSubCommandGroupCmd : IStateCmd
    {
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.WaitForSubCommandGroup; } }

        public string GroupId;

        private StateMachineContext ctx;

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter() {
            // A group that is already inactive on entry finishes the command immediately. As long
            // as the group reports active, neither check raises Finished.
            if(ctx != null && ctx.IsSubGroupActive(GroupId) == false) {
                if(Finished != null) {
                    Finished();
                }
            }
        }


        public void OnUpdate(float _dt) {
            if(ctx != null && ctx.IsSubGroupActive(GroupId) == false) {
                if(Finished != null) {
                    Finished();
                }
            }
        }

        public void OnKill() { ;}

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}

        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForSubCommandGroup);
            data.PushString(GroupId);
            return data;
        }

        public void Deserialize(SerializableData _data) {
            // GroupId is read back with no version check, matching the single string Serialize
            // writes after the type id.
            GroupId = _data.ReadString();
        }

        public IStateCmd Clone() {
            return new WaitForSubCommandGroupCmd {
                GroupId = GroupId
            };
        }
    } 
}
