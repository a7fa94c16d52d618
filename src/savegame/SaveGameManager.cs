/*
 * A single persistent component loads every known save file into an in-memory cache, hands out
 * deserialized copies of the cached state and writes changed state back to disk through
 * SaveGameUtil. Each frame, Update drives a 10-second autosave tick and counts down delayed store
 * jobs keyed by aspect, running each job once its timeout runs out. Pausing, or calling OnExit,
 * runs all pending jobs at once and then the priority-suspend, autosave and suspend callbacks, in
 * that order. GetState and the per-file accessors find nothing until LoadAllCo has filled
 * fileCache; only LoadAllCo, StoreSaveGame and OverwriteSaveGame add entries to it. Conversion to
 * the newest data layout is found by reflection on each mapped manager type's static
 * ConvertSaveGame method.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using aldetor.brabemex;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;

namespace aldetor.savegame
{
    public class SaveGameManager : MonoBehaviour
    { 
        /// <summary>
        /// A pending store for one aspect: Update lowers Timeout by the frame time in seconds, and
        /// Callback runs once when Timeout reaches zero or when the application pauses.
        /// </summary>
        public class SaveGameJob
        {
            public SaveGameAspect Aspect;
            public System.Action Callback;
            public float Timeout;
        }

        /// <summary>
        /// Cached per file name: Data holds the serialized SaveGameDataV3, not the whole container,
        /// and Hash is the container's hash, which hasChanged compares to skip writing identical
        /// data.
        /// </summary>
        public class FileCachEntry
        {
            public string Hash;
            public long Playtime;
            public byte[] Data;
        }

        // ==== instance ====
        private static SaveGameManager instance = null;

        /// <summary>
        /// Creates a GameObject named "SaveGame" carrying this component on first access;
        /// AddComponent runs Awake, which registers the new component and keeps it across scene
        /// loads.
        /// </summary>
        public static SaveGameManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("SaveGame");
                    instance = go.AddComponent<SaveGameManager>();
                }

                return instance;
            }
        }

        // map savegame datatypes to filenames
        private static Dictionary<string, Type> dataManagers = new Dictionary<string, Type>()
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
            { "SET",                typeof(SettingsManager) },
            { "DAILY_RAFFLE",       typeof(DailyRaffleManager) },
            { "CHEST",              typeof(FlyingChestManager) }
        };

        // ==== instance data ====

        // key: save aspect
        // value: delayed store job
        private Dictionary<SaveGameAspect, SaveGameJob> jobs = new Dictionary<SaveGameAspect, SaveGameJob>();

        // jobs who have timed out and need to be executed
        private List<SaveGameAspect> overdueJobs = new List<SaveGameAspect>();

        private List<System.Action> autoSaveCallbacks = new List<System.Action>();

        private List<System.Action> prioritySuspendCallbacks = new List<System.Action>();

        private List<System.Action> suspendCallback = new List<System.Action>();

        private float elapsedTime;

        // key: filename
        // val: hash & data
        private Dictionary<string, FileCachEntry> fileCache = new Dictionary<string, FileCachEntry>();

        /// <summary>
        /// Keeps a single instance: a second component whose instance ID differs from the
        /// registered one destroys its own GameObject and returns before it can register.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
                if (instance.GetInstanceID() != GetInstanceID())
                {
                    Destroy(gameObject);
                    return;
                }

            DontDestroyOnLoad(gameObject);
            instance = this;
        }

        // ==== public ====

        public void AddDelayedStoreJob(SaveGameAspect _aspect, System.Action _job, float _timeout)
        {
            // One job per aspect: a repeat call replaces the callback and restarts the countdown,
            // so quick changes to one aspect collapse into a single store. Example: a timeout of 2
            // set at t=0 and again at t=1.5 runs once, near t=3.5.
            if (jobs.ContainsKey(_aspect))
            {
                jobs[_aspect].Callback = _job;
                jobs[_aspect].Timeout = _timeout;
            }
            else
            {
                jobs.Add(_aspect, new SaveGameJob
                {
                    Aspect = _aspect,
                    Callback = _job,
                    Timeout = _timeout
                });
            }
        }

        /// <summary>
        /// Autosave callbacks run every 10 seconds from Update and again on pause; the list accepts
        /// duplicates, and List.Remove takes out only the first match.
        /// </summary>
        public void AddAutoSaveCallback(System.Action _callback)
        {
            autoSaveCallbacks.Add(_callback);
        }

        public void RemoveAutoSaveCallback(System.Action _callback)
        {
            autoSaveCallbacks.Remove(_callback);
        }

        public void AddSuspendCallback(System.Action _callback)
        {
            suspendCallback.Add(_callback);
        }

        public void RemoveSuspendCallback(System.Action _callback)
        {
            suspendCallback.Remove(_callback);
        }

        /// <summary>
        /// Priority suspend callbacks run on pause after the delayed jobs, before the autosave and
        /// ordinary suspend callbacks.
        /// </summary>
        public void AddPrioritySuspendCallback(System.Action _callback)
        {
            prioritySuspendCallbacks.Add(_callback);
        }

        public void RemovePrioritySuspendCallback(System.Action _callback)
        {
            prioritySuspendCallbacks.Remove(_callback);
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            // Time.deltaTime follows Time.timeScale, so both the autosave tick and the job
            // timeouts slow down or stop with it.
            elapsedTime += deltaTime;

            // ==== autosave ====
            const float AUTOSAVE_PERIOD = 10f;
            if (elapsedTime > AUTOSAVE_PERIOD)
            {
                // Subtracting the period instead of resetting to zero keeps the leftover time:
                // 10.3 becomes 0.3, so the next tick comes 9.7 seconds later. A frame fires at
                // most one tick, even after a long stall.
                elapsedTime -= AUTOSAVE_PERIOD;
                for (int i = 0; i < autoSaveCallbacks.Count; ++i)
                    autoSaveCallbacks[i]();
            }

            // ==== check for delayed jobs ====
            overdueJobs.Clear();
            // Overdue aspects are collected first, because removing entries from jobs while
            // enumerating its Values would throw.
            foreach (SaveGameJob job in jobs.Values)
            {
                job.Timeout -= deltaTime;
                
                if (job.Timeout <= 0f)
                    overdueJobs.Add(job.Aspect);
            }

            // process overdue jobs
            for (int i = 0; i < overdueJobs.Count; ++i)
            {
                SaveGameAspect key = overdueJobs[i];
                SaveGameJob job = jobs[key];
                jobs.Remove(key);
                // The job leaves the dictionary before its callback runs, so a callback that
                // schedules the same aspect again gets a new job that is kept.
                job.Callback();
            }
        }

        private void OnApplicationPause(bool _pause)
        {
            // On pause every pending job runs at once, whatever time it has left, and the
            // dictionary is emptied before the callback lists run.
            if (_pause)
            {
                // process all delayed store jobs
                foreach (SaveGameJob job in jobs.Values)
                    job.Callback();
                jobs.Clear();

                for (int i = 0; i < prioritySuspendCallbacks.Count; ++i)
                    prioritySuspendCallbacks[i]();

                for (int i = 0; i < autoSaveCallbacks.Count; ++i)
                    autoSaveCallbacks[i]();

                for (int i = 0; i < suspendCallback.Count; ++i)
                    suspendCallback[i]();
            }
        }

        /// <summary>
        /// Quitting reuses the pause flush, so the same jobs and callbacks run on exit.
        /// </summary>
        public void OnExit()
        {
            OnApplicationPause(true);
        }

        /// <summary>
        /// Reverse lookup by exact runtime type with a linear scan; a subclass of a mapped type, or
        /// any unmapped type, gives null.
        /// </summary>
        private string lookupFileName(ISaveGameDataManager _manager)
        {
            Type type = _manager.GetType();
            foreach (KeyValuePair<string, Type> kvp in dataManagers)
            {
                if (kvp.Value == type)
                    return kvp.Key;
            }

            return null;
        }

        /// <summary>
        /// Unknown names give null instead of the KeyNotFoundException the indexer would throw.
        /// </summary>
        private Type lookupManager(string _fileName)
        {
            if (dataManagers.ContainsKey(_fileName))
                return dataManagers[_fileName];

            return null;
        }

        /// <summary>
        /// The BinaryFormatter output here is both the cached byte form and the input to the
        /// SHA-256 hash.
        /// </summary>
        private byte[] serializeData(SaveGameDataV3 _data)
        {
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, _data);

            return stream.GetBuffer();
        }

        /// <summary>
        /// Returns null for null input, for bytes that fail to deserialize and for objects that are
        /// not SaveGameDataV3; CustomRefactorBinder resolves the stored type names.
        /// </summary>
        private SaveGameDataV3 deserializeData(byte[] _data)
        {
            var formatter = new BinaryFormatter();
            formatter.Binder = new CustomRefactorBinder();

            SaveGameDataV3 cur = null;
            if (_data != null)
            {
                var stream = new MemoryStream(_data);
                try
                {
                    cur = formatter.Deserialize(stream) as SaveGameDataV3;
                }
                catch { }
            }

            return cur;
        }

        // will call ComputeHash which might be slow!
        private string calculateSHA256Hash(byte[] _data)
        {
            // BitConverter.ToString gives dash-separated byte pairs, so stripping the dashes
            // leaves 64 uppercase hex characters for the 32-byte digest.
            SHA256 mySHA256 = SHA256Managed.Create();
            byte[] hashValue = mySHA256.ComputeHash(_data);
            string sha256 = System.BitConverter.ToString(hashValue);
            return sha256.Replace("-", string.Empty);
        }

        /// <summary>
        /// Every type in dataManagers must declare a public static ConvertSaveGame with one object
        /// parameter. It receives the raw loaded object, which may be null, and a result that is
        /// not SaveGameDataV3 becomes null.
        /// </summary>
        private SaveGameDataV3 convertToNewest(string _filename, object _obj)
        {
            var type = lookupManager(_filename);

            if (type == null)
            {
                Debug.LogError("Unknown SaveGame File: " + _filename);
                return null;
            }

            // the manager class looks for the conversion method
            // if _obj is already the newest version, a copy is returned
            var methodInfo = type.GetMethod("ConvertSaveGame", BindingFlags.Static | BindingFlags.Public);

            var obj = methodInfo.Invoke(null, new object[] { _obj });

            return obj as SaveGameDataV3;
        }

        private SaveGameV3Container convertToSaveGameV3Container(string _filename, object _obj)
        {
            // A loaded container already holds newest-layout data, its hash, playtime and
            // timestamp, so it passes through unchanged.
            if (_obj is SaveGameV3Container)
                return (SaveGameV3Container)_obj;

            var converted = convertToNewest(_filename, _obj);

            var container = new SaveGameV3Container();
            container.Data = converted;

            // Older objects supply playtime and timestamp only if they implement the matching
            // interface; otherwise the container keeps 0 and the default DateTime.
            if (_obj is ISaveGameDataV2)
                container.PlayTime = ((ISaveGameDataV2)_obj).PlayTime;

            if (_obj is ISaveGameData)
                container.Timestamp = ((ISaveGameData)_obj).GetSaveGameTimestamp();

            // The hash is computed as in StoreSaveGame and OverwriteSaveGame, over serializeData
            // output, so hasChanged compares values built the same way.
            container.Hash = calculateSHA256Hash(serializeData(converted));

            return container;
        }

        /// <summary>
        /// Goes through every mapped type; types without a public static Instance property, with a
        /// null instance or with an instance that is not an ISaveGameDataManager are skipped.
        /// RefreshData runs only where supportsRefresh returns true.
        /// </summary>
        public void RefreshDataManagers()
        {
            foreach (KeyValuePair<string, Type> kvp in dataManagers)
            {
                var prop = kvp.Value.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);

                if (prop != null)
                {
                    var obj = prop.GetValue(null, null);
                    if (obj != null && obj is ISaveGameDataManager)
                    {
                        ISaveGameDataManager manager = obj as ISaveGameDataManager;
                        if (manager.supportsRefresh())
                            manager.RefreshData();
                    }
                }
            }
        }

        // preload all save game files and payload into memory
        public IEnumerator LoadAllCo()
        {
            // The keys are copied into a list so the index-based loop keeps a fixed order while it
            // resumes across yields.
            var files = new List<string>();
            foreach (var file in dataManagers.Keys)
                files.Add(file);

            yield return new WaitForEndOfFrame();

            int idx = 0;
            float start = Time.realtimeSinceStartup;

            while (idx < files.Count)
            {
                var fileName = files[idx];
                // A missing or unverifiable file comes back as null and still goes through
                // conversion and into the cache.
                var saveGame = SaveGameUtil.LoadDataFromFile(fileName);

                // if the loaded object is not of latest version, it will be converted
                // if the loaded object is of latest version, a copy is returned
                var container = convertToSaveGameV3Container(fileName, saveGame);

                // store in cache
                addToCache(fileName, container);

                idx++;

                float now = Time.realtimeSinceStartup;

                // if we started a certain amount of time ago, wait till next frame
                if (now - start > 0.015)
                {
                    yield return new WaitForEndOfFrame();
                    start = Time.realtimeSinceStartup;
                }
            }
        }

        // return just a deserialized copy, 
        // loading, saving & updating to the latest version is handled asynchronously
        public SaveGameDataV3 GetState(ISaveGameDataManager _manager)
        {
            // Each call deserializes a fresh copy, so callers can change it without touching the
            // cache. The result is null, with an error log, when the manager type is unmapped or
            // its file is not cached yet.
            var fileName = lookupFileName(_manager);

            if (fileName != null && fileCache.ContainsKey(fileName))
            {
                return deserializeData(fileCache[fileName].Data);
            }

            Debug.LogError("SaveGameManager.GetState() called from unknown DataManager of Type: " + _manager.GetType());
            return null;
        }

        /// <summary>
        /// Creates the entry or updates it; only the container's Data is serialized here, so later
        /// reads give SaveGameDataV3 directly.
        /// </summary>
        private void addToCache(string _filename, SaveGameV3Container _container)
        {
            if (!fileCache.ContainsKey(_filename))
                fileCache.Add(_filename, new SaveGameManager.FileCachEntry());
            
            fileCache[_filename].Hash = _container.Hash;
            fileCache[_filename].Data = serializeData(_container.Data);
            fileCache[_filename].Playtime = _container.PlayTime;
        }

        /// <summary>
        /// The largest cached playtime; 0 when the cache is empty or holds no positive value.
        /// </summary>
        public long HighestPlayTime
        {
            get
            {
                long highest = 0; 
                
                foreach (var kvp in fileCache)
                {
                    if (kvp.Value.Playtime > highest)
                        highest = kvp.Value.Playtime;
                }

                return highest;
            }
        }

        // ==== craziness for serverside saving & restoring ====

        public string GetFileHash(string _filename)
        {
            if (fileCache.ContainsKey(_filename))
                return fileCache[_filename].Hash;
            return null;
        }

        public long GetFilePlaytime(string _filename)
        {
            if (fileCache.ContainsKey(_filename))
                return fileCache[_filename].Playtime;
            // -1 tells an uncached file apart from one with zero playtime.
            return -1;
        }

        /// <summary>
        /// The cached serialized bytes as a Base64 string; null for an uncached file.
        /// </summary>
        public string GetFileData(string _filename)
        {
            if (fileCache.ContainsKey(_filename)) 
                return System.Convert.ToBase64String(fileCache[_filename].Data);
            return null;
        }

        public SaveGameDataV3 GetFileObject(string _filename)
        {
            if (fileCache.ContainsKey(_filename))
                return deserializeData(fileCache[_filename].Data);
            return null;
        }

        /// <summary>
        /// A per-file snapshot of the cache key, playtime and hash, with no payload.
        /// </summary>
        public class FileState
        {
            public string FileId;
            public long Playtime;
            public string Hash;
        }

        /// <summary>
        /// Builds one FileState per cached file, in the dictionary's enumeration order.
        /// </summary>
        public List<FileState> GetFileStates()
        {
            var states = new List<FileState>();

            foreach (var kvp in fileCache)
            {
                var fileState = new FileState();
                fileState.FileId = kvp.Key;
                fileState.Playtime = kvp.Value.Playtime;
                fileState.Hash = kvp.Value.Hash;
                states.Add(fileState);
            }

            return states;
        }

        /// <summary>
        /// A file that is not cached counts as changed, so the first store of a file always writes.
        /// </summary>
        private bool hasChanged(string _fileName, string _hash)
        {
            if (fileCache.ContainsKey(_fileName))
            {
                return (fileCache[_fileName].Hash != _hash);
            }
            return true;
        }

        /// <summary>
        /// Replaces a file from raw serialized bytes: unknown names are ignored, and bytes that
        /// fail to deserialize reach ConvertSaveGame as null. The result is stamped with the
        /// current UTC time and the given playtime, then written to disk and to the cache with no
        /// change check.
        /// </summary>
        public void OverwriteSaveGame(string _filename, byte[] _bytes, long _playTime)
        {
            var type = lookupManager(_filename);
            if (type == null)
                return;

            // convert/copy it to latest
            var formatter = new BinaryFormatter();
            formatter.Binder = new CustomRefactorBinder();

            object obj = null;
            if (_bytes != null)
            {
                var stream = new MemoryStream(_bytes);
                try { obj = formatter.Deserialize(stream); } catch { }
            }

            var converted = convertToNewest(_filename, obj);

            var container = new SaveGameV3Container();
            container.Data = converted;
            var serialized = serializeData(converted);
            var hash = calculateSHA256Hash(serialized);
            container.Hash = hash;
            container.PlayTime = _playTime;
            container.Timestamp = System.DateTime.UtcNow;

            SaveGameUtil.SaveDataToFile(container, _filename);
            addToCache(_filename, container);
        }

        public void StoreSaveGame(ISaveGameDataManager _manager, SaveGameDataV3 _data, long _playTime)
        {
            // Only a BrabeMexUserService manager gets past this check; every other manager returns
            // without writing anything.
            if (!(_manager is BrabeMexUserService))
                return;

            string filename = lookupFileName(_manager);

            if (filename == null)
            {
                Debug.LogError("Unknown SaveGameManager: " + _manager.GetType());
                return;
            }

            var serialized = serializeData(_data);
            string hash = calculateSHA256Hash(serialized);

            // Disk and cache are written together, and only when the new hash differs from the
            // cached one, so identical data causes no file write.
            if (hasChanged(filename, hash))
            {
                // do saving
                var container = new SaveGameV3Container();
                container.Data = _data;
                container.Hash = hash;
                container.PlayTime = _playTime;
                container.Timestamp = System.DateTime.UtcNow;

                SaveGameUtil.SaveDataToFile(container, filename);
                addToCache(filename, container);
            }
        }

        public void NotifyPrioritySave()
        {
        }
    }
}
