/*
 * Downloads asset bundles from a remote server one at a time and keeps the loaded ones by name.
 * RequestAssetBundle only queues a task. Update drives checkDownloads, which finishes the running
 * request, keeps or unloads its bundle, raises AssetBundleLoaded and then starts the next queued
 * task. GetAsset loads from a kept bundle asynchronously and delivers the result through a polled
 * task queue that Update also drives.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Networking;
using aldetor.util;

namespace aldetor {
    [Serializable]
    public class RemoteAssetBundleIdentifier {
        public string   name;
        public string   hash;
        public string   crc;
        public Hash128 GetHash() { return Hash128.Parse(hash);  }
        public uint GetCrc() { return uint.Parse(crc);  }
    }

    public class RemoteAssetManager : MonoBehaviour {
        private static RemoteAssetManager       instance = null;
        private class DowloadQueueInfo {
            
            public string       Name;
            public Hash128      Hash;
            public uint         CRC;
            public bool         PrefetchOnly;
        }

        private UnityWebRequest                 activeRequest = null;
        private DowloadQueueInfo                activeRequestInfo = null;

        private string                          assetURL = "https://remote-assets.example/game-bundles/";
        private List<DowloadQueueInfo>          downloadQueue = new List<DowloadQueueInfo>();
        private Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
        private DelayableTaskQueue              delayableTasks = new DelayableTaskQueue();

        /// <summary>
        /// Adding the component runs Awake inside AddComponent, which sets instance, so the getter
        /// returns the new component.
        /// </summary>
        public static RemoteAssetManager Instance {
			get {
				if (instance == null) {
                    GameObject  go = new GameObject("RemoteAssetManager");
                    go.AddComponent<RemoteAssetManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// A second component destroys its own GameObject so only the first survives; the survivor
        /// persists across scene loads.
        /// </summary>
        private void Awake() {
            if (instance != null && instance.GetInstanceID() != this.GetInstanceID()) {
                GameObject.Destroy(this.gameObject);
                return;
            }
            instance = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>
        /// Every platform other than iPhone uses the android folder.
        /// </summary>
        private string getRemoteURL(string _bundleName) {
            String  url = assetURL + "android/" + _bundleName;
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                url = assetURL + "ios/" + _bundleName;
            }
            return url;
        }

        /// <summary>
        /// At most one request runs at a time. A finished request whose bundle failed to load
        /// raises no event; either way the slot is freed.
        /// </summary>
        private void checkDownloads() {
            if (activeRequest != null) {
                if (activeRequest.isDone == true) {
                    DownloadHandlerAssetBundle   handler = activeRequest.downloadHandler as DownloadHandlerAssetBundle;
                    if (handler != null) {
                        AssetBundle  bundle = handler.assetBundle;
                        if (bundle != null) {
                            // Prefetched bundles are dropped right away; a bundle already kept
                            // under the same name is also unloaded, so the dictionary keeps the
                            // first one.
                            if (activeRequestInfo.PrefetchOnly) {
                                bundle.Unload(true);
                            } else {
                                if (assetBundles.ContainsKey(activeRequestInfo.Name)) {
                                    bundle.Unload(true);
                                } else {
                                    assetBundles.Add(activeRequestInfo.Name, bundle);
                                }
                            }
                            if (AssetBundleLoaded != null) {
                                AssetBundleLoaded(activeRequestInfo.Name);
                            }
                        }
                    }
                    activeRequest = null;
                    activeRequestInfo = null;
                }
            }

            // A queued task for a bundle already kept is dropped without a request, and the next
            // task waits for the next Update.
            if (activeRequest == null && downloadQueue.Count > 0) {
                DowloadQueueInfo  task = downloadQueue[0];
                downloadQueue.RemoveAt(0);

                if (assetBundles.ContainsKey(task.Name) == false) {
                    // The file name is the bundle name, an underscore and the hash text, under the
                    // platform folder.
                    String      url = this.getRemoteURL(task.Name + "_" + task.Hash.ToString());
                    activeRequestInfo = task;
                    activeRequest =  new UnityWebRequest(url);

                    // Passing hash and CRC lets Unity's bundle cache and CRC check apply to this
                    // download.
                    DownloadHandlerAssetBundle  handler = new DownloadHandlerAssetBundle(activeRequest.url, task.Hash, task.CRC);
                    activeRequest.downloadHandler = handler;
                    activeRequest.Send();
                }
            }
        }

        public event Action<string>     AssetBundleLoaded;
        /// <summary>
        /// Only queues; a repeated request is skipped in checkDownloads if the bundle is already
        /// kept by the time it is reached.
        /// </summary>
        public void RequestAssetBundle(RemoteAssetBundleIdentifier  _bundleId) {
            DowloadQueueInfo  task = new DowloadQueueInfo();
            task.Name = _bundleId.name;
            task.Hash = _bundleId.GetHash();
            task.CRC = _bundleId.GetCrc();
            downloadQueue.Add(task);
        }

        public void UnloadAllBundles() {
            foreach (var bundle in assetBundles.Values) {
                bundle.Unload(true);
            }
            assetBundles.Clear();
        }


        public bool IsBundleLoaded(RemoteAssetBundleIdentifier  _bundleId) {
            return assetBundles.ContainsKey(_bundleId.name);
        }

        /// <summary>
        /// If the bundle is not kept, the callback is never called. Otherwise it runs on a later
        /// frame with the T component of the loaded GameObject, or with null when the asset is not
        /// a GameObject or lacks that component.
        /// </summary>
        public void GetAsset<T>(string _bundleName, string _path, Action<T> _callback) where T : class {
            if (assetBundles.ContainsKey(_bundleName)) {
                AssetBundle  bundle = assetBundles[_bundleName];
                AssetBundleRequest  request = bundle.LoadAssetAsync(_path);
                // Returning true reports completion; false keeps the task being polled.
                DelayableTaskQueue.DelayableTask    delayTask = new DelayableTaskQueue.DelayableTask(delegate () {
                    if (request.isDone) {
                        GameObject  gObj = request.asset as GameObject;
                        if (gObj != null) {
                            _callback(gObj.GetComponent<T>());
                        } else {
                            _callback(null);
                        }
                        return true;
                    }
                    return false;
                });
                delayableTasks.AddDelayableTask(delayTask);
            }
        }

        /// <summary>
        /// Download progress and asset callbacks both advance only while this component updates.
        /// </summary>
        private void Update() {
            this.checkDownloads();
            this.delayableTasks.ProcessTasks();
        }
    }
}
