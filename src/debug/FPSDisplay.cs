/*
 * Shows frames per second in the required Text component, updated about once per second. It
 * removes itself when client info turns off the debug UI.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.debug {

	[RequireComponent( typeof( Text ) )]
	[DisallowMultipleComponent]
	public class FpsDisplay : MonoBehaviour {

		private Text label;

		private int frameCount = 0;
		private float elapsedTime = 0f;

		void Start() {
			if ( !ClientInfoManager.Instance.ShowDebugUI ) {
				Destroy( gameObject );
				return;
			}

			label = GetComponent<Text>();
			if ( label == null ) {
				Debug.LogError( "FPS Display needs a Text Component", gameObject );
			}
		}

		void Update() {
			elapsedTime += Time.deltaTime;
			if ( elapsedTime >= 1f ) {
				if ( label ) {
					label.text = "FPS: " + frameCount;
				}
				// Subtracting one second instead of zeroing keeps the leftover time, so the
				// one-second windows do not drift.
				elapsedTime -= 1f;
				frameCount = 0;
			}
			frameCount++;
		}
	}
}
