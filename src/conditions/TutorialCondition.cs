/*
 * Condition on tutorial keys kept by TutorialManager. It checks either whether a key exists,
 * judged by BoolComp, or how many seconds have passed since a date stored under the key, judged by
 * Comp against FloatValue. Version 1 data lacks FloatValue and Comp, which then keep their current
 * values. No events are registered.
 */
using System;
using UnityEngine;
using aldetor.eventbus;
using aldetor.ui;

using aldetor.statemachine;

namespace aldetor.conditions
{		
	public class TutorialCondition : IGameCondition
	{
        public TutorialConditionType Type = TutorialConditionType.KeyExists;
		public GameConditionBooleanComparator BoolComp = GameConditionBooleanComparator.isTrue;
		/// <summary>
		/// No initializer, so Comp starts as the enum's zero member.
		/// </summary>
		public GameConditionNumericComparator Comp;

		public string Key;
		public float FloatValue = 0;

		public TutorialCondition()
		{
		}

		#region IGameCondition implementation

		public bool Evaluate(StateMachineContext _ctx)
		{
			if (this.Type == TutorialConditionType.KeyExists)
			{
				bool exists = TutorialManager.Instance.ExistsTutorialKey(this.Key);
				return this.BoolComp.eval(exists);
			}

			if (this.Type == TutorialConditionType.TimePassed)
			{
				// When no date is stored under the key, this fixed default is used instead, so the
				// elapsed seconds become very large.
				DateTime keyValue = new DateTime(1970, 1, 1);

				if (TutorialManager.Instance.ExistsTutorialKey<DateTime>(Key))
				{
					keyValue = TutorialManager.Instance.GetTutorialKey<DateTime>(Key, keyValue);
				}

				// The elapsed seconds are compared with FloatValue. For example, a key set 120
				// seconds ago with FloatValue 60 compares 120 against 60.
				double value = (DateTime.UtcNow.Subtract(keyValue).TotalSeconds);
				return this.Comp.eval(value, this.FloatValue);
			}

			return false;
		}

		public SerializableData Serialize()
		{
			SerializableData data = new SerializableData(2);

			data.PushInt((int)StateObjectType.TutorialCondition);
			data.PushInt((int)Type);
			data.PushString(Key);
			data.PushInt((int)BoolComp);
			data.PushFloat(FloatValue);
			data.PushInt((int)Comp);

			return data;
		}

		public void Deserialize(SerializableData _data)
		{
			if (_data.Version == 1)
			{
				Type = (TutorialConditionType)_data.ReadInt ();
				Key = _data.ReadString ();
				BoolComp = (GameConditionBooleanComparator)_data.ReadInt ();
			}

			if (_data.Version == 2)
			{
				Type = (TutorialConditionType)_data.ReadInt ();
				Key = _data.ReadString ();
				BoolComp = (GameConditionBooleanComparator)_data.ReadInt ();
				FloatValue = _data.ReadFloat ();
				Comp = (GameConditionNumericComparator)_data.ReadInt ();
			}
		}
		#endregion

		#region IGameCondition implementation

		public void RegisterEvents()
		{
		}

		public void UnregisterEvents()
		{
		}

		#endregion
	}
}
