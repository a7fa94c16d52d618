using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace aldetor.transaction
{
	/// <summary>
	/// The transaction log: every transaction applied to the live DB, in order, kept in a file
	/// under persistentDataPath until the server has acknowledged it. Each entry is the 4-byte
	/// payload size, the payload that TransactionV1Manager.Serialize writes and the payload's
	/// 16-byte MD5, the layout that TransactionV1Manager.VerifyTransactionV1Entry reads back.
	/// </summary>
	public class TransactionManager
	{
		private const string LOG_FILE_NAME = "transactions.log";

		private static TransactionManager instance;

		/// <summary>
		/// The entries of the file, oldest first; read on first use.
		/// </summary>
		private List<TransactionV1> transactions;

		/// <summary>
		/// The last entry while later transactions may still be merged into it: it was appended
		/// in this run and has not been handed out by GetTransactions. Once handed out it may be
		/// on its way to the server, and entries read from the file may have been sent before.
		/// </summary>
		private TransactionV1 openEntry;
		private long openEntryPosition;

		public TransactionManager()
		{
		}

		public static TransactionManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new TransactionManager();
				}
				return instance;
			}
		}

		private static string LogFilePath
		{
			get { return Application.persistentDataPath + "/" + LOG_FILE_NAME; }
		}

		/// <summary>
		/// Reads the log file again. Reading stops at the first entry that is cut off, fails its
		/// hash or has an unknown type; the file is cut there, so that entries appended later do
		/// not sit behind unreadable bytes.
		/// </summary>
		public void Load()
		{
			transactions = new List<TransactionV1>();
			openEntry = null;

			if (!File.Exists(LogFilePath))
			{
				return;
			}

			FileStream file = File.Open(LogFilePath, FileMode.Open, FileAccess.ReadWrite);
			long validLength = 0;
			TransactionV1 transaction = TransactionV1Manager.Instance.VerifyTransactionV1Entry(file);
			while (transaction != null)
			{
				transactions.Add(transaction);
				validLength = file.Position;
				transaction = TransactionV1Manager.Instance.VerifyTransactionV1Entry(file);
			}

			if (validLength < file.Length)
			{
				Debug.LogError("Transaction log unreadable after " + transactions.Count + " entries, dropping the rest");
				file.SetLength(validLength);
			}
			file.Close();
		}

		private void ensureLoaded()
		{
			if (transactions == null)
			{
				Load();
			}
		}

		/// <summary>
		/// Appends a transaction that has just been applied to the live DB. If it directly follows
		/// the open last entry and that entry can take it, it is merged into that entry instead,
		/// which then counts the steps of both in its DBIncrement.
		/// </summary>
		public void AddTransaction(TransactionV1 _transaction)
		{
			ensureLoaded();

			if (openEntry != null &&
				openEntry.DBVersion + (ulong)openEntry.DBIncrement == _transaction.DBVersion &&
				openEntry.CanBeMerged(_transaction))
			{
				openEntry.Merge(_transaction);
				writeEntry(openEntry, openEntryPosition);
				return;
			}

			long position = writeEntry(_transaction, -1);
			if (position >= 0)
			{
				transactions.Add(_transaction);
				openEntry = _transaction;
				openEntryPosition = position;
			}
		}

		/// <summary>
		/// Up to _max entries from the one with DBVersion _fromDbVersion on, oldest first. The
		/// entries handed out are closed for merging.
		/// </summary>
		public List<TransactionV1> GetTransactions(ulong _fromDbVersion, int _max)
		{
			List<TransactionV1> result = collect(_fromDbVersion, _max);
			if (result.Contains(openEntry))
			{
				openEntry = null;
			}
			return result;
		}

		/// <summary>
		/// All entries from the one with DBVersion _fromDbVersion on, for replaying them onto a
		/// DB; unlike GetTransactions this leaves the last entry open.
		/// </summary>
		public List<TransactionV1> ReadTransactions(ulong _fromDbVersion)
		{
			return collect(_fromDbVersion, int.MaxValue);
		}

		private List<TransactionV1> collect(ulong _fromDbVersion, int _max)
		{
			ensureLoaded();

			List<TransactionV1> result = new List<TransactionV1>();
			for (int i = 0; i < transactions.Count && result.Count < _max; i++)
			{
				if (transactions[i].DBVersion >= _fromDbVersion)
				{
					result.Add(transactions[i]);
				}
			}
			return result;
		}

		/// <summary>
		/// Drops the entries below _dbVersion, which the acknowledged DB already holds.
		/// </summary>
		public void RemoveTransactionsBefore(ulong _dbVersion)
		{
			ensureLoaded();

			if (transactions.RemoveAll(t => t.DBVersion < _dbVersion) == 0)
			{
				return;
			}

			// Written to a second file that then replaces the log, so a crash midway leaves the
			// old log intact.
			string tmpPath = LogFilePath + ".tmp";
			FileStream file = File.Create(tmpPath);
			for (int i = 0; i < transactions.Count; i++)
			{
				if (transactions[i] == openEntry)
				{
					openEntryPosition = file.Position;
				}
				byte[] entry = encodeEntry(transactions[i]);
				file.Write(entry, 0, entry.Length);
			}
			file.Close();

			if (File.Exists(LogFilePath))
			{
				File.Replace(tmpPath, LogFilePath, null);
			}
			else
			{
				File.Move(tmpPath, LogFilePath);
			}
		}

		public void DeleteTransactions()
		{
			transactions = new List<TransactionV1>();
			openEntry = null;

			if (File.Exists(LogFilePath))
			{
				File.Delete(LogFilePath);
			}
		}

		/// <summary>
		/// Size, payload and MD5 of one entry; null if TransactionV1Manager cannot serialize the
		/// transaction's type.
		/// </summary>
		private byte[] encodeEntry(TransactionV1 _transaction)
		{
			MemoryStream payloadStream = new MemoryStream();
			if (!TransactionV1Manager.Instance.Serialize(payloadStream, _transaction))
			{
				return null;
			}
			byte[] payload = payloadStream.ToArray();
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(payload);

			MemoryStream entryStream = new MemoryStream();
			byte[] size = BitConverter.GetBytes(payload.Length);
			entryStream.Write(size, 0, size.Length);
			entryStream.Write(payload, 0, payload.Length);
			entryStream.Write(hash, 0, hash.Length);
			return entryStream.ToArray();
		}

		/// <summary>
		/// Writes the entry at _position, cutting off whatever the file held from there (the entry
		/// it replaces), or at the end of the file for -1. Returns where it was written, or -1 if
		/// nothing was written.
		/// </summary>
		private long writeEntry(TransactionV1 _transaction, long _position)
		{
			byte[] entry = encodeEntry(_transaction);
			if (entry == null)
			{
				return -1;
			}

			FileStream file = File.Open(LogFilePath, FileMode.OpenOrCreate, FileAccess.Write);
			if (_position < 0)
			{
				_position = file.Length;
			}
			file.SetLength(_position);
			file.Position = _position;
			file.Write(entry, 0, entry.Length);
			file.Close();
			return _position;
		}
	}
}
