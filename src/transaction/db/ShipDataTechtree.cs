/*
 * Maps string ids to integer levels, seeded lazily from a serialized JSON key/value list and
 * afterwards held only in a dictionary. GetLevel treats unknown ids as level 0, AddLevel adds a
 * delta, and Serialize and Deserialize carry the pairs through a DataStream behind a version
 * number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction.db
{
	[System.Serializable]
	public class ShipDataTechtree
	{
		[SerializeField]
		private List<TechtreeEntryJson> data = new List<TechtreeEntryJson>();

		private Dictionary<string, int> lookup;

		[System.Serializable]
		public class TechtreeEntryObject
		{
			public int level;
		}

		/// <summary>
		/// This is for the JSON Helper Class:
		/// </summary>
		[System.Serializable]
		public class TechtreeEntryJson
		{
			public string k;
			public TechtreeEntryObject v;
		}

		private void ensureLookup()
		{
			if(lookup==null)
			{
				lookup = new Dictionary<string, int>();

				for(int i=0; i<data.Count; i++)
				{
					// Keys must be unique or Add throws, and every entry needs a non-null v.
					lookup.Add(data[i].k, data[i].v.level);
				}
			}
		}

		public int GetLevel(string _id)
		{
			ensureLookup();

			if(lookup.ContainsKey(_id))
			{
				return lookup[_id];
			}
			return 0;
		}

		public void AddLevel(string _id, int _val)
		{
			ensureLookup();

			if(!lookup.ContainsKey(_id))
			{
				lookup.Add(_id, 0);
			}

			// Adds a delta instead of setting a value, so AddLevel with 2 and then 3 gives 5; a
			// negative value lowers the level.
			lookup[_id] += _val;
		}

		public void Serialize(DataStream _stream)
		{
			ensureLookup();

			//
			// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
			// 
			_stream.Write(1);

			_stream.Write(lookup.Count);
			foreach(string key in lookup.Keys)
			{
				_stream.Write(key);
				_stream.Write(lookup[key]);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			ensureLookup();
			int version = _stream.ReadInt();

			switch (version)
			{
				case 1:
					// Pairs from the stream replace all held levels; other versions leave them
					// unchanged.
					lookup.Clear();
					int count = _stream.ReadInt();

					for (int i = 0; i < count; i++)
					{
						lookup.Add(_stream.ReadString(), _stream.ReadInt());
					}
					break;
			}
		}
	}
}
