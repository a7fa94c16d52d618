/*
 * A pooled chest that registers itself with the flying-chest context when reset, and unregisters
 * and raises ChestClicked with itself when it is released back to the pool.
 */
using System;
using UnityEngine;

namespace aldetor {
	public class Chest : MonoBehaviour, IPoolingAware {

		public event Action<Chest> ChestClicked;

		public void onObjectReleased(GameObject _releasedObject) {
			if (FlyingChestContext.Instance != null) {
				FlyingChestContext.Instance.UnregisterChest(this);
			}
			
			if (ChestClicked != null) {
				ChestClicked(this);
			}
		}

		public void Reset() {
			if (FlyingChestContext.Instance != null) {
				FlyingChestContext.Instance.RegisterChest(this);
			}
		}
	}
}
