/*
 * Remembers the ids of acknowledged messages in a set that is built lazily from the serialized ack
 * list and then used for all reads and writes. The age checks treat the first ten characters of
 * each id as an integer timestamp, following the summary comments, so old ids can be found and
 * pruned. Serialize and Deserialize move the set's contents through a DataStream behind a version
 * number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.util;

namespace aldetor.transaction.db
{
	[System.Serializable]
	public class MQMessages
	{
		[SerializeField] private List<string> ack = new List<string>();
		private HashSet<string> ackLookup;

		public jsonlong v = new jsonlong();

		public List<string> Messages
		{
			get
			{
				ensureLookup();
				var result = new List<string>();
				// Copied and sorted, so callers get a stable order and can't change the set.
				foreach(var s in ackLookup)
				{
					result.Add(s);
				}
				result.Sort();
				return result;
			}
		}

		private void ensureLookup()
		{
			if(ackLookup==null)
			{
				ackLookup = new HashSet<string>();
				for(int i=0; i<ack.Count; i++)
				{
					ackLookup.Add(ack[i]);
				}
			}
		}

		public int Count
		{
			get
			{
				ensureLookup();
				return ackLookup.Count;
			}
		}

		public void AddMsgId(string _id)
		{
			ensureLookup();
			// The HashSet ignores a repeated id.
			ackLookup.Add(_id);
		}

		public bool Contains(string _id)
		{
			ensureLookup();
			return ackLookup.Contains(_id);
		}

		/// <summary>
		/// We assume the id's are assembled like "[timestamp][guid]"
		/// and therefore can comapared to determine age.
		/// </summary>
		/// <param name="_timestamp">_timestamp.</param>
		public bool HasBefore(int _timestamp)
		{
			ensureLookup();
			foreach(var id in ackLookup)
			{
				string ts = id.Substring(0, 10);
				int tsi = 0;
				// Ids whose first ten characters don't parse as an int are skipped.
				if(int.TryParse(ts, out tsi))
				{
					if(tsi<_timestamp)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// We assume the id's are assembled like "[timestamp][guid]"
		/// and therefore can comapared to determine age.
		/// </summary>
		/// <param name="_timestamp">_timestamp.</param>
		public bool RemoveAllBefore(int _timestamp)
		{
			ensureLookup();

			var list = new List<string>();
			foreach(var id in ackLookup)
			{
				list.Add(id);
			}

			// Sorting puts equal-length numeric prefixes in ascending order, which lets the loop
			// stop at the first parsed prefix that is not below _timestamp. Example: ids
			// 1600000000a and 1600000100b with _timestamp 1600000050 remove the first, stop at the
			// second and return true.
			list.Sort();
			int removed = 0;

			for(int i=0; i<list.Count; i++)
			{
				string ts = list[i].Substring(0, 10);
				int tsi = 0;
				if(int.TryParse(ts, out tsi))
				{
					if (tsi < _timestamp)
					{
						ackLookup.Remove(list[i]);
						removed++;
					} else
					{
						break;
					}
				}
			}

			return (removed>0);
		}

		public void Serialize(DataStream _stream)
		{
			ensureLookup();

			//
			// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
			// 

			_stream.Write(1);

			var list = new List<string>();
			// Written in the set's enumeration order, which is not sorted.
			foreach (var id in ackLookup)
			{
				list.Add(id);
			}

			_stream.Write(list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				_stream.Write(list[i]);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			ensureLookup();

			int version = _stream.ReadInt();

			switch (version)
			{
				case 1:

					var count = _stream.ReadInt();

					// The stream's contents replace the set; any version other than 1 leaves it
					// unchanged.
					ackLookup.Clear();

					for (int i = 0; i < count; i++)
					{
						ackLookup.Add(_stream.ReadString());
					}

					break;
			}
		}


	}
}
