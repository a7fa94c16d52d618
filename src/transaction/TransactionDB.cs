/*
 * Holds the game's persistent state as a set of data sections plus a transaction counter, and
 * saves it to or loads it from two files on disk. Each transaction carries the counter value it
 * was built against; applyTransaction runs it only when that value matches, then advances the
 * counter by the transaction's DBIncrement. On save, the sections are serialized in a fixed order
 * into one payload. That payload is written with a length prefix and an MD5 hash to both an "a"
 * and a "b" file. On load, the copy that passes its checks, or the one with the higher counter, is
 * deserialized back into the sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using aldetor.util;
using UnityEngine;

namespace aldetor.transaction
{
    public class TransactionDB
    {
        /// <summary>
        /// ResetDB swaps these section objects for new ones, so a reference taken before a reset
        /// keeps pointing at the old data.
        /// </summary>
        public aldetor.transaction.db.UserData User = new aldetor.transaction.db.UserData();
        public aldetor.transaction.db.Inventory Inventory = new aldetor.transaction.db.Inventory();
        public aldetor.transaction.db.ShipData ShipData = new aldetor.transaction.db.ShipData();

        public aldetor.transaction.db.TutorialData TutorialData = new aldetor.transaction.db.TutorialData();

        public aldetor.transaction.db.Statistics Statistics = new aldetor.transaction.db.Statistics();

        public aldetor.transaction.db.Messages Messages = new aldetor.transaction.db.Messages();
        
        public aldetor.transaction.db.MQMessages MQMessages = new aldetor.transaction.db.MQMessages();

        /// <summary>
        /// Counter a transaction's DBVersion must equal to be applied; each applied transaction
        /// adds its DBIncrement to it.
        /// </summary>
        private ulong latestTransaction;
        /// <summary>
        /// Counter value at the last Save or load; it differs from latestTransaction when applied
        /// transactions have not been saved yet.
        /// </summary>
        private ulong lastSavedTransaction;
        private string name;

        /// <summary>
        /// Set while a transaction's Apply runs, so a nested apply call from inside it is refused.
        /// </summary>
        private bool inTransaction;

        /// <summary>
        /// Only MarkWritable changes this, and nothing in this class sets it back to false.
        /// </summary>
        private bool isWritable = false;
        public TransactionDB(string _name)
        {
            name = _name;
        }

        public ulong LatestTransaction
        {
            get { return latestTransaction; }
        }

        public ulong LastSavedTransaction
        {
            get { return lastSavedTransaction; }
        }

        /// <summary>
        /// Overwrites the counter directly, so afterwards only transactions whose DBVersion equals
        /// the new value will apply.
        /// </summary>
        public void SetLatestTransaction(ulong _id)
        {
            latestTransaction = _id;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Payload layout: int format version 2, the ulong counter, then each section in a fixed
        /// order that deserialize must read back in the same order.
        /// </summary>
        private void serialize(DataStream _stream)
        {
            _stream.Write(2); //database version
            _stream.Write(latestTransaction);
            User.Serialize(_stream);
            Inventory.Serialize(_stream);
            ShipData.Serialize(_stream);
            TutorialData.Serialize(_stream);
            Statistics.Serialize(_stream);
            Messages.Serialize(_stream);
            MQMessages.Serialize(_stream);
        }

        /// <summary>
        /// Despite its name, this returns the stored transaction counter that follows the format
        /// int, for formats 1 and 2. Any other format gives 0, so such a file loses the comparison
        /// in TryLoad.
        /// </summary>
        private ulong readDBVersion(byte[] _bytes)
        {
            DataStream stream = new DataStream(new MemoryStream(_bytes));
            int dbVersion = stream.ReadInt();

            if (dbVersion == 1)
            {
                ulong latestTransaction = stream.ReadULong();
                return latestTransaction;
            }

            else if (dbVersion == 2)
            {
                ulong latestTransaction = stream.ReadULong();
                return latestTransaction;
            }

            return 0;
        }

        /// <summary>
        /// Format 1 has no MQMessages section, so that section keeps whatever it held before. For
        /// an unknown format no section is read, but lastSavedTransaction is still reset from the
        /// counter.
        /// </summary>
        private void deserialize(byte[] _bytes)
        {
            DataStream stream = new DataStream(new MemoryStream(_bytes));
            int dbVersion = stream.ReadInt();

            if (dbVersion == 1)
            {
                latestTransaction = stream.ReadULong();
                User.Deserialize(stream);
                Inventory.Deserialize(stream);
                ShipData.Deserialize(stream);
                TutorialData.Deserialize(stream);
                Statistics.Deserialize(stream);
                Messages.Deserialize(stream);
            }

            if (dbVersion == 2)
            {
                latestTransaction = stream.ReadULong();
                User.Deserialize(stream);
                Inventory.Deserialize(stream);
                ShipData.Deserialize(stream);
                TutorialData.Deserialize(stream);
                Statistics.Deserialize(stream);
                Messages.Deserialize(stream);
                MQMessages.Deserialize(stream);

            }

            // Freshly loaded state counts as saved, so no unsaved changes are reported right after
            // a load.
            lastSavedTransaction = latestTransaction;
        }

        /// <summary>
        /// File layout: a 4-byte payload length from BitConverter, in the platform byte order, then
        /// the payload, then its 16-byte MD5 hash.
        /// </summary>
        private void saveDB(string _fileName)
        {
            MemoryStream memoryStream = new MemoryStream();
            DataStream stream = new DataStream(memoryStream);
            serialize(stream);
            byte[] dbBytes = memoryStream.ToArray();
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
            byte[] dbMd5 = md5CryptoServiceProvider.ComputeHash(dbBytes);

            // File.OpenWrite does not cut off an older, longer file, but loadDB reads only the
            // length prefix, the payload and the hash, so any leftover trailing bytes are ignored.
            FileStream fileStream = File.OpenWrite(_fileName);
            byte[] dbSize = BitConverter.GetBytes(dbBytes.Length);
            fileStream.Write(dbSize, 0, dbSize.Length);
            fileStream.Write(dbBytes, 0, dbBytes.Length);
            fileStream.Write(dbMd5, 0, dbMd5.Length);
            fileStream.Close();
        }

        /// <summary>
        /// Returns null if the file is missing, if any of the three parts is shorter than expected,
        /// or if the stored hash does not match the payload. Otherwise it returns the payload
        /// bytes.
        /// </summary>
        private byte[] loadDB(string _fileName)
        {
            if (!File.Exists(_fileName))
            {
                return null;
            }
            FileStream fileStream = File.OpenRead(_fileName);
            byte[] byteSize = new byte[4];
            if (fileStream.Read(byteSize, 0, 4) != 4)
            {
                fileStream.Close();
                return null;
            }

            int size = BitConverter.ToInt32(byteSize, 0);
            byte[] dbBytes = new byte[size];
            if (fileStream.Read(dbBytes, 0, size) != size)
            {
                fileStream.Close();
                return null;
            }

            byte[] dbMd5 = new byte[16];
            if (fileStream.Read(dbMd5, 0, 16) != 16)
            {
                fileStream.Close();
                return null;
            }

            fileStream.Close();
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
            byte[] b = md5CryptoServiceProvider.ComputeHash(dbBytes);
            // A hash mismatch rejects the whole copy, so TryLoad falls back to the other file.
            if (!GameUtil.CompareByteArray(b, dbMd5))
            {
                return null;
            }

            return dbBytes;
        }

        public void ResetDB()
        {
            Debug.Log("Resetting DB");
            // The same paths that Save writes and TryLoad reads, so a restart does not load the old DB.
            if (File.Exists(GetDBFilePath(Name, 0)))
            {
                File.Delete(GetDBFilePath(Name, 0));
            }

            if (File.Exists(GetDBFilePath(Name, 1)))
            {
                File.Delete(GetDBFilePath(Name, 1));
            }

            // Only the counter is reset here; lastSavedTransaction keeps its old value until the
            // next Save or load.
            User = new aldetor.transaction.db.UserData();
            Inventory = new aldetor.transaction.db.Inventory();
            ShipData = new aldetor.transaction.db.ShipData();
            TutorialData = new db.TutorialData();
            Statistics = new db.Statistics();
            Messages = new db.Messages();
            latestTransaction = 0;
        }

        public static bool ExistsDBFiles(string _name)
        {
            return File.Exists(GetDBFilePath(_name, 0)) || File.Exists(GetDBFilePath(_name, 1));
        }

        /// <summary>
        /// Index 0 selects the "a" file; every other index, not just 1, selects the "b" file.
        /// </summary>
        public static string GetDBFilePath(string _name, int _backupIdx)
        {
            if (_backupIdx == 0)
                return Application.persistentDataPath + "/" + _name +"a.db";
            else
                return Application.persistentDataPath + "/" + _name +"b.db";
        }

        /// <summary>
        /// Returns false only when neither copy loads. A null name uses this database's own name,
        /// and a different name reads another database's files into this instance.
        /// </summary>
        public bool TryLoad(string _name = null)
        {
            if (_name == null)
                _name = Name;

            byte[] bytes1 = loadDB(GetDBFilePath(_name, 0));
            byte[] bytes2 = loadDB(GetDBFilePath(_name, 1));
            if (bytes1 != null && bytes2 != null)
            {
                // Compares stored counters: with a=57 and b=56 the a copy loads; when they are
                // equal, the b copy loads.
                if (readDBVersion(bytes1) > readDBVersion(bytes2))
                    deserialize(bytes1);
                else
                    deserialize(bytes2);

                return true;
            }

            if (bytes1 != null)
            {
                deserialize(bytes1);
                return true;
            }

            if (bytes2 != null)
            {
                deserialize(bytes2);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both copies get the same payload, so if one write is interrupted or corrupted, TryLoad
        /// can still load the other.
        /// </summary>
        public void Save()
        {
            saveDB(GetDBFilePath(Name, 0));
            saveDB(GetDBFilePath(Name, 1));
            lastSavedTransaction = LatestTransaction;
        }

        public bool IsWritable
        {
            get { return isWritable; }
        }

        public void MarkWritable()
        {
            isWritable = true;
        }
        
        public bool ApplyTransaction(TransactionV1 _transaction)
        {
            return applyTransaction(_transaction);
        }

        public bool ReapplyTransaction(TransactionV1 _transaction)
        {
            return applyTransaction(_transaction,true);
        }

        public bool CanApply(TransactionV1 _transaction)
        {
            return _transaction.CheckPreConditions(this);
        }

        /// <summary>
        /// CheckPreConditions is not called here; CanApply is the separate check for that.
        /// </summary>
        private bool applyTransaction(TransactionV1 _transaction,bool isReapply = false)
        {
            if (!inTransaction)
            {
                inTransaction = true;
                // For example, with the counter at 41, a transaction built with DBVersion 40 or 42
                // is logged and skipped without changing anything.
                if (latestTransaction != _transaction.DBVersion)
                {
                    Debug.Log("Ignoring Transaction " + _transaction.GetType() + " " + _transaction.DBVersion);
                    inTransaction = false;
                    return false;
                }

               
                _transaction.Apply(this,isReapply);

                // A transaction with DBVersion 41 and DBIncrement 3 moves the counter from 41 to
                // 44.
                latestTransaction += (ulong)_transaction.DBIncrement;
                inTransaction = false;
                return true;
            }

            // Reached when an apply call is made while another transaction's Apply is still
            // running.
            Debug.LogError("Cannot interrupt current Transaction!");
            return false;
        }

        /// <summary>
        /// Replays in list order and skips entries whose DBVersion does not match the counter at
        /// that moment. With the counter at 10 and versions 10, 11 and 13, each with increment 1,
        /// the first two apply (10 to 12) and 13 is skipped.
        /// </summary>
        public void ReapplyTransactions(IList<TransactionV1> _transactions)
        {
            for (int i = 0; i < _transactions.Count; i++)
            {
                if (_transactions[i].DBVersion == latestTransaction)
                {
                    applyTransaction(_transactions[i], true);
                }
            }
        }
        /// <summary>
        /// Same replay as ReapplyTransactions, but spread over frames so a long list does not stall
        /// one frame.
        /// </summary>
        public System.Collections.IEnumerator ReapplyTransactionsCo(IList<TransactionV1> _transactions)
        {
            DateTime timestamp = DateTime.UtcNow;

            for (int i = 0; i < _transactions.Count; i++)
            {
                if (_transactions[i].DBVersion == latestTransaction)
                {
                    applyTransaction(_transactions[i], true);
                }

                DateTime now = DateTime.UtcNow;
                double diff = now.Subtract(timestamp).TotalMilliseconds;
                
                // After more than 10 ms of work it waits for the end of the frame and restarts the
                // timer; the check runs after every entry, applied or skipped.
                if (diff > 10f)
                {
                    yield return new WaitForEndOfFrame();
                    timestamp = DateTime.UtcNow;
                }
            }
        }
    }
}
