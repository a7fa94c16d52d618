/*
 * Hooks for pooled objects: a release callback and a Reset.
 */
using UnityEngine;

namespace aldetor {
	public interface IPoolingAware
	{
		void onObjectReleased(GameObject _releasedObject);
		void Reset();
	}
}
