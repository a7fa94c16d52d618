/*
 * Spins the object at a random per-axis rate. Each Euler component is picked again every time it
 * is enabled, between -MaxSpeed and MaxSpeed degrees per second.
 */
using UnityEngine;

namespace aldetor
{
	[DisallowMultipleComponent]
	public class RandomFloating : MonoBehaviour
	{
		public float MaxSpeed = 5f;
		private Vector3 floatingRotation = Vector3.zero;

		private void Start()
		{
		}

		private void OnEnable()
		{
			// create random offset for floating rotation of this element
			floatingRotation = new Vector3(Random.Range(-MaxSpeed, MaxSpeed),
													Random.Range(-MaxSpeed, MaxSpeed),
													Random.Range(-MaxSpeed, MaxSpeed));
		}

		private void Update()
		{
			float dT = TimeManager.DeltaTime;
			// Multiplying on the right applies the spin in local space. Scaling by delta time
			// makes the rates per second.
			transform.rotation = transform.rotation * Quaternion.Euler(floatingRotation * dT);
		}
	}
}
