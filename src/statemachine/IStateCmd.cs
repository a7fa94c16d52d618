/*
 * State machine command contract. It receives a context, has the hooks OnEnter, OnUpdate with a
 * time step, OnKill and gizmo drawing, exposes a Finished event, and can serialize, deserialize
 * and clone itself.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine {
	public interface IStateCmd {
		StateCmdType Type {
			get;
		}

		event Action Finished;

		void SetContext(StateMachineContext _ctx);
		void OnEnter();
		void OnUpdate(float _dt);
		void OnKill();
		void OnDrawGizmo(Transform _transform, bool _selected);

		SerializableData Serialize();
		void Deserialize(SerializableData _data);
		IStateCmd Clone();
	}
}
