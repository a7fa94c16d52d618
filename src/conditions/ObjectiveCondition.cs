/*
 * Condition on objective progress, polled from ObjectivesManager on every evaluation. It checks
 * one of three things: whether one objective type is completed, how many objectives are completed,
 * or whether objectives are active. ConditionType selects the check. BooleanComp judges the two
 * yes/no checks and NumericComp judges the count. Serialize writes version 2. Version 1 data has
 * no ConditionType or NumericComp, so reading it leaves those two fields unchanged. No events are
 * registered.
 */
using System;
using UnityEngine;
using aldetor.config;
using aldetor.statemachine;
using aldetor.objectives;


namespace aldetor.conditions
{		
	public class ObjectiveCondition : IGameCondition
	{
		public enum ObjectiveConditionType
		{
			ObjectiveCompletd,
			ObjectiveCount,
			ObjectivesActivated
		}

		public ObjectiveConditionType ConditionType = ObjectiveConditionType.ObjectiveCompletd;
		public ObjectiveConfig.ObjectiveType ObjectiveType = ObjectiveConfig.ObjectiveType.None;
        /// <summary>
        /// Used only by the ObjectiveCount check, where the completed count is compared against it.
        /// </summary>
        public int Value = 0;
		public GameConditionBooleanComparator BooleanComp = GameConditionBooleanComparator.isTrue;
		public GameConditionNumericComparator NumericComp = GameConditionNumericComparator.equals;

		public ObjectiveCondition()
		{
		}

        #region IGameCondition implementation

		public bool Evaluate(StateMachineContext _ctx)
        {
			if (ConditionType == ObjectiveConditionType.ObjectiveCompletd)
			{
				bool val = ObjectivesManager.Instance.IsObjectiveCompleted(ObjectiveType);
				return BooleanComp.eval(val);
			}

			if (ConditionType == ObjectiveConditionType.ObjectiveCount)
			{
				int count = ObjectivesManager.Instance.CompletedObjectives;
				return NumericComp.eval(count, Value);
			}

			if (ConditionType == ObjectiveConditionType.ObjectivesActivated)
			{
				bool val = ObjectivesManager.Instance.IsActive;
				return BooleanComp.eval(val);
			}

			// Reached only for a ConditionType outside the three enum members, such as one cast
			// from an unknown stored int.
			return false;
        }

        public SerializableData Serialize()
        {
			SerializableData data = new SerializableData(2);

	        data.PushInt((int)StateObjectType.ObjectiveCondition);
			data.PushInt((int)ConditionType);
			data.PushInt((int)ObjectiveType);
            data.PushInt(Value);
			data.PushInt((int)BooleanComp);
			data.PushInt((int)NumericComp);

            return data;
        }

        public void Deserialize(SerializableData _data)
        {
			if (_data.Version == 1)
			{
				ObjectiveType = (ObjectiveConfig.ObjectiveType)_data.ReadInt();
				Value = _data.ReadInt();
				BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
			}

			if (_data.Version == 2)
			{
				ConditionType = (ObjectiveConditionType)_data.ReadInt();
				ObjectiveType = (ObjectiveConfig.ObjectiveType)_data.ReadInt();
				Value = _data.ReadInt();
				BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
				NumericComp = (GameConditionNumericComparator)_data.ReadInt();
			}
        }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }
		#endregion
	}
}
