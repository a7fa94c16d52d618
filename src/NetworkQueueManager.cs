/*
 * Keeps one persistent MonoBehaviour that ticks each registered NetworkQueue every frame with
 * Time.deltaTime; the object creates itself on first access through Instance.
 */
namespace aldetor {
	using System.Collections.Generic;
	using UnityEngine;

	public class NetworkQueueManager : MonoBehaviour {
		private static NetworkQueueManager instance;
		private List<NetworkQueue> queues = new List<NetworkQueue>();

		public static NetworkQueueManager Instance{
			get{
				// AddComponent runs Awake at once, and Awake sets instance before this getter
				// returns.
				if(instance == null){
					GameObject go = new GameObject("NetworkQueueManager");
					go.AddComponent<NetworkQueueManager>();
				}
				return instance;
			}
		}

		void Awake(){
			// A second copy removes only this component and leaves the first in place.
			if(instance != null && instance.GetInstanceID() != GetInstanceID()){
				Destroy(this);
			    return;
			}

			DontDestroyOnLoad(this);
			instance = this;
		}
		
		void OnDestroy() {
			if(instance != null && instance.GetInstanceID () == this.GetInstanceID ()){
				instance = null;
			}
		}

		public void AddQueue(NetworkQueue _queue){
			queues.Add(_queue);
		}

		void Update(){
			for(int i = 0; i < queues.Count; i++){
				queues[i].CheckRequests(Time.deltaTime);
			}
		}

	}
}
