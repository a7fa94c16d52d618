/*
 * Returns a pooled trail object to the pool once it has stopped moving for the trail renderer's
 * lifetime and none of its particle systems are still playing, which lets the trail fade before
 * release. onObjectReleased and Reset clear the renderer, so a reused instance doesn't draw a line
 * from its previous position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
	[RequireComponent(typeof(Prefetchable), typeof(TrailRenderer))]
	[DisallowMultipleComponent]
	public class Trail : MonoBehaviour, IPoolingAware
	{
		public List<ParticleSystem> Particles = new List<ParticleSystem>();

		private bool moving = false;

		private Vector3 lastPosition;

		private float inactiveTimer = 0;

		private TrailRenderer trailRendererComp;
		private float trailTime;

		private void Awake()
		{
			trailRendererComp = GetComponent<TrailRenderer>();
			// The renderer's lifetime in seconds, cached once, is how long the object waits after
			// its last movement.
			trailTime = trailRendererComp.time;
		}

		public void StopSpawningParticles()
		{
			for (int i = 0; i < Particles.Count; ++i)
			{
				Particles[i].Stop();
			}
		}

		private void Update()
		{
			if ((lastPosition - transform.position).sqrMagnitude > 0)
			{
				moving = true;
				// Every moving frame restarts the countdown. With a time of 0.5, release can
				// happen 0.5 s after the last movement.
				inactiveTimer = trailTime;
			}
			else
			{
				moving = false;
			}
			lastPosition = transform.position;

			if (!moving)
			{
				inactiveTimer -= TimeManager.DeltaTime;
			}

			bool anyPlaying = false;

			for (int i = 0; i < Particles.Count; ++i)
			{
				if (Particles[i].isPlaying)
				{
					anyPlaying = true;
					break;
				}
			}

			// Release also waits for the particles, so StopSpawningParticles lets systems that
			// would keep playing finish.
			if (inactiveTimer < 0 && !anyPlaying)
			{
				PooledObjectManager.Instance.ReleaseObject(gameObject);
			}
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			if (trailRendererComp != null)
			{
				trailRendererComp.Clear();
			}
		}

		public void Reset()
		{
			if (trailRendererComp != null)
			{
				trailRendererComp.Clear();
			}
			moving = true;
		}
	}
}
