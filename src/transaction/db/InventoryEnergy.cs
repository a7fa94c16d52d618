/*
 * Tracks stored energy for each energy type, and regenerating types also gain energy over time
 * since their last change. Entries live in a dictionary that is built lazily from the serialized
 * JSON list, or replaced by Deserialize. Reads take the stored count, add regeneration since
 * lastUsage and cap the sum at the configured maximum. AddEnergy and ReduceEnergy fold that
 * current amount back into the stored count, then move lastUsage forward, so regeneration restarts
 * from that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;
using aldetor.util;

namespace aldetor.transaction.db
{
	[System.Serializable]
	public class InventoryEnergy
	{
		public enum EnergyTypes
		{
			EventEnergy = 0,
			DailyEnergy = 1
		}

		[SerializeField]
		private List<EnergyEntryJson> data = new List<EnergyEntryJson>();

		private Dictionary<EnergyTypes, EnergyEntry> lookup;

		[System.Serializable]
		public class EnergyEntry
		{
			public EnergyTypes type;
			public int lastUsage;
			public float count;
		}

		/// <summary>
		/// This is for the JSON Helper Class:
		/// </summary>
		[System.Serializable]
		public class EnergyEntryJson
		{
			public string k;
			public EnergyEntry v;
		}

		/// <summary>
		/// A type seen for the first time gets a new entry with count 0 and lastUsage 0, so callers
		/// always receive an entry.
		/// </summary>
		public EnergyEntry getEntry(EnergyTypes _type)
		{
			ensureLookup();
			if (!lookup.ContainsKey(_type))
			{
				EnergyEntry entry = new EnergyEntry();
				entry.type = _type;
				entry.count = 0;
				entry.lastUsage = 0;
				lookup.Add(_type, entry);
			}
			return lookup[_type];
		}

		private float getGeneratedEnergy(EnergyTypes _type, DateTime _ts)
		{
			EnergyEntry entry = getEntry(_type);
			EnergyConfig cfg = ItemManager.Instance.GetConfigByType(_type);

			if(cfg.IsRegenerating)
			{
				DateTime date = DateTimeUtil.FromUnixtime(entry.lastUsage);
				// Negative when _ts is earlier than the last change; clamping it to zero means a
				// clock that runs backwards never removes energy.
				double duration = _ts.Subtract(date).TotalSeconds;
				if(duration<0)
				{
					duration = 0;
				}
				// Example: 20 seconds since the last change at a rate of 0.25 gives 5.
				double regenerated = (duration * cfg.RegenrationRate);
				return (float)regenerated;
			}


			return 0;
		}

		public float GetEnergyCount(EnergyTypes _type, DateTime _timestamp)
		{
			EnergyConfig cfg = ItemManager.Instance.GetConfigByType(_type);
			EnergyEntry entry = getEntry(_type);

			// A count already at or above the maximum is returned as it is, so a count pushed past
			// the cap by AddEnergy is not cut back.
			if(entry.count>=cfg.Maximum)
			{
				return entry.count;
			}

			float count = entry.count;
			count += getGeneratedEnergy(_type, _timestamp);

			// Example: stored 3, maximum 10 and 5 regenerated gives 8; with 13 regenerated the
			// result is capped at 10.
			return Mathf.Min(count, (float)cfg.Maximum);
		}

		public void AddEnergy(EnergyTypes _type, float _amount, DateTime _timestamp)
		{
			float count = GetEnergyCount(_type, _timestamp);
			EnergyEntry entry = getEntry(_type);
			// The current amount already includes regeneration up to _timestamp, and moving
			// lastUsage below keeps that time from being counted twice. The sum is not capped.
			entry.count = count + _amount;

			int ts = DateTimeUtil.ToUnixtime(_timestamp);
			// lastUsage only moves forward; an older _timestamp still changes the count but leaves
			// the regeneration start where it was.
			if (ts > entry.lastUsage)
			{
				entry.lastUsage = ts;
			}
		}

		public bool IsGenerating(EnergyTypes _type, DateTime _timestamp)
		{
			EnergyConfig cfg = ItemManager.Instance.GetConfigByType(_type);

			if(!cfg.IsRegenerating)
			{
				return false;
			}

			// determine count
			EnergyEntry entry = getEntry(_type);
			float count = entry.count;
			count += getGeneratedEnergy(_type, _timestamp);

			// Unlike GetEnergyCount, this sum is not capped; the result is true while stored plus
			// regenerated energy is below the maximum.
			return (count<cfg.Maximum);
		}

		public TimeSpan TillItsFull(EnergyTypes _type, DateTime _timestamp)
		{
			EnergyConfig cfg = ItemManager.Instance.GetConfigByType(_type);
			if(!cfg.IsRegenerating)
			{
				return TimeSpan.MaxValue;
			}

			// Missing energy times RegenerationTime in seconds; for example, maximum 10, current 7
			// and RegenerationTime 60 give 180 seconds.
			float count = Mathf.Max(0f, cfg.Maximum - GetEnergyCount(_type, _timestamp));
			return TimeSpan.FromSeconds(count * cfg.RegenerationTime);
		}

		public void ReduceEnergy(EnergyTypes _type, float _amount, DateTime _timestamp)
		{
			float count = GetEnergyCount(_type, _timestamp);
			EnergyEntry entry = getEntry(_type);
			// No lower bound is applied, so an amount above the current count leaves a negative
			// count.
			entry.count = count - _amount;

			int ts = DateTimeUtil.ToUnixtime(_timestamp);
			if (ts > entry.lastUsage)
			{
				entry.lastUsage = ts;
			}
		}

		private void ensureLookup()
		{
			if(lookup==null)
			{
				lookup = new Dictionary<EnergyTypes, EnergyEntry>();
				for(int i=0; i<data.Count; i++)
				{
					int type = -1;
					// Keys are the enum's integer values stored as strings. Keys that don't parse
					// or are negative are skipped, a repeated key makes Add throw, and each
					// entry's type is taken from its key. Later changes go to lookup only.
					if (!int.TryParse(data[i].k, out type) || type < 0)
						continue;

					EnergyTypes energyType = (EnergyTypes)type;

					EnergyEntry entry = data[i].v;
					entry.type = energyType;
					lookup.Add(energyType, entry);
				}
			}
		}

		public void Serialize(DataStream _stream)
		{
			ensureLookup();

			// write version
			_stream.Write(1);

			// Each entry is written as type, lastUsage and count, the order Deserialize reads them
			// in.
			_stream.Write(lookup.Count);
			foreach (EnergyTypes key in lookup.Keys)
			{
				_stream.Write((int)key);
				_stream.Write(lookup[key].lastUsage);
				_stream.Write(lookup[key].count);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();

			// Any version other than 1 reads nothing more and leaves the current entries
			// untouched; a repeated type in the stream makes Add throw.
			switch (version)
			{
				case 1:
					lookup = new Dictionary<EnergyTypes, EnergyEntry>();
					int count = _stream.ReadInt();
					for (int i = 0; i < count; i++)
					{
						EnergyEntry entry = new EnergyEntry();
						entry.type = (EnergyTypes)_stream.ReadInt();
						entry.lastUsage = _stream.ReadInt();
						entry.count = _stream.ReadFloat();
						lookup.Add(entry.type, entry);
					}
				break;
			}
		}
	}
}
