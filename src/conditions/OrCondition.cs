/*
 * True when any of its condition lists evaluates true, stopping at the first true list; with no
 * lists it is false. Event registration and weak-reference collection are passed on to every list,
 * in order. Version 2 data stores the list count ahead of the lists, while version 1 data always
 * holds exactly two lists.
 */
using System;
using System.Collections.Generic;

namespace aldetor.conditions
{		
	public class OrCondition : IGameCondition, IHasWeakReference
	{
		public List<GameConditionList> Lists = new List<GameConditionList>();

		public OrCondition()
		{
		}
			
        #region IGameCondition implementation

		public bool Evaluate(statemachine.StateMachineContext _ctx)
        {
			for (int i = 0; i < Lists.Count; i++)
				if (Lists[i].Evaluate(_ctx))
					return true;

			return false;
        }

        public SerializableData Serialize()
        {
			// Always writes version 2, so the count pushed next lets any number of lists be read
			// back.
			SerializableData data = new SerializableData(2);

	        data.PushInt((int)StateObjectType.OrCondition);
			data.PushInt(this.Lists.Count);

			for (int i = 0; i < Lists.Count; i++)
				this.Lists[i].SerializeTo(data);

            return data;
        }

        public void Deserialize(SerializableData _data)
        {
			if (_data.Version == 1)
			{
				// Clearing first makes deserializing replace the existing lists rather than append
				// to them.
				this.Lists.Clear ();
				for (int i = 0; i < 2; i++)
				{
					GameConditionList list = new GameConditionList ();
					list.DeserializeFrom (_data);
					this.Lists.Add (list);
				}
			}
			if (_data.Version == 2)
			{
				this.Lists.Clear ();
				int count = _data.ReadInt ();
				for (int i = 0; i < count; i++)
				{
					GameConditionList list = new GameConditionList ();
					list.DeserializeFrom (_data);
					this.Lists.Add (list);
				}
			}
        }

        public void RegisterEvents()
        {
			for (int i = 0; i < this.Lists.Count; i++)
				this.Lists[i].RegisterEvents();
        }

        public void UnregisterEvents()
        {
			for (int i = 0; i < this.Lists.Count; i++)
				this.Lists[i].UnregisterEvents();
        }

		public List<IWeakReference> GetWeakReferences()
		{
			List<IWeakReference> cons = new List<IWeakReference>();
			for (int i = 0; i < this.Lists.Count; ++i)
				cons.AddRange(this.Lists[i].GetWeakReferences());
			return cons;
		}
		#endregion
	}
}
