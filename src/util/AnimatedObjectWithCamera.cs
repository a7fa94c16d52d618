/*
 * Component that only exposes a public Camera field to assign.
 */
using UnityEngine;

namespace aldetor.util
{
	public class AnimatedObjectWithCamera : MonoBehaviour
	{
		public Camera Cam;
	}
}
