/*
 * Drives a pooled bomb effect. Activate shows the plane and plays the Animation. Update then
 * raises Damage once per DamageDelay threshold. When the animation stops, Update hides the plane,
 * raises Ended and hands the object to PooledObjectManager.ReleaseObject.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace aldetor
{
	[RequireComponent( typeof(Prefetchable ) )]
	public class BombVisualization : MonoBehaviour, IPoolingAware
	{
		public GameObject BombPlane;
		/// <summary>
		/// These are seconds since Activate, and Update checks one entry per frame. With 0.5 and
		/// 1.2, Damage fires on the first frame reaching 0.5 and again on the first frame reaching
		/// 1.2.
		/// </summary>
		public List< float > DamageDelay;

		public event Action Damage;
		public event Action Ended;

		Animation animationComp;
		bool active;
		float elapsedTime;
		bool damageDone;
		int damageIdx;

		void Awake()
		{
			BombPlane.SetActive( false );
			animationComp = GetComponent< Animation >();
		}

		public void Activate( )
		{
			BombPlane.SetActive( true );
			animationComp.Play();
			active = true;
			damageDone= false;
			elapsedTime = 0;
			damageIdx = 0;
		}

		void Update()
		{
			transform.rotation = Quaternion.identity;
		
			if( active )
			{
				if( !damageDone )
				{
					elapsedTime += TimeManager.DeltaTime;

					if( elapsedTime >= DamageDelay[ damageIdx ] )
					{
						if( Damage != null )
						{
							Damage();
						}

						damageIdx++;

						if( damageIdx >= DamageDelay.Count )
						{
							damageDone = true;
						}
					}
				}

				// If the animation stops before every delay is reached, active turns false and the
				// remaining Damage calls never happen.
				if( !animationComp.isPlaying ) 
				{
					BombPlane.SetActive( false );
					active = false;

					if( Ended != null )
					{
						Ended();
					}

					PooledObjectManager.Instance.ReleaseObject( gameObject );
				}
			}
		}
			
        public void onObjectReleased(GameObject _releasedObject)
        {
            BombPlane.SetActive(false);
        }
        
        public void Reset()
		{
			active = false;
			elapsedTime = 0;
			damageDone = false;
		}
	}
}
