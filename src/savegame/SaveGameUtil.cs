/*
 * Static helpers for save files on disk: each logical file is written twice, as "-A.dat" and
 * "-B.dat" under Application.persistentDataPath, each with a 4-byte length prefix, the payload and
 * a 32-byte HMAC-SHA256 tag. Loading checks the tag, or a 16-byte MD5 digest when the trailer is
 * that short, deserializes both copies and keeps the one with the later timestamp. A single
 * damaged or missing copy therefore does not lose the data. ConvertSaveGame turns null, current or
 * older objects into a requested type, and static dictionaries cache bytes and playtime by file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using aldetor.brabemex;
using aldetor.util;

namespace aldetor.savegame
{
    public class SaveGameUtil
    {
        /// <summary>
        /// The key is UTF-8 encoded for both writing and checking tags; changing it makes every
        /// file written with the old key fail verification and load as null.
        /// </summary>
        public const string KEY = "YOUR_SAVEGAME_HMAC_KEY";

        private static bool dontSave = false;

        // static mapping filename -> data
        static Dictionary<string, byte[]> fileCache = new Dictionary<string, byte[]>(); 
        // stattic mapping filename -> playtime
        static Dictionary<string, long> playTimeCache = new Dictionary<string, long>();

        // static mapping filename -> data manager type
        static Dictionary<string, Type> dataManagers = new Dictionary<string, Type>()
        {
            { "CTX",                typeof(GameContext) },
            { "OBJ",                typeof(aldetor.objectives.ObjectivesManager) },
            { "BOO",                typeof(BoostManager) },
            { "PROG",               typeof(GameProgressManager) },
            { "SHIP",               typeof(ShipManager) },
            { "TUT",                typeof(TutorialManager) },
            { "CUR",                typeof(WalletManager) },
            { "MF_DEVMSG",          typeof(BrabeMexDevMsgService) },
            { "MF_USER",            typeof(BrabeMexUserService) },
            { "PROMO",              typeof(PromotionManager) },
            { "MF_BROADCAST",       typeof(BrabeMexBroadcastService) },
            { "DAILY_RAFFLE",       typeof(DailyRaffleManager) }
        };

        public delegate object SaveGameConverterDelegate(object _obj);

        /// <summary>
        /// Cases in order: null gives a new T; an object already of type T is returned as the same
        /// instance; with no delegate, old data is dropped for a new T; otherwise the delegate's
        /// intermediate result is copied into a new T by GameUtil.CopyData, and a null intermediate
        /// also gives a new T.
        /// </summary>
        public static T ConvertSaveGame<T>(object _from, SaveGameConverterDelegate _delegate) where T : class, new()
        {
            // no saved object, just return new one
            if (_from == null)
                return new T();

            // saved object is of correct type, simply 
            if (_from is T)
                return (T)_from;

            // a converter
            if (_delegate == null)
                return new T();

            // ok old data has to be converted
            var intermediate = _delegate(_from);

            if (intermediate != null)
            {
                var conv = new T();
                GameUtil.CopyData(intermediate, conv);
                return conv;
            }

            return new T();
        } 

        // ------- raw byte functionality -------------------------
        private static bool compareHash(byte[] _hash1, byte[] _hash2)
        {
            // Different lengths never match; otherwise the comparison stops at the first differing
            // byte.
            if (_hash1.Length != _hash2.Length)
                return false;

            for (int i = 0; i < _hash1.Length; i++)
            {
                if (_hash1[i] != _hash2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The layout is a 4-byte length from
        /// BitConverter, in the machine's byte order, then the payload, then the tag; loadDataRaw
        /// reads back this exact order.
        /// </summary>
        private static void StoreDataRaw(byte[] _data, byte[] _hash, string filename)
        {
            var writeStream = File.Open(filename, FileMode.Create);

            // write file length
            writeStream.Write(BitConverter.GetBytes(_data.Length), 0, 4);
            // write content
            writeStream.Write(_data, 0, _data.Length);
            // write hash
            writeStream.Write(_hash, 0, _hash.Length);
            writeStream.Close();
        }

        /// <summary>
        /// Inserts or overwrites, so repeated calls for one name keep only the latest bytes.
        /// </summary>
        private static void cacheBytes(string _name, byte[] _data)
        {
            if (fileCache.ContainsKey(_name))
                fileCache[_name] = _data;
            else
                fileCache.Add(_name, _data);
        }

        public static byte[] GetCachedBytes(string _name)
        {
            if (fileCache.ContainsKey(_name))
                return fileCache[_name];
            return null;
        }

        private static void cachePlayTime(string _name, long _playtime)
        {
            if (playTimeCache.ContainsKey(_name))
                playTimeCache[_name] = _playtime;
            else
                playTimeCache.Add(_name, _playtime);
        }

        private static void clearCache()
        {
            playTimeCache.Clear();
            fileCache.Clear();
        }

        /// <summary>
        /// Returns 0 when no playtime is cached.
        /// </summary>
        public static long GetHighestPlayTime()
        {
            long highest = 0;
            foreach (long l in playTimeCache.Values)
            {
                if (l > highest)
                    highest = l;
            }
            return highest;
        }

        /// <summary>
        /// An uncached name gives 0 here, unlike the -1 that SaveGameManager.GetFilePlaytime
        /// returns.
        /// </summary>
        public static long GetCachedPlayTime(string _name)
        {
            if (playTimeCache.ContainsKey(_name))
                return playTimeCache[_name];
            return 0;
        }

        // ----------------------------------

        public static void StoreRawData(string _fileName, byte[] _data)
        {
            // Stores the caller's bytes as they are, with the same tag and the same two copies as
            // SaveDataToFile.
            HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(KEY));
            byte[] hash = hmac.ComputeHash(_data);

            string path1 = Application.persistentDataPath + "/" + _fileName + "-A.dat";
            StoreDataRaw(_data, hash, path1);

            string path2 = Application.persistentDataPath + "/" + _fileName + "-B.dat";
            StoreDataRaw(_data, hash, path2);
        }

        private static byte[] loadDataRaw(string _filename)
        {
            try
            {
                FileStream readstream = File.Open(_filename, FileMode.Open);

                // ---------- file length ----------
                byte[] fileLength = new byte[4];           // int = 4 bytes
                int cnt = readstream.Read(fileLength, 0, 4);
                if (cnt < 4)
                {
                    readstream.Close();
                    return null;
                }
                // A negative length makes the array allocation throw, which the catch below turns
                // into null.
                int fileLen = BitConverter.ToInt32(fileLength, 0);
                // ---------- the data ----------
                byte[] streamBuffer = new byte[fileLen];
                cnt = readstream.Read(streamBuffer, 0, fileLen);
                if (cnt < fileLen)
                {
                    readstream.Close();
                    return null;
                }
                // ---------- the hash ----------
                int hashLength = 32;
                byte[] hashBuffer = new byte[hashLength];
                // The buffer holds 32 bytes, but a short trailer reads fewer; the count read then
                // picks the check below.
                cnt = readstream.Read(hashBuffer, 0, hashLength);
                if (cnt < 16)
                {
                    readstream.Close();
                    return null;
                }
                readstream.Close();

                // 16 bytes means an MD5 digest of the payload, 32 means an HMAC-SHA256 tag; any
                // count from 17 to 31 returns null.
                if (cnt == 16)
                {
                    MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
                    byte[] computedHash = md5Hash.ComputeHash(streamBuffer);

                    var currentHash = new byte[16];
                    for (int i = 0; i < 16; i++)
                    {
                        currentHash[i] = hashBuffer[i];
                    }

                    if (compareHash(currentHash, computedHash))
                    {
                        return streamBuffer;
                    }
                }
                else if (cnt == 32)
                {
                    HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(KEY));
                    byte[] computedHash = hmac.ComputeHash(streamBuffer);

                    if (compareHash(hashBuffer, computedHash))
                    {
                        return streamBuffer;
                    }
                }
                else
                {
                    return null;
                }

                return null;
            }
            // File not found or other error
            catch
            {
                return null;
            }
        }

        // will not return the object that's closest to the latest version, but the one you passed into it
        // bytes object needs to be latest version because texts will be retrieved from it
        public static ISaveGameData LoadFromPureBytes(byte[] _data)
        {
            var formatter = new BinaryFormatter();
            formatter.Binder = new CustomRefactorBinder();
            var stream = new MemoryStream(_data);

            ISaveGameData d = null;
            
            try 
            {
                d = formatter.Deserialize(stream) as ISaveGameData;
            }
            catch { }

            return d;
        }

        // --- first element might be null
        private static object chooseNewerObject(object _a, object _b)
        {
            // On equal timestamps the first argument wins, so copy A is preferred over B. An
            // object with no timestamp gets DateTime.MinValue and loses to any copy that has one.
            if (_a != null && _b != null)
            {
                if (DateTime.Compare(extractTimeStamp(_a), extractTimeStamp(_b)) >= 0)
                    return _a;
                else
                    return _b;
            }
            else
            {
                if (_a != null)
                    return _a;
                if (_b != null)
                    return _b;
            }

            return null;
        }

        /// <summary>
        /// Null bytes, or bytes that fail to deserialize, give null, so one bad copy simply drops
        /// out of the choice.
        /// </summary>
        private static object deserialize(byte[] _bytes)
        {
            var formatter = new BinaryFormatter();
            formatter.Binder = new CustomRefactorBinder();

            object d = null;
            if (_bytes != null)
            {
                var stream = new MemoryStream(_bytes);
                try { d = formatter.Deserialize(stream); } catch {}
            }
            
            return d;
        }

        /// <summary>
        /// Gives the default DateTime for objects that are neither ISaveGameData nor a container.
        /// </summary>
        private static DateTime extractTimeStamp(object _obj)
        {
            if (_obj is ISaveGameData)
                return ((ISaveGameData)_obj).GetSaveGameTimestamp();
            if (_obj is SaveGameV3Container)
                return ((SaveGameV3Container)_obj).Timestamp;
            return new DateTime();
        }

        /// <summary>
        /// True if either copy exists, even when only one survived.
        /// </summary>
        public static bool ExistsFile(string _filename)
        {
            string path = Application.persistentDataPath + "/" + _filename + "-A.dat";
            if (File.Exists(path))
                return true;

            path = Application.persistentDataPath + "/" + _filename + "-B.dat";
            return File.Exists(path);
        }

        /// <summary>
        /// Each copy is renamed to ".old"; the earlier ".old" is deleted first because File.Move
        /// throws when the target exists, and File.Delete does nothing for a missing file.
        /// </summary>
        public static void MarkFileDeleted(string _filename)
        {
            var path = Application.persistentDataPath + "/" + _filename + "-A.dat";
            if (File.Exists(path))
            {
                File.Delete(Application.persistentDataPath + "/" + _filename + "-A.old");
                File.Move(path, Application.persistentDataPath + "/" + _filename + "-A.old");
            }

            path = Application.persistentDataPath + "/" + _filename + "-B.dat";
            if (File.Exists(path))
            {
                File.Delete(Application.persistentDataPath + "/" + _filename + "-B.old");
                File.Move(path, Application.persistentDataPath + "/" + _filename + "-B.old");
            }
        }

        /// <summary>
        /// Both copies are read and checked independently; the result is the newer valid one, or
        /// null when neither verifies and deserializes.
        /// </summary>
        public static object LoadDataFromFile(string _filename)
        {
            var path = Application.persistentDataPath + "/" + _filename + "-A.dat";
            var bytes = loadDataRaw(path);
            object copyA = deserialize(bytes);

            path = Application.persistentDataPath + "/" + _filename + "-B.dat";
            bytes = loadDataRaw(path);
            object copyB = deserialize(bytes);

            return chooseNewerObject(copyA, copyB);
        }

        public static void SaveDataToFile(SaveGameV3Container _savegame, string _filename)
        {
            // The cast selects the object overload; without it this call would resolve to itself
            // and recurse forever.
            SaveDataToFile((object)_savegame, _filename);
        }

        // should only be called byt SaveGameManager
        // this can be either of type SaveGameDataV3 or a SaveGameV3Container
        public static void SaveDataToFile(object _obj, string _filename)
        {
            // Both copies get identical bytes and the same tag, so either one alone is enough to
            // restore the data.
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, _obj);
            byte[] data = stream.GetBuffer();

            HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(KEY));
            byte[] hash = hmac.ComputeHash(data);

            string path1 = Application.persistentDataPath + "/" + _filename + "-A.dat";
            StoreDataRaw(data, hash, path1);

            string path2 = Application.persistentDataPath + "/" + _filename + "-B.dat";
            StoreDataRaw(data, hash, path2);            

        }

        /// <summary>
        /// A cache hit is deserialized through LoadFromPureBytes, and for ISaveGameDataV2 data its
        /// playtime is written back to the playtime cache.
        /// </summary>
        public static ISaveGameData LoadData(string _filename)
        {
            var cachedBytes = GetCachedBytes(_filename);
            if (cachedBytes != null)
            {
                var d = LoadFromPureBytes(cachedBytes);
                if (d is ISaveGameDataV2)
                {
                    var svd = d as ISaveGameDataV2;
                    cachePlayTime(_filename, svd.PlayTime);
                }
                return d;
            }

            var path = Application.persistentDataPath + "/" + _filename + "-A.dat";
            var bytes1 = loadDataRaw(path);

            path = Application.persistentDataPath + "/" + _filename + "-B.dat";
            var bytes2 = loadDataRaw(path);

            int choice = -1;

            if (choice == 0)
            {
                cacheBytes(_filename, bytes1);
            }

            if (choice == 1)
            {
                cacheBytes(_filename, bytes2);
            }

            return null;
        }

        public static void RefreshDataManagersCo()
        {
        }

        /// <summary>
        /// Removes both copies outright, unlike MarkFileDeleted, which keeps them as ".old" files.
        /// </summary>
        public static void DeleteFile(string _filename)
        {
            string path1 = Application.persistentDataPath + "/" + _filename + "-A.dat";
            File.Delete(path1);

            string path2 = Application.persistentDataPath + "/" + _filename + "-B.dat";
            File.Delete(path2);
        }
    }
}
