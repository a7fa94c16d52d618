/*
 * Keeps a player's friend list, outgoing and incoming pending invites, day-based action counters
 * and a cached list of suggested friend ids. Invites are matched by user id with linear scans, and
 * accepting an invite puts the id into the friend list. The counters and the cache build a day
 * stamp by passing the time through DateTimeUtil.GetDayDateTime and ToUnixtime, then compare it
 * with a stored stamp: a later stamp resets a counter or lets new cache data in. Each nested type
 * writes its own leading version number. Serialize writes version 4 and adds each later section
 * after the earlier ones, so Deserialize can read any older layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.util;

namespace aldetor.transaction.db
{
    [System.Serializable]
	public class InventoryFriends
	{
		[SerializeField] private List<string> friends = new List<string>();

		/// <summary>
		/// Outgoing holds invites this player sent and incoming holds invites received; each invite
		/// keeps the user id and the time as an int.
		/// </summary>
		[SerializeField] private List<PendingInvite> outgoing = new List<PendingInvite>();
		[SerializeField] private List<PendingInvite> incoming = new List<PendingInvite>();

		/// <summary>
		/// Two separate daily counters with the same reset rule; callers decide which actions they
		/// count.
		/// </summary>
		[SerializeField] public ActionCounter inviteCount = new ActionCounter();
		[SerializeField] public ActionCounter deleteCount = new ActionCounter();

		[SerializeField] public FriendsActionCounter friendsCounter = new FriendsActionCounter();

		[SerializeField] public SuggestedFriendsCache suggested = new SuggestedFriendsCache();


		[System.Serializable]
		public class PendingInvite
		{
			[SerializeField] private string id;
			[SerializeField] private int ts;

			/// <summary>
			/// Parameterless constructor used before Deserialize fills the fields.
			/// </summary>
			public PendingInvite()
			{
			}

			public PendingInvite(string _userId, DateTime _timestamp)
			{
				id = _userId;
				// Stored as an int from DateTimeUtil.ToUnixtime and converted back by Timestamp on
				// each read.
				ts = DateTimeUtil.ToUnixtime(_timestamp);
			}

			public string UserId
			{
				get { return id; }
			}

			public DateTime Timestamp
			{
				get { return DateTimeUtil.FromUnixtime(ts); }
			}

			public void Serialize(DataStream _stream)
			{
				_stream.Write(1);

				_stream.Write(id);
				_stream.Write(ts);
			}

			public void Deserialize(DataStream _stream)
			{
				int version = _stream.ReadInt();

				// Any other version reads nothing further and leaves id and ts unset.
				switch (version)
				{
					case 1:
						id = _stream.ReadString();
						ts = _stream.ReadInt();
						break;
				}
			}

		}

		[System.Serializable]
		public class ActionCounter
		{
			[SerializeField] private int timestamp;
			[SerializeField] private int count;

			public ActionCounter()
			{
			}

			public int Count
			{
				get { return count; }
			}

			public int Timestamp
			{
				get { return timestamp; }
			}

			/// <summary>
			/// Returns 0 when the day stamp of _timestamp is later than the stored one, because the
			/// count then belongs to an earlier day; an equal or earlier stamp returns the stored
			/// count.
			/// </summary>
			public int GetCount(DateTime _timestamp)
			{
				var dt = DateTimeUtil.GetDayDateTime(_timestamp);
				var ts = DateTimeUtil.ToUnixtime(dt);

				if (ts > timestamp)
				{
					return 0;
				}

				return count;
			}

			public void IncCount(DateTime _timestamp)
			{
				var dt = DateTimeUtil.GetDayDateTime(_timestamp);
				var ts = DateTimeUtil.ToUnixtime(dt);

				// A later day stamp starts a new count, so a stored count of 3 becomes 1 after
				// this call; an earlier stamp adds to the current count without moving the stamp.
				if (ts > timestamp)
				{
					timestamp = ts;
					count = 0;
				}

				count++;
			}

			public void Serialize(DataStream _stream)
			{
				//
				// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
				// 

				_stream.Write(1);

				_stream.Write(timestamp);
				_stream.Write(count);
			}

			public void Deserialize(DataStream _stream)
			{
				int version = _stream.ReadInt();

				// Unknown versions leave the counter as it was.
				switch (version)
				{
					case 1:
						timestamp = _stream.ReadInt();
						count = _stream.ReadInt();
						break;
				}
			}
		}

		[System.Serializable]
		public class FriendsActionCounter
		{
			[SerializeField] private int timestamp;
			/// <summary>
			/// Serialized seed for lookup; once lookup is built, all counts live there and this
			/// class no longer reads or writes entries.
			/// </summary>
			[SerializeField] private List<FriendsActionEntry> entries = new List<FriendsActionEntry>();

			private Dictionary<string, int> lookup;

			public FriendsActionCounter()
			{
			}

			public int Timestamp
			{
				get { return timestamp; }
			}

			public int EntryCount
			{
				get { return entries.Count; }
			}

			public Dictionary<string, int> Data
			{
				get
				{
					ensureLookup();

					// Returns a copy, so callers cannot change the counts through it.
					return new Dictionary<string, int>(lookup);
				}
			}

			private void ensureLookup()
			{
				if (lookup == null)
				{
					lookup = new Dictionary<string, int>();

					for (int i = 0; i < entries.Count; i++)
					{
						// Entry ids must be unique, or Add throws.
						lookup.Add(entries[i].id, entries[i].Count);
					}
				}
			}

			public int GetCount(string _id, DateTime _timestamp)
			{
				ensureLookup();

				var dt = DateTimeUtil.GetDayDateTime(_timestamp);
				var ts = DateTimeUtil.ToUnixtime(dt);

				// A count is valid only within the stored day; a later day, or an id never
				// counted, gives 0.
				if (ts > timestamp || !lookup.ContainsKey(_id))
				{
					return 0;
				}

				return lookup[_id];
			}

			public void IncCount(string _id, DateTime _timestamp)
			{
				ensureLookup();

				var dt = DateTimeUtil.GetDayDateTime(_timestamp);
				var ts = DateTimeUtil.ToUnixtime(dt);

				// A new day clears the counts of every id, not only _id.
				if (ts > timestamp)
				{
					timestamp = ts;
					lookup.Clear();
				}

				if (lookup.ContainsKey(_id))
				{
					lookup[_id]++;
				}
				else
				{
					lookup.Add(_id, 1);
				}
			}

			[System.Serializable]
			public class FriendsActionEntry
			{
				public string id;

				[SerializeField] private int co;

				public FriendsActionEntry()
				{
				}

				public int Count
				{
					get { return co; }
				}
			}

			public void Serialize(DataStream _stream)
			{
				ensureLookup();

				//
				// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
				// 

				_stream.Write(1);

				_stream.Write(timestamp);
				// Writes the live counts from lookup as id and count pairs after the day stamp.
				_stream.Write(lookup.Count);
				foreach (var e in lookup)
				{
					_stream.Write(e.Key);
					_stream.Write(e.Value);
				}
			}

			public void Deserialize(DataStream _stream)
			{
				// Builds lookup first so the Clear below replaces any counts already held; a
				// repeated id in the stream makes Add throw.
				ensureLookup();

				int version = _stream.ReadInt();

				switch (version)
				{
					case 1:

						timestamp = _stream.ReadInt();
						var count = _stream.ReadInt();

						lookup.Clear();

						for (int i = 0; i < count; i++)
						{
							lookup.Add(_stream.ReadString(), _stream.ReadInt());
						}

						break;
				}
			}
		}

		[System.Serializable]
		public class SuggestedFriendsCache
		{
			[SerializeField] private int ts;
			[SerializeField] private List<string> ids = new List<string>();

			public SuggestedFriendsCache()
			{
			}

			/// <summary>
			/// True when the day stamp of _time is not later than the stored one, meaning the cache
			/// was filled on that day or a later one.
			/// </summary>
			public bool IsUpToDate(DateTime _time)
			{
				var dt = DateTimeUtil.GetDayDateTime(_time);
				var t = DateTimeUtil.ToUnixtime(dt);

				return (t <= ts);
			}

			public List<string> SuggestedFriends
			{
				// Returns the stored list itself, not a copy.
				get { return ids; }
			}

			public void Update(DateTime _time, List<string> _ids)
			{
				var dt = DateTimeUtil.GetDayDateTime(_time);
				var t = DateTimeUtil.ToUnixtime(dt);

				// Only a later day stamp replaces the ids, so a second Update on the same day is
				// ignored; the caller's list is stored by reference.
				if (t > ts)
				{
					ts = t;
					ids = _ids;
				}
			}

			public void Serialize(DataStream _stream)
			{
				//
				// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
				// 

				_stream.Write(1);

				_stream.Write(ts);

				_stream.Write(ids.Count);
				for (int i = 0; i < ids.Count; i++)
				{
					_stream.Write(ids[i]);
				}
			}

			public void Deserialize(DataStream _stream)
			{
				int version = _stream.ReadInt();

				switch (version)
				{
					case 1:

						ts = _stream.ReadInt();

						var count = _stream.ReadInt();
						// Clears the current list object in place before refilling it; after an
						// Update, that object is the list the caller passed in.
						ids.Clear();
						for (int i = 0; i < count; i++)
						{
							ids.Add(_stream.ReadString());
						}

						break;
				}
			}
		}

		public int FriendsCount
		{
			get { return friends.Count; }
		}

		public int OutgoingRequestCount
		{
			get { return outgoing.Count; }
		}

		public List<string> GetFriends()
		{
			// Returns a copy, so callers can't change the friend list.
			return new List<string>(friends);
		}

		public List<string> GetOutgoingInvites()
		{
			var result = new List<string>();
			for (int i = 0; i < outgoing.Count; i++)
			{
				// Invites to users who are already friends are left out.
				if (!friends.Contains(outgoing[i].UserId))
				{
					result.Add(outgoing[i].UserId);
				}
			}

			return result;
		}

		public void AddOutgoingInvite(string _userId, DateTime _timestamp)
		{
			// A user already in the outgoing list is not added again, and the first invite's
			// timestamp is kept.
			var pending = false;
			for (int i = 0; i < outgoing.Count; i++)
			{
				if (outgoing[i].UserId == _userId)
				{
					pending = true;
					break;
				}
			}

			if (pending == false)
			{
				var invite = new PendingInvite(_userId, _timestamp);
				outgoing.Add(invite);
			}
		}

		public void RemoveOutgoingInvite(string _userId)
		{
			int index = -1;
			for (int i = 0; i < outgoing.Count; i++)
			{
				if (outgoing[i].UserId == _userId)
				{
					index = i;
					break;
				}
			}

			if (index >= 0)
			{
				// Only the first match is removed.
				outgoing.RemoveAt(index);
			}
		}

		public bool IsInvited(string _userId)
		{
			for (int i = 0; i < outgoing.Count; i++)
			{
				if (outgoing[i].UserId == _userId)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsFriend(string _userId)
		{
			return friends.Contains(_userId);
		}

		public bool IsFriendOrInvited(string _userId)
		{
			return IsFriend(_userId) || IsInvited(_userId);
		}

		/// <summary>
		/// Checks incoming invites, while IsInvited checks outgoing ones.
		/// </summary>
		public bool IsPendingInvite(string _userId)
		{
			for (int i = 0; i < incoming.Count; i++)
			{
				if (incoming[i].UserId == _userId)
				{
					return true;
				}
			}

			return false;
		}

		public void AddIncomingInvite(string _userId, DateTime _timestamp)
		{
			var pending = false;
			for (int i = 0; i < incoming.Count; i++)
			{
				if (incoming[i].UserId == _userId)
				{
					pending = true;
					break;
				}
			}

			if (pending == false)
			{
				var invite = new PendingInvite(_userId, _timestamp);
				incoming.Add(invite);
			}
		}

		public void RemoveIncomingInvite(string _userId)
		{
			int index = -1;
			for (int i = 0; i < incoming.Count; i++)
			{
				if (incoming[i].UserId == _userId)
				{
					index = i;
					break;
				}
			}

			if (index >= 0)
			{
				incoming.RemoveAt(index);
			}
		}

		public List<string> GetIncomingInvites()
		{
			var result = new List<string>();
			for (int i = 0; i < incoming.Count; i++)
			{
				result.Add(incoming[i].UserId);
			}

			return result;
		}

		/// <summary>
		/// Adds the friend without touching the incoming list; RemoveIncomingInvite must be called
		/// separately to drop the invite.
		/// </summary>
		public void AcceptIncomingInvite(string _userId)
		{
			if (friends.Contains(_userId) == false)
			{
				friends.Add(_userId);
			}
		}

		public void AcceptOutgoingInvite(string _userId)
		{
			int index = -1;
			for (int i = 0; i < outgoing.Count; i++)
			{
				if (outgoing[i].UserId == _userId)
				{
					index = i;
					break;
				}
			}

			// The user becomes a friend only if an outgoing invite to them existed; otherwise
			// nothing changes.
			if (index >= 0)
			{
				outgoing.RemoveAt(index);

				if (friends.Contains(_userId) == false)
				{
					friends.Add(_userId);
				}
			}
		}

		public void RemoveFriend(string _userId)
		{
			// Removes the first occurrence only; invites for the user stay in place.
			friends.Remove(_userId);
		}

		public void Serialize(DataStream _stream)
		{
			//
			// !!!!! ALWAYS KEEP THE CURRENT VERSION NUMBER IN SERIALIZE UP TO DATE !!!!!
			// 

			_stream.Write(4);

			//
			// Version >= 1
			//

			_stream.Write(friends.Count);
			// Friend ids follow their count; then come outgoing and incoming invites, each as a
			// count followed by that many PendingInvite records, each with its own version.
			for (int i = 0; i < friends.Count; i++)
			{
				_stream.Write(friends[i]);
			}

			_stream.Write(outgoing.Count);
			for (int i = 0; i < outgoing.Count; i++)
			{
				outgoing[i].Serialize(_stream);
			}

			_stream.Write(incoming.Count);
			for (int i = 0; i < incoming.Count; i++)
			{
				incoming[i].Serialize(_stream);
			}

			//
			// Version >= 2
			//

			inviteCount.Serialize(_stream);
			// Sections are only ever added at the end: each Deserialize case reads the sections
			// its version had, so a new section goes last, with a higher version number and a
			// matching case.
			deleteCount.Serialize(_stream);

			//
			// Version >= 3
			//

			friendsCounter.Serialize(_stream);

			//
			// Version >= 4
			//

			suggested.Serialize(_stream);
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();

			// Each case reads the same leading layout plus the sections that version had. Sections
			// missing from an older version keep their values in memory, and an unknown version
			// reads nothing and changes nothing.
			switch (version)
			{
				case 1:
					{
						friends.Clear();
						var count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							friends.Add(_stream.ReadString());
						}

						outgoing.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							outgoing.Add(entry);
						}

						incoming.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							incoming.Add(entry);
						}
					}
					break;

				case 2:
					{
						friends.Clear();
						var count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							friends.Add(_stream.ReadString());
						}

						outgoing.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							outgoing.Add(entry);
						}

						incoming.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							incoming.Add(entry);
						}

						inviteCount.Deserialize(_stream);
						deleteCount.Deserialize(_stream);
					}
					break;

				case 3:
					{
						friends.Clear();
						var count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							friends.Add(_stream.ReadString());
						}

						outgoing.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							outgoing.Add(entry);
						}

						incoming.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							incoming.Add(entry);
						}

						inviteCount.Deserialize(_stream);
						deleteCount.Deserialize(_stream);

						friendsCounter.Deserialize(_stream);
					}
					break;

				case 4:
					{
						friends.Clear();
						var count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							friends.Add(_stream.ReadString());
						}

						outgoing.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							outgoing.Add(entry);
						}

						incoming.Clear();
						count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							var entry = new PendingInvite();
							entry.Deserialize(_stream);
							incoming.Add(entry);
						}

						inviteCount.Deserialize(_stream);
						deleteCount.Deserialize(_stream);

						friendsCounter.Deserialize(_stream);

						suggested.Deserialize(_stream);
					}
					break;
			}
		}
	}
}
