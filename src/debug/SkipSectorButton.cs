/*
 * Debug button component that destroys its own GameObject as soon as Awake runs, with a Button
 * required on the same object.
 */
using UnityEngine;
using aldetor.transaction;
using UnityEngine.UI;

namespace aldetor.debug {

	[RequireComponent( typeof( Button ) )]
	public class SkipSectorButton : MonoBehaviour  {

		private Button button;

		private void Awake() {
			Destroy( gameObject );
		}

		void Start() {
			button.onClick.AddListener( onButton );
		}

		void Update() {
			if ( Input.GetKeyDown( KeyCode.J ) ) {

			}
		}

		private void onButton() {

		}
	}
}
