/*
 * Compares the current time with a fixed moment, both converted to Unix time, using Comp.
 * LocalTime switches the current time from UTC to the device's local clock. Time is stored as a
 * Unix-time int and rebuilt from it when read. No events are registered.
 */
using System;
using UnityEngine;
using aldetor.util;



namespace aldetor.conditions
{		
	public class TimeCondition : IGameCondition
	{
		public bool LocalTime = false;
		public DateTime Time;
		public GameConditionNumericComparator Comp = GameConditionNumericComparator.equals;

		public TimeCondition()
		{
		}

		#region IGameCondition implementation

		public bool Evaluate(statemachine.StateMachineContext _ctx)
		{
			DateTime now = DateTime.UtcNow;
			if (this.LocalTime)
				now = DateTime.Now;
			// The current time is the first operand, so Comp reads as "now compared to Time".
			return Comp.eval(now.ToUnixtime(), this.Time.ToUnixtime());
		}

		public SerializableData Serialize()
		{
			SerializableData data = new SerializableData(1);

			data.PushInt((int)StateObjectType.TimeCondition);
			data.PushBool (this.LocalTime);
			data.PushInt (this.Time.ToUnixtime());
			data.PushInt((int)Comp);

			return data;
		}

		public void Deserialize(SerializableData _data)
		{
			if (_data.Version == 1)
			{
				LocalTime = _data.ReadBool();
				Time = _data.ReadInt().FromUnixtime ();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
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
