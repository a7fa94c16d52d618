/*
 * Caches Unity assets by GUID for the whole session through a single persistent component that is
 * created on first access. Callers either load at once with EnsureSync or queue references with
 * Ensure. A coroutine started in Start takes one queued reference at a time, waits for its async
 * load and stores the result. It then fires every waiting callback whose whole GUID set has now
 * been reported. isGuidQueued checks both the queue and the in-flight reference, so Ensure never
 * appends a GUID that is already pending, and GetObject only returns what is already cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
	public class AssetCache : MonoBehaviour
	{
		/// <summary>
		/// Singleton backing field, assigned by Awake or by the Instance getter.
		/// </summary>
		private static AssetCache instance;

		private Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

		private List<IWeakReference> loadQueue = new List<IWeakReference>();

		private IWeakReference currentLoading;

		private List<AssetCacheCallbackHelper> waitingCallbacks = new List<AssetCacheCallbackHelper>();

		public static AssetCache Instance
		{
			get
			{
				// With no instance yet, a new GameObject gets the component; AddComponent runs
				// Awake, which assigns instance and marks the object DontDestroyOnLoad.
				if (AssetCache.instance == null)
				{
					GameObject gameObject = new GameObject("AssetCache");
					AssetCache.instance = gameObject.AddComponent<AssetCache>();
				}
				return AssetCache.instance;
			}
		}

		private void Awake()
		{
			// A second copy destroys its own GameObject, so only the first instance survives scene
			// loads.
			if (AssetCache.instance != null && AssetCache.instance.GetInstanceID() != base.GetInstanceID())
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				AssetCache.instance = this;
				UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			}
		}

		private void Start()
		{
			base.StartCoroutine(this.workerThread());
		}

		/// <summary>
		/// Runs for the component's lifetime as a coroutine, handling one queued reference per pass
		/// and waiting for the end of the frame whenever the queue is empty.
		/// </summary>
		private IEnumerator workerThread()
		{
			for (;;)
			{
				if (this.loadQueue.Count > 0)
				{
					this.currentLoading = this.loadQueue[0];
					this.loadQueue.RemoveAt(0);
					string guid = this.currentLoading.GetGUID();
					// Skips the load when EnsureSync cached the GUID while the reference sat in
					// the queue.
					if (!this.cache.ContainsKey(this.currentLoading.GetGUID()))
					{
						ResourceRequest request = this.currentLoading.LoadAsync();
						yield return request;
						UnityEngine.Object loadedObject = request.asset;
						// Checks again after the yield, because EnsureSync can add the same GUID
						// while the request is pending, and Dictionary.Add throws on a duplicate
						// key.
						if (!this.cache.ContainsKey(guid))
						{
							this.cache.Add(guid, loadedObject);
						}
					}
					this.currentLoading = null;
					// Runs even when the load was skipped, so waiters still hear about the GUID.
					// Walking backwards keeps RemoveAt from shifting entries not yet visited.
					// Entries a callback adds through Ensure land past the current index and are
					// not checked in this pass.
					for (int i = this.waitingCallbacks.Count - 1; i >= 0; i--)
					{
						if (this.waitingCallbacks[i].UpdateGuid(guid))
						{
							Action callback = this.waitingCallbacks[i].Callback;
							this.waitingCallbacks.RemoveAt(i);
							callback();
						}
					}
				}
				else
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		private bool isGuidCached(string _guid)
		{
			return this.cache.ContainsKey(_guid);
		}

		private bool isGuidQueued(string _guid)
		{
			// The reference being loaded right now counts as queued, so it is not appended a
			// second time.
			return (this.currentLoading != null && this.currentLoading.GetGUID() == _guid) || this.loadQueue.Exists((IWeakReference _reference) => _reference.GetGUID() == _guid);
		}

		public void EnsureSync(IWeakReference _reference)
		{
			List<IWeakReference> list = new List<IWeakReference>();
			list.Add(_reference);
			this.EnsureSync(list);
		}

		public void Ensure(IWeakReference _reference, Action _callback)
		{
			List<IWeakReference> list = new List<IWeakReference>();
			list.Add(_reference);
			this.Ensure(list, _callback);
		}

		/// <summary>
		/// Loads each uncached reference on the calling thread and stores it immediately, without
		/// touching the queue or the waiting callbacks.
		/// </summary>
		public void EnsureSync(List<IWeakReference> _references)
		{
			for (int i = 0; i < _references.Count; i++)
			{
				string guid = _references[i].GetGUID();
				if (!this.isGuidCached(guid))
				{
					UnityEngine.Object value = _references[i].LoadSync();
					this.cache.Add(guid, value);
				}
			}
		}

		/// <summary>
		/// Puts every uncached GUID into the set, whether it was already queued or is appended now.
		/// With nothing missing, the callback runs before Ensure returns; otherwise a helper holds
		/// the set until the worker has reported each GUID. Example: A is cached, B is queued and C
		/// is new, so the set is {B, C}, C is appended, and the callback fires after both have
		/// finished.
		/// </summary>
		public void Ensure(List<IWeakReference> _references, Action _callback)
		{
			HashSet<string> hashSet = new HashSet<string>();
			for (int i = 0; i < _references.Count; i++)
			{
				string guid = _references[i].GetGUID();
				if (!this.isGuidCached(guid))
				{
					if (this.isGuidQueued(guid))
					{
						hashSet.Add(guid);
					}
					else
					{
						hashSet.Add(guid);
						this.loadQueue.Add(_references[i]);
					}
				}
			}
			if (hashSet.Count == 0)
			{
				_callback();
			}
			else
			{
				AssetCacheCallbackHelper item = new AssetCacheCallbackHelper(hashSet, _callback);
				this.waitingCallbacks.Add(item);
			}
		}

		/// <summary>
		/// Returns null when the GUID is not cached or when the cached object is not a T.
		/// </summary>
		public T GetObject<T>(IWeakReference _reference) where T : UnityEngine.Object
		{
			string guid = _reference.GetGUID();
			if (this.cache.ContainsKey(guid))
			{
				UnityEngine.Object value = this.cache[guid];
				return value as T;
			}
			return (T)((object)null);
		}

		/// <summary>
		/// Empties only the dictionary; queued references and waiting callbacks are kept.
		/// </summary>
		public void UnloadUnused()
		{
			this.cache.Clear();
		}
	}
}
