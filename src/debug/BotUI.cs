/*
 * Debug component that destroys its Marker object on Awake, plus a data class pairing a
 * prefetchable popup reference with a wait flag.
 */
using UnityEngine;
using UnityEngine.UI;

using aldetor.transaction;
using aldetor;

namespace aldetor.debug {
	public class BotUI : MonoBehaviour {

			public RectTransform Marker;

			private static BotUI instance;
			public static BotUI Instance {
				get {
					return instance;
				}
			}

			private void Awake() {
				Destroy( Marker.gameObject );
			}

			void OnDestroy() {
			}

		}

		public class Bot_TutorialPopupEvent {
			public WeakPrefetchableReference Popup;
			public bool Wait;
		}


}
