using System.Collections;
using System.Collections.Generic;
using System.IO;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.transaction
{
	/// <summary>
	/// Holds the two transaction DBs: live, with every transaction applied on this device, and
	/// ack, the state the server has acknowledged. A transaction is applied to live, appended to
	/// the log (TransactionManager) and live is saved; ack follows by replaying logged
	/// transactions up to the id the server reports, and the log then drops what ack holds. Files
	/// under persistentDataPath: livea.db/liveb.db, acka.db/ackb.db and the log.
	/// </summary>
	public class TransactionDBManager
	{
		public enum State
		{
			Not_Initialized,
			Initializing,
			Ready,
			/// <summary>
			/// From BeginServerRecovery until Initialize runs again at the next boot.
			/// </summary>
			Server_Recovery
		}

		private const string LIVE_DB_NAME = "live";
		private const string ACK_DB_NAME = "ack";

		private static TransactionDBManager instance;

		/// <summary>
		/// Empty and not writable until Initialize has loaded them, so that callers reading the
		/// properties before that (Lifecycle.Update from the first frame) get default values and
		/// nothing is written over the files.
		/// </summary>
		private TransactionDB live = new TransactionDB(LIVE_DB_NAME);
		private TransactionDB ack = new TransactionDB(ACK_DB_NAME);

		/// <summary>
		/// The DB the properties read: live, except while acknowledged transactions are replayed
		/// onto ack. Some transactions read this manager from their Apply (PremiumPurchase checks
		/// the receipt against Statistics.shop), and must see the DB they are applied to.
		/// </summary>
		private TransactionDB current;

		private State state = State.Not_Initialized;
		private bool isReady = false;

		public TransactionDBManager()
		{
			current = live;
		}

		public static TransactionDBManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new TransactionDBManager();
				}
				return instance;
			}
		}

		public State CurrentState
		{
			get { return state; }
		}

		/// <summary>
		/// True once Initialize has loaded the DBs; false again from BeginServerRecovery.
		/// </summary>
		public bool IsReady
		{
			get { return isReady; }
		}

		public ulong LatestLiveTransaction
		{
			get { return live.LatestTransaction; }
		}

		public ulong LatestAckTransaction
		{
			get { return ack.LatestTransaction; }
		}

		public UserData User
		{
			get { return current.User; }
		}

		public Inventory Inventory
		{
			get { return current.Inventory; }
		}

		public ShipData ShipData
		{
			get { return current.ShipData; }
		}

		public Statistics Statistics
		{
			get { return current.Statistics; }
		}

		public TutorialData TutorialData
		{
			get { return current.TutorialData; }
		}

		public Messages Messages
		{
			get { return current.Messages; }
		}

		public MQMessages MQMessages
		{
			get { return current.MQMessages; }
		}

		/// <summary>
		/// Loads ack, then live; a live copy that is missing, fails its checksum or is behind ack
		/// is taken from the ack files instead. The logged transactions that live does not hold
		/// yet are then replayed onto it (spread over frames), e.g. those applied after its last
		/// save. Runs again after a server recovery.
		/// </summary>
		public IEnumerator Initialize()
		{
			state = State.Initializing;
			isReady = false;

			TransactionDB ackDB = new TransactionDB(ACK_DB_NAME);
			ackDB.TryLoad();

			TransactionDB liveDB = new TransactionDB(LIVE_DB_NAME);
			if (!liveDB.TryLoad() || liveDB.LatestTransaction < ackDB.LatestTransaction)
			{
				liveDB = new TransactionDB(LIVE_DB_NAME);
				liveDB.TryLoad(ACK_DB_NAME);
			}

			ack = ackDB;
			live = liveDB;
			current = live;

			TransactionManager.Instance.Load();
			yield return live.ReapplyTransactionsCo(TransactionManager.Instance.ReadTransactions(live.LatestTransaction));

			ack.MarkWritable();
			live.MarkWritable();
			live.Save();

			state = State.Ready;
			isReady = true;
		}

		private void save(TransactionDB _db)
		{
			if (_db.IsWritable)
			{
				_db.Save();
			}
		}

		/// <summary>
		/// The transaction's preconditions against live; false while the DB is not ready. Only
		/// checks: ApplyTransaction does not check the preconditions itself.
		/// </summary>
		public bool CanApply(TransactionV1 _transaction)
		{
			return isReady && live.CanApply(_transaction);
		}

		/// <summary>
		/// Stamps the transaction with the live version, applies it, logs it and saves live.
		/// Before Initialize is done and during a server recovery, nothing is applied.
		/// </summary>
		public bool ApplyTransaction(TransactionV1 _transaction)
		{
			if (!isReady)
			{
				Debug.Log("Ignoring Transaction " + _transaction.GetType() + ": the transaction DB is not ready");
				return false;
			}

			_transaction.SetDBVersion(live.LatestTransaction);
			if (!live.ApplyTransaction(_transaction))
			{
				return false;
			}

			TransactionManager.Instance.AddTransaction(_transaction);
			save(live);
			return true;
		}

		/// <summary>
		/// True if the logged transactions lead ack from its version exactly to _serverId, i.e.
		/// the transactions the server is ahead by are ones sent from here.
		/// </summary>
		public bool CanReapplyAcknowledgedDB(ulong _serverId)
		{
			ulong version = ack.LatestTransaction;
			List<TransactionV1> transactions = TransactionManager.Instance.ReadTransactions(version);
			for (int i = 0; i < transactions.Count && version < _serverId; i++)
			{
				if (transactions[i].DBVersion == version)
				{
					version += (ulong)transactions[i].DBIncrement;
				}
			}
			return version == _serverId;
		}

		/// <summary>
		/// Replays the logged transactions the server has acknowledged up to _serverId onto ack,
		/// saves it and drops them from the log.
		/// </summary>
		public void ApplyAckTransactions(ulong _serverId)
		{
			ulong before = ack.LatestTransaction;
			List<TransactionV1> transactions = TransactionManager.Instance.ReadTransactions(before);

			current = ack;
			try
			{
				for (int i = 0; i < transactions.Count && ack.LatestTransaction < _serverId; i++)
				{
					if (transactions[i].DBVersion == ack.LatestTransaction &&
						transactions[i].DBVersion + (ulong)transactions[i].DBIncrement <= _serverId)
					{
						// A copy from the logged bytes, as the log's replay at the start reads it: the live instance
						// would raise its wallet and progress events a second time.
						MemoryStream copy = new MemoryStream();
						TransactionV1Manager.Instance.Serialize(copy, transactions[i]);
						copy.Position = 0;
						ack.ReapplyTransaction(TransactionV1Manager.Instance.Deserialize(copy));
					}
				}
			}
			finally
			{
				current = live;
			}

			if (ack.LatestTransaction != before)
			{
				save(ack);
				TransactionManager.Instance.RemoveTransactionsBefore(ack.LatestTransaction);
			}
		}

		/// <summary>
		/// Empties both DBs and deletes their files. The log is left; callers delete it through
		/// TransactionManager where needed.
		/// </summary>
		public void ResetDBs()
		{
			live.ResetDB();
			ack.ResetDB();
		}

		/// <summary>
		/// The credentials are kept in both DBs and saved at once.
		/// </summary>
		public void SetUserData(string _userId, string _password)
		{
			live.User.UserName = _userId;
			live.User.Password = _password;
			ack.User.UserName = _userId;
			ack.User.Password = _password;
			save(live);
			save(ack);
		}

		/// <summary>
		/// Starts replacing the local state with the partitions from the server: the Overwrite*
		/// calls fill a fresh live DB, and no transaction applies until Initialize has run again.
		/// </summary>
		public void BeginServerRecovery()
		{
			state = State.Server_Recovery;
			isReady = false;
			live = new TransactionDB(LIVE_DB_NAME);
			current = live;
		}

		public void OverwriteInventoryData(InventoryJson _json)
		{
			live.Inventory.FromJson(_json);
		}

		public void OverwriteShipData(ShipJson _json)
		{
			live.ShipData.FromJson(_json);
		}

		public void OverwriteTutorialData(TutorialJson _json)
		{
			live.TutorialData.FromJson(_json);
		}

		public void OverwriteStatisticsData(StatisticsJson _json)
		{
			live.Statistics.FromJson(_json);
		}

		public void OverwriteMessagesData(MessagesJson _json)
		{
			live.Messages.FromJson(_json);
		}

		/// <summary>
		/// MQMessages is its own JSON form, so the object is taken as it is.
		/// </summary>
		public void OverwriteMqMessagesdata(MQMessages _data)
		{
			live.MQMessages = _data;
		}

		public void OverwriteUserData(UserJson _json)
		{
			live.User.FromJson(_json);
		}

		public void OverwriteDBId(ulong _id)
		{
			live.SetLatestTransaction(_id);
		}

		/// <summary>
		/// The recovered state is what the server holds, so it is saved as both live and ack, and
		/// the log of local transactions is deleted.
		/// </summary>
		public void EndServerRecovery()
		{
			TransactionManager.Instance.DeleteTransactions();

			live.MarkWritable();
			live.Save();

			ack = new TransactionDB(ACK_DB_NAME);
			ack.TryLoad(LIVE_DB_NAME);
			ack.MarkWritable();
			ack.Save();
		}
	}
}
