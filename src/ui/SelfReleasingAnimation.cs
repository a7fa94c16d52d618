/*
 * Returns its object to the pool as soon as the attached Animation stops playing; if no clip is
 * playing at the first Update, it is released right away.
 */
using UnityEngine;


namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
	public class SelfReleasingAnimation : MonoBehaviour
	{
		private Animation animationComp;

		private void Awake()
		{
			animationComp = GetComponent<Animation> ();
		}

		private void Update()
		{
			if (!animationComp.isPlaying) {
				// trigger object release
				PooledObjectManager.Instance.ReleaseObject (gameObject);
			}
		}
	}
}
