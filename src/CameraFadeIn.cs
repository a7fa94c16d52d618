/*
 * Moves the object's z position from FromZ to ToZ over Duration with the configured spline easing,
 * starting in Start and advancing each frame by the game's own delta time.
 */
using aldetor.util;
using UnityEngine;

public class CameraFadeIn : MonoBehaviour {

	public float FromZ;
	public float ToZ;
	public SplineEasing Easing;
	public float Duration;
	
	private ValueEasing easing;
	
	void Start () {
		Vector3 pos = transform.position;
		transform.position = new Vector3(pos.x, pos.y, FromZ);
		
		easing = new ValueEasing(FromZ, ToZ, Duration, Easing);
	}
	
	void Update() {
		if (easing != null) {
			easing.Increase(aldetor.TimeManager.DeltaTime);
			Vector3 pos = transform.position;
			transform.position = new Vector3(pos.x, pos.y, easing.Current);
			
			if (easing.EndReached) {
				// Clearing the easing stops all later position updates.
				easing = null;
			}
		}
	}
}
