/*
 * Tracks the latest RewardStateEvent and is true when that event's animation state matches the
 * stage chosen in RewardState. Events arrive only between RegisterEvents and UnregisterEvents.
 * Until the first one arrives, Evaluate returns false.
 */
using System;
using UnityEngine;
using aldetor.ui;

using aldetor.statemachine;
using aldetor.eventbus;

namespace aldetor.conditions
{		
	public class RewardStateCondition : IGameCondition
	{
		public enum RewardStates
		{
			Done,
			ShipPart,
		}

		public PremiumRewardScreen.AnimOrder State = PremiumRewardScreen.AnimOrder.Opening;
        public RewardStates RewardState = RewardStates.Done;

		private bool dataValid = false;
		private PremiumRewardScreen.AnimOrder currentState;

		public RewardStateCondition()
		{
		}

		#region IGameCondition implementation

		public bool Evaluate(StateMachineContext _ctx)
		{
			if (this.dataValid)
			{
				// Each RewardStates member is matched to the AnimOrder member of the same name.
				// Any other current state gives false.
				if (this.RewardState == RewardStates.Done && this.currentState == PremiumRewardScreen.AnimOrder.Done)
					return true;
                if (this.RewardState == RewardStates.ShipPart && this.currentState == PremiumRewardScreen.AnimOrder.ShipPart)
					return true;
			}

			return false;
		}

		public SerializableData Serialize()
		{
			SerializableData data = new SerializableData(2);

			data.PushInt((int)StateObjectType.RewardStateCondition);
			data.PushInt((int)State);
            data.PushInt((int)RewardState);

			return data;
		}

		public void Deserialize(SerializableData _data)
		{
            if (_data.Version == 1)
			    State = (PremiumRewardScreen.AnimOrder)_data.ReadInt();

            // Version 1 data lacks RewardState, which then keeps its current value (Done by
            // default).
            if (_data.Version == 2)
            {
                State = (PremiumRewardScreen.AnimOrder)_data.ReadInt();
                RewardState = (RewardStates)_data.ReadInt();
            }
		}

		public void RegisterEvents()
		{
			EventBus.Instance.Register<RewardStateEvent>(this.onRewardState);
		}

		private void onRewardState(RewardStateEvent _event)
		{
			this.dataValid = true;
			this.currentState = _event.State;
		}

		public void UnregisterEvents()
		{
			EventBus.Instance.Unregister<RewardStateEvent>(this.onRewardState);
		}
		#endregion
	}
}
