/*
 * Keeps two sets of string ids, one for developer messages and one for broadcasts, each with its
 * own versioned binary form. The outer Serialize writes version 1 and then the two parts in a
 * fixed order, and Deserialize reads them back in that same order. FromJson replaces both sets
 * with the server's lists.
 */
using System.Collections.Generic;

namespace aldetor.transaction.db
{
	/// <summary>
	/// Ids of the developer messages already taken and of the broadcasts already viewed, so that
	/// none is handled twice.
	/// </summary>
	public class Messages
	{
		public DevMessages devMessages = new DevMessages();
		public Broadcast broadcast = new Broadcast();

		public class DevMessages
		{
			private HashSet<string> acked = new HashSet<string>();

			public bool hasAckedMsgId(string _id)
			{
				return acked.Contains(_id);
			}

			public void AddMsgId(string _id)
			{
				// Adding an id that is already held does nothing, because a HashSet keeps one
				// copy.
				acked.Add(_id);
			}

			public void Serialize(DataStream _stream)
			{
				_stream.Write(1);
				_stream.Write(acked.Count);
				foreach (string id in acked)
				{
					_stream.Write(id);
				}
			}

			public void Deserialize(DataStream _stream)
			{
				int version = _stream.ReadInt();
				switch (version)
				{
					case 1:
						// The set is cleared before reading, so the stored ids replace what was
						// held instead of merging with it.
						acked.Clear();
						int count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							acked.Add(_stream.ReadString());
						}
						break;
				}
			}

			public void FromJson(List<string> _ids)
			{
				// The set is replaced, not cleared, and duplicate ids in the list collapse into
				// one.
				acked = new HashSet<string>(_ids);
			}
		}

		public class Broadcast
		{
			private HashSet<string> viewed = new HashSet<string>();

			public bool HasViewed(string _id)
			{
				return viewed.Contains(_id);
			}

			public void AddViewed(string _id)
			{
				viewed.Add(_id);
			}

			public void Serialize(DataStream _stream)
			{
				_stream.Write(1);
				_stream.Write(viewed.Count);
				foreach (string id in viewed)
				{
					_stream.Write(id);
				}
			}

			public void Deserialize(DataStream _stream)
			{
				int version = _stream.ReadInt();
				switch (version)
				{
					case 1:
						viewed.Clear();
						int count = _stream.ReadInt();
						for (int i = 0; i < count; i++)
						{
							viewed.Add(_stream.ReadString());
						}
						break;
				}
			}

			public void FromJson(List<string> _ids)
			{
				viewed = new HashSet<string>(_ids);
			}
		}

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			// The stream has no keys, so devMessages must come before broadcast here just as in
			// Deserialize.
			devMessages.Serialize(_stream);
			broadcast.Serialize(_stream);
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch (version)
			{
				case 1:
					devMessages.Deserialize(_stream);
					broadcast.Deserialize(_stream);
					break;
			}
		}

		public void FromJson(MessagesJson _json)
		{
			devMessages.FromJson(_json.devMessages);
			broadcast.FromJson(_json.broadcast);
		}
	}
}
