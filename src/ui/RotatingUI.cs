/*
 * Rotates the object each frame by Rotation degrees per second, applied in local space, scaled by
 * either Unity's or TimeManager's delta time.
 */
using UnityEngine;


namespace aldetor.ui
{
	public class RotatingUI : MonoBehaviour 
	{
		public Vector3 Rotation;
		public bool UseTimeManager = false;

		private void Update()
		{
			float deltaTime = Time.deltaTime;
			if (UseTimeManager) {
				deltaTime = TimeManager.DeltaTime;
			}
			transform.rotation *= Quaternion.Euler (Rotation * deltaTime);
		}
	}
}
