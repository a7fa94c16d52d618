/*
 * Moves the object toward negative local z at speed times speedFactor per second, and pushes it
 * forward by addz whenever it passes minz, so it cycles over the same stretch.
 */
using UnityEngine;

namespace aldetor.util
{
	[DisallowMultipleComponent]
	public class InfiniteScrolling : MonoBehaviour
	{
		public float minz;
		public float addz;
		public float speed;
		private float speedFactor = 1;

		private void Start()
		{
		}

		/// <summary>
		/// Scales the speed without changing the configured value; 0.5 halves it.
		/// </summary>
		public void SetSpeedFactor(float _speedFactor)
		{
			speedFactor = _speedFactor;
		}

		private void Update()
		{
			float dT = TimeManager.DeltaTime;

			Vector3 translation = new Vector3(0, 0, -1) * dT * (speed * speedFactor);
			transform.localPosition += translation;

			// Example: with minz -20 and addz 40, a position of -20.5 becomes 19.5. Only one jump
			// happens per frame.
			if (transform.localPosition.z < minz)
			{
				transform.localPosition += new Vector3(0, 0, addz);
			}
		}
	}
}
