using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.config;

namespace aldetor.transaction.db
{
	/// <summary>
	/// The promotions now active, how often each promotion has been activated and when it last
	/// started or ended, and the day on which the promo popup was turned off.
	/// </summary>
	public class InventoryPromo
	{
		private List<PromotionManager.PromotionState> active = new List<PromotionManager.PromotionState>();
		private Dictionary<string, PromotionHistory> history = new Dictionary<string, PromotionHistory>();

		public class PromotionHistory
		{
			public int Count;
			/// <summary>
			/// Start of the latest activation, or the end once that activation is deactivated.
			/// </summary>
			public DateTime LastTime;
		}

		/// <summary>
		/// Stored as given; PromotionManager compares only its local date with today.
		/// </summary>
		public DateTime DontShowPopupToday { get; set; }

		/// <summary>
		/// In activation order. An id activated twice without a deactivation in between is listed
		/// twice; PromotionManager keeps the first.
		/// </summary>
		public ReadOnlyCollection<PromotionManager.PromotionState> Active
		{
			get { return active.AsReadOnly(); }
		}

		private PromotionHistory getHistory(string _id)
		{
			PromotionHistory entry;
			if (!history.TryGetValue(_id, out entry))
			{
				entry = new PromotionHistory();
				history.Add(_id, entry);
			}
			return entry;
		}

		public void ActivatePromo(string _id, DateTime _start, DateTime _end)
		{
			PromotionManager.PromotionState state = new PromotionManager.PromotionState();
			state.PromotionId = _id;
			state.Started = _start;
			state.End = _end;
			active.Add(state);

			PromotionHistory entry = getHistory(_id);
			entry.Count++;
			entry.LastTime = _start;
		}

		public void DeactivatePromo(string _id, DateTime _time)
		{
			active.RemoveAll(state => state.PromotionId == _id);
			getHistory(_id).LastTime = _time;
		}

		/// <summary>
		/// Activations of all promotions together.
		/// </summary>
		public int GetPromotionCount()
		{
			int count = 0;
			foreach (PromotionHistory entry in history.Values)
			{
				count += entry.Count;
			}
			return count;
		}

		public int GetPromotionCount(PromotionConfig _config)
		{
			PromotionHistory entry;
			if (history.TryGetValue(_config.Id, out entry))
			{
				return entry.Count;
			}
			return 0;
		}

		/// <summary>
		/// A promotion never activated gives the default DateTime, so it counts as long ago.
		/// </summary>
		public DateTime GetPromotionTime(PromotionConfig _config)
		{
			PromotionHistory entry;
			if (history.TryGetValue(_config.Id, out entry))
			{
				return entry.LastTime;
			}
			return new DateTime();
		}

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			_stream.Write(DontShowPopupToday);

			_stream.Write(active.Count);
			for (int i = 0; i < active.Count; i++)
			{
				_stream.Write(active[i].PromotionId);
				_stream.Write(active[i].Started);
				_stream.Write(active[i].End);
			}

			_stream.Write(history.Count);
			foreach (KeyValuePair<string, PromotionHistory> entry in history)
			{
				_stream.Write(entry.Key);
				_stream.Write(entry.Value.Count);
				_stream.Write(entry.Value.LastTime);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch (version)
			{
				case 1:
					DontShowPopupToday = _stream.ReadDateTime();

					active.Clear();
					int count = _stream.ReadInt();
					for (int i = 0; i < count; i++)
					{
						PromotionManager.PromotionState state = new PromotionManager.PromotionState();
						state.PromotionId = _stream.ReadString();
						state.Started = _stream.ReadDateTime();
						state.End = _stream.ReadDateTime();
						active.Add(state);
					}

					history.Clear();
					count = _stream.ReadInt();
					for (int i = 0; i < count; i++)
					{
						string id = _stream.ReadString();
						PromotionHistory entry = new PromotionHistory();
						entry.Count = _stream.ReadInt();
						entry.LastTime = _stream.ReadDateTime();
						history[id] = entry;
					}
					break;
			}
		}

		/// <summary>
		/// The JSON holds times as seconds since 1970.
		/// </summary>
		public void FromJson(InventoryJson.Promo _json)
		{
			DateTime epoch = new DateTime(1970, 1, 1);
			DontShowPopupToday = epoch.AddSeconds(_json.dontShowPopupToday);

			active.Clear();
			for (int i = 0; i < _json.active.Count; i++)
			{
				PromotionManager.PromotionState state = new PromotionManager.PromotionState();
				state.PromotionId = _json.active[i].id;
				state.Started = epoch.AddSeconds(_json.active[i].st);
				state.End = epoch.AddSeconds(_json.active[i].en);
				active.Add(state);
			}

			history.Clear();
			for (int i = 0; i < _json.history.Count; i++)
			{
				PromotionHistory entry = new PromotionHistory();
				entry.Count = _json.history[i].c;
				entry.LastTime = epoch.AddSeconds(_json.history[i].t);
				history[_json.history[i].id] = entry;
			}
		}
	}
}
