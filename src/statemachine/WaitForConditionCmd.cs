/*
 * A state-machine command that finishes once its GameConditionList evaluates true against the
 * context. OnEnter registers the conditions' events and checks once, and OnUpdate checks every
 * frame. Whichever check sees true unregisters the events before raising Finished, and OnKill
 * unregisters them too. SetContext must run first so that Evaluate receives the context.
 */
using System;
using System.Collections.Generic;
using aldetor.conditions;

namespace aldetor.statemachine
{
    public class WaitForConditionCmd : IStateCmd, IHasWeakReference
    {        
        public event Action Finished;

        public StateCmdType Type { get { return StateCmdType.WaitForCondition; } }        
                        
        public GameConditionList Conditions = new GameConditionList();

        private StateMachineContext ctx;
        
        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter() {
            Conditions.RegisterEvents();
            // Checking on entry finishes immediately when the conditions already hold, without
            // waiting for an update.
            if(Conditions.Evaluate(ctx) == true) {
                Conditions.UnregisterEvents();
                if(Finished != null) {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt) {
            // No flag records success, so while updates continue, each true evaluation unregisters
            // again and raises Finished again.
            if(Conditions.Evaluate(ctx) == true) {
                Conditions.UnregisterEvents();
                if(Finished != null) {
                    Finished();
                }
            }
        }

        public void OnKill() {
            Conditions.UnregisterEvents();
        }

        public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) { ;}
        
        public SerializableData Serialize() {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForCondition);            
            Conditions.SerializeTo(data);
            return data;
        }

        /// <summary>
        /// No version number is read here; the condition list reads its own data.
        /// </summary>
        public void Deserialize(SerializableData _data) {
            Conditions.DeserializeFrom(_data);
        }

        public IStateCmd Clone() {
            // The condition list is duplicated for the copy, not shared.
            return new WaitForConditionCmd {
                Conditions = Conditions.Clone()
            };
        }

        public List<IWeakReference> GetWeakReferences() {
            return Conditions.GetWeakReferences();
        }
    } 
}
