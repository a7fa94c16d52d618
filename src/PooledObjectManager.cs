/*
 * Pools instances of Prefetchable prefabs so they are reused instead of being created and
 * destroyed. PooledObjectManager maps each Prefetchable Id to an ObjectPool and makes the pool and
 * a container object on the first request. GetObject hands out an idle instance or creates one,
 * and ReleaseObject routes an instance back to its pool by the Id on its Prefetchable. Components
 * implementing IPoolingAware are reset on checkout and notified on release. Pools can also create
 * instances ahead of time, a few at a time in LateUpdate under a per-frame time budget, after
 * which queued completion callbacks run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor{
    public class ObjectPool{
        /// <summary>
        /// Idle, inactive instances ready for GetObject; instances are taken from and returned to
        /// the end of this list.
        /// </summary>
        private readonly List<GameObject> pool = new List<GameObject>();
        /// <summary>
        /// Every live instance of this pool, idle or handed out, so that Clear can reach them all.
        /// </summary>
        private readonly List<GameObject> allObjects = new List<GameObject>();
        private readonly Transform container;
        private readonly GameObject prefab;
        
        /// <summary>
        /// Total instances ever created; destroyed instances are not subtracted.
        /// </summary>
        private int pooledCount = 0;
        /// <summary>
        /// Instances still to be created ahead of time; NeedsPrefetching is true while this is
        /// above zero.
        /// </summary>
        private int prefetchCount = 0;
        private int onDemandInitializations = 0;

        public ObjectPool(Prefetchable _obj, Transform _container){
            prefab = _obj.gameObject;
            container = _container;
        }

        public bool NeedsPrefetching{
            get{
                return prefetchCount > 0;
            }
        }
        
        /// <summary>
        /// Writes the idle and created counts into the container's name. It adds a flag once more
        /// than 10 instances exist and fewer than a quarter are idle: 2 idle of 12 gives 0.17,
        /// which is flagged.
        /// </summary>
        private void updateStats(){
			string info = String.Empty;
			if(pooledCount > 10){
				float stats = (float)(pool.Count) / (float)(pooledCount);
				if(stats < 0.25f){
					info = "!WARN!";
				}
			}
			container.gameObject.name = prefab.name + " (" + pool.Count + "/" + pooledCount + ") " + info;
        }

        /// <summary>
        /// New instances start inactive under the container and join both lists; each one also
        /// lowers the outstanding prefetch count, never below zero.
        /// </summary>
        private void prefetch(int _count){
            for(int i = 0; i < _count; i++){
                GameObject go = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                go.transform.parent = container;
                go.SetActive(false);
                allObjects.Add(go);
                pool.Add(go);

                pooledCount++;
                prefetchCount = Mathf.Max(0, prefetchCount-1);
            }
        }

        public void PerformIncrementalPrefetch(){
            if(prefetchCount > 0){
                prefetch(1);
            }
        }

        public GameObject GetObject(Vector3 _position, Quaternion _rotation){
            if(pool.Count <= 0){
                onDemandInitializations++; // Count how often new instances have to be created
                prefetch(1);
            }

            // Takes the last idle instance, so the most recently released one is reused first.
            GameObject obj = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            
            // Reset Poolable Components
            IPoolingAware[] listener = obj.GetComponentsInChildren<IPoolingAware>(true);
            // Resets include inactive children and run before SetActive, so each part starts from
            // its reset state when the object activates.
            for(int i = 0; i < listener.Length; i++){
                listener[i].Reset();
            }
            
            obj.SetActive(true);
            
			Transform goTransform = obj.transform;
			goTransform.position = _position;
			goTransform.rotation = _rotation;
			
			return obj;
        }

        public void ReleaseObject(GameObject _obj){
            // Listeners hear of the release before the object is deactivated or destroyed.
            IPoolingAware[] listener = _obj.GetComponentsInChildren<IPoolingAware>(true);
            for(int i = 0; i < listener.Length; i++){
                listener[i].onObjectReleased(_obj);
            }
            
            Prefetchable remote = _obj.GetComponent<Prefetchable>();
            // Destroyable instances leave the pool for good; others stay in allObjects and return
            // to the idle list.
            if(remote.Destroyable){
                allObjects.Remove(_obj);
                GameObject.Destroy(_obj);
            }else{
                _obj.SetActive(false);
                // An idle object can be released again through a parent it still hangs under; it
                // stays in the pool once.
                if(!pool.Contains(_obj)){
                    pool.Add(_obj);
                }
            }
        }

        public void Clear(){
            // Runs backwards because releasing a Destroyable instance removes it from allObjects
            // at this index. Every instance, idle or handed out, is notified and then destroyed.
            for(int i = allObjects.Count - 1; i >= 0; i--){
                GameObject go = allObjects[i];
                ReleaseObject (go);
                GameObject.Destroy(go);
            }
            // Both lists are emptied, but pooledCount keeps its total.
            allObjects.Clear();
            pool.Clear();
        }

    }

    public class PooledObjectManager : MonoBehaviour {
        private static PooledObjectManager instance;
        private readonly Dictionary<string, ObjectPool> pools = new Dictionary<string, ObjectPool>();
        /// <summary>
        /// Cached result of updatePrefetchNeeded; in LateUpdate it decides between prefetching and
        /// running the callbacks.
        /// </summary>
        private bool prefetchNeeded;
        /// <summary>
        /// The pool currently being prefetched, kept across calls until it needs nothing more.
        /// </summary>
        private ObjectPool lastPrefetched;
        private List<Action> prefetchCompletedCallbacks = new List<Action>();

        public static PooledObjectManager Instance{
            get{
                if(instance == null){
                    GameObject go = new GameObject("PooledObjectManager");
                    instance = go.AddComponent<PooledObjectManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Unlike NetworkQueueManager, this does not call DontDestroyOnLoad, so the manager lives
        /// only in the current scene.
        /// </summary>
        void Awake(){
            if(instance != null && instance.GetInstanceID() != this.GetInstanceID()){
                // A duplicate destroys its whole GameObject, not just the component.
                Destroy(gameObject);
                return;
            }
            instance = this;
        }
        
        void OnDestroy() {
            if(instance != null && instance.GetInstanceID () == this.GetInstanceID ()){
                instance = null;
            }
        }

        public void AddPrefetchCompletedCallback(Action _callback){
            prefetchCompletedCallbacks.Add(_callback);
        }
        
        /// <summary>
        /// Each new pool gets a child GameObject under this manager, named after the prefetchable,
        /// to hold its instances.
        /// </summary>
        private void ensurePool(Prefetchable _prefetchable){
            string id = _prefetchable.Id;
            if(!pools.ContainsKey (id)){
                GameObject go = new GameObject(_prefetchable.name);
                go.transform.parent = this.transform;
                ObjectPool pool = new ObjectPool(_prefetchable, go.transform);
                this.pools.Add(id, pool);
            }
        }

        public GameObject GetObject(Prefetchable _prefetchable){
            return GetObject(_prefetchable, Vector3.zero, Quaternion.identity);
        }

        public GameObject GetObject(Prefetchable _prefetchable, Vector3 _position, Quaternion _rotation){
            string id = _prefetchable.Id;
            if(!pools.ContainsKey (id)){
                ensurePool(_prefetchable);
            }
            
            if(pools.ContainsKey(id)) {
                return pools[id].GetObject(_position, _rotation);
            }

            Debug.LogWarning("Unknown Prefetchable: " + _prefetchable.name);
            return null;
        }

        /// <summary>
        /// Unity's bool check on remote catches a missing component. Objects with no Prefetchable
        /// or no pool are only logged and otherwise left as they are.
        /// </summary>
        public void ReleaseObject(GameObject _obj){
            Prefetchable remote = _obj.GetComponent<Prefetchable>();
            if(remote){
                string id = remote.Id;
                if (pools.ContainsKey (id)){
                    pools[id].ReleaseObject(_obj);
                }else{
                    Debug.LogWarning("Object has no pool!", _obj);
                }
            }else{
                Debug.LogWarning("Object was not a prefetchable!", _obj);
            }
        }

        public bool NeedsPrefetching{
            get{
                return prefetchNeeded;
            }
        }
        
        private void updatePrefetchNeeded(){
            foreach(ObjectPool pool in pools.Values){
                if(pool.NeedsPrefetching){
                    prefetchNeeded = true;
                    return;
                }
            }
            prefetchNeeded = false;
        }
        
        /// <summary>
        /// Sticks with one pool until it is done, then picks the first pool in dictionary order
        /// that still needs instances. It creates one instance per call and returns false when no
        /// pool needs any.
        /// </summary>
        private bool prefetch(){
			if(lastPrefetched == null || !lastPrefetched.NeedsPrefetching){
				lastPrefetched = null;
                foreach (ObjectPool pool in pools.Values) {
                    if (pool.NeedsPrefetching) {
                        lastPrefetched = pool;
                        break;
                    }
                }
			}
            
			if (lastPrefetched != null) {
                lastPrefetched.PerformIncrementalPrefetch ();
				return true;
			}
			
			return false;
        }
        
        /// <summary>
        /// Loops for up to _time seconds of real time and makes at least one instance when any is
        /// needed. The budget is checked only between instances, so one slow instantiate can run
        /// past it.
        /// </summary>
        private void PerformIncrementalPrefetch(float _time){
            float stime = Time.realtimeSinceStartup;
            while(Time.realtimeSinceStartup - stime < _time){
                if(!prefetch()){
                    break;
                }
            }
            updatePrefetchNeeded();
        }
        
        void LateUpdate() {
            if(prefetchNeeded){
                PerformIncrementalPrefetch(0.02f); // 20ms
            }else{
                // The list is swapped out before the callbacks run, so a callback added by another
                // callback waits for a later frame, and each callback runs once.
                List<Action> callbacks = prefetchCompletedCallbacks;
                prefetchCompletedCallbacks = new List<Action>();
                int SIZE = callbacks.Count;
                for(int i = 0; i < SIZE; i++){
                    callbacks[i]();
                }
            }
        }

        /// <summary>
        /// Instances are destroyed, but the pools and their containers stay registered.
        /// </summary>
        public void Clear(){
            foreach(ObjectPool pool in pools.Values){
                pool.Clear();
            }
        }

    }
}
