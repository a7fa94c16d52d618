/*
 * Spawns Count copies of the Icon prefab at this object's position through the HUD particle
 * manager, passing UIType. It then runs the callback at once rather than waiting for the
 * particles.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
	public class ExplodingIcons : MonoBehaviour
	{
		public class ExplosingIconsHelper
		{
			public GameObject gameobject;
			public Vector3 speed;
			public float timeElapsed;
		}

		public Prefetchable Icon;
		public HudPositionHelper.Type IconType;
		public HudPositionHelper.Type UIType;
		public int Count;
		public float Speed;
		public float Gravity;
		public float Timer1;
		public float Timer2;

		private Action endedCallback;

		public void Explode(Action _callback)
		{
			HudParticleManager.Instance.SpawnParticles(Icon, transform.position, Count, UIType, null, null);
			if (_callback != null)
			{
				_callback();
			}
		}
	}
}
