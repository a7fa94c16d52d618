/*
 * Game condition contract: evaluated against a StateMachineContext, stored as SerializableData,
 * with hooks for registering and unregistering events.
 */
using aldetor.statemachine;
using UnityEngine;

namespace aldetor.conditions {
    public interface IGameCondition {
        bool Evaluate(StateMachineContext _ctx);
        SerializableData Serialize();
        
        void Deserialize(SerializableData _data);

        void RegisterEvents();
        void UnregisterEvents();
    }
}
