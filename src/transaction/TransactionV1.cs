using aldetor.transaction.db;
using System;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace aldetor.transaction
{
	/// <summary>
	/// Base class for all game activity from the user which needs a transactional context.
	/// </summary>
	public abstract class TransactionV1
	{
		private string ip;
		private DateTime serverTime;
		private string gameVersion;
		private string gameHash;
		private ulong dbVersion;

		private long timestamp;

		public abstract int DBIncrement { get; }

		/// <summary>
		/// Serializes this instance to a json-encoded string.
		/// </summary>
		/// <returns>The json.</returns>
		public abstract string ToJson();

		/// <summary>
		/// Deserializes this instance from a json-encoded string.
		/// </summary>
		/// <param name="_json">Json.</param>
		public abstract void fromJson(string _json);

		/// <summary>
		/// Determines if another command can be merged into this command.
		/// </summary>
		/// <returns><c>true</c> if this instance can be merged the specified _other; otherwise, <c>false</c>.</returns>
		/// <param name="_other">Other.</param>
		public abstract bool CanBeMerged(TransactionV1 _other);

		/// <summary>
		/// Merge the specified _other command into this command.
		/// </summary>
		/// <param name="_other">Other.</param>
		public abstract void Merge(TransactionV1 _other);

		/// <summary>
		/// Checks if all preconditions are met to run this transaction (conditions must be absolutely necessary)
		/// </summary>
		/// <returns>TRUE if the conditions are met, FALSE otherwise</returns>
		/// <param name="_db">Database.</param>
		public abstract bool CheckPreConditions(TransactionDB _db);

		/// <summary>
		/// Applies the command to the database.
		/// </summary>
		/// <param name="_db">Database.</param>
		public abstract void Apply(TransactionDB _db, bool _reapply);

		/// <summary>
		/// Stamps each new transaction with the running build's version, hash and UTC ticks;
		/// Deserialize and fromJson overwrite them with the stored values.
		/// </summary>
		protected TransactionV1()
		{
			gameVersion = Application.version;
			gameHash = ClientInfoManager.Instance.BuildHash;

			// Stored as ticks, where 1 tick is 100 ns.
			timestamp = DateTime.UtcNow.Ticks;
		}

		public string IP
		{ 
			get
			{
				return ip;
			}
		}

		public void SetIP(string _ip)
		{
			ip = _ip;
		}

		public DateTime ServerTime
		{ 
			get
			{ 
				return serverTime;
			}
		}

		public void SetServerTime(DateTime _time)
		{
			serverTime = _time;
		}

		public string GameVersion
		{
			get
			{
				return gameVersion;
			}
		}

		public string GameHash
		{
			get
			{
				return gameHash;
			}
		}

		public ulong DBVersion
		{
			get
			{
				return dbVersion;
			}
		}

		public long Timestamp
		{
			get
			{
				return timestamp;
			}
		}

		public void SetDBVersion(ulong _dbVersion)
		{
			dbVersion = _dbVersion;
		}

		/// <summary>
		/// Shared header: db version, ticks, game version, hash. Subclasses write their own fields
		/// after it and must read them in the same order.
		/// </summary>
		public virtual void Serialize(DataStream _stream)
		{
			// ip and serverTime are not serialized, so they are lost after a round trip and must
			// be set again.
			_stream.Write(dbVersion);
			_stream.Write(timestamp);
			_stream.Write(gameVersion);
			_stream.Write(gameHash);
		}

		public virtual void Deserialize(DataStream _stream)
		{
			dbVersion = _stream.ReadULong();
			timestamp = _stream.ReadLong();
			gameVersion = _stream.ReadString();
			gameHash = _stream.ReadString();
		}

		public virtual void Draw()
		{
		}

		/// <summary>
		/// Called by subclasses' fromJson to restore the shared header fields before they read
		/// their own.
		/// </summary>
		protected void fromJson(TransactionV1Json _json)
		{
			dbVersion = _json.db.ULongValue;
			timestamp = _json.ts.LongValue;
			gameVersion = _json.gv;
			gameHash = _json.gh;
		}
	}
}
