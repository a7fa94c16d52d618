/*
 * Checks with the BrabeMex server whether a newer app version exists. The service owns a
 * NetworkQueue on BrabeMexService.BrabeMexURL and registers it with NetworkQueueManager so it is
 * ticked each frame. CheckVersions queues the request, and onQueryCallback records the newer
 * version and link and raises NewVersionDetected.
 */
namespace aldetor.brabemex{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using aldetor.util;

	public class BrabeMexVersionService{
		private static BrabeMexVersionService instance;

		/// <summary>
		/// Set once a newer version is seen; nothing here clears it again.
		/// </summary>
		private bool newVersionAvailable;
		private string newestVersion;
		private string updateLink;
		private NetworkQueue networkQueue;

		public BrabeMexVersionService(){
			networkQueue = new NetworkQueue(BrabeMexService.BrabeMexURL);
			NetworkQueueManager.Instance.AddQueue(networkQueue);
		}

		[Serializable]
		public class VersionResponse{
			public string version;
			public string link;
		}

		public event Action NewVersionDetected;

		public static BrabeMexVersionService Instance{
			get{
				if(instance == null){
					instance = new BrabeMexVersionService();
				}

				return instance;
			}
		}

		public bool NewVersionAvailable{
			get{
				return newVersionAvailable;
			}
		}

		public string NewestVersion{
			get{
				return newestVersion;
			}
		}

		public string UpdateLink{
			get{
				return updateLink;
			}
		}

		private void notify(){
			if(NewVersionDetected != null){
				NewVersionDetected();
			}
		}

		public void CheckVersions(){
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add ("platform", "android");
			// The platform sent is always android.
			networkQueue.QueueRequest ("/v2/appversion", dict, onQueryCallback);
		}

		private void onQueryCallback(int _status, string _text){
			if(_status == 200){
				VersionResponse res = JsonUtility.FromJson<VersionResponse>(_text);
                if(res != null){
                    Version serverVersion = GameUtil.ParseVersion(res.version);
                    Version appVersion = GameUtil.ParseVersion(Application.version);
                    // Only a strictly newer server version counts; an equal or older one leaves
                    // the state untouched and fires no event.
                    if(serverVersion.CompareTo(appVersion) > 0){
                        newVersionAvailable = true;
                        newestVersion = res.version;
                        updateLink = res.link;
                        notify();
                    }
                }
			}
		}

	}
}
