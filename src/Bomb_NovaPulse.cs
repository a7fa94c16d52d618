/*
 * A bomb ability driven by a set of ParticleSystems, which damages every enemy present at each
 * DamageDelay threshold. Activate starts every system. Each threshold adds EnemyManager's current
 * enemies to killQueue without duplicates. Update damages one queued enemy per frame, using the
 * boosted damage and a crit roll. Completion needs all thresholds passed, an empty queue and no
 * system still playing. The bomb then releases itself and invokes the Activate callback.
 * Subscription to AbilityManager.Reset starts in Reset and ends on release or destruction.
 */
using UnityEngine;
using aldetor.config;
using System;
using System.Collections.Generic;

namespace aldetor
{
	[RequireComponent( typeof( Prefetchable ) ) ]
	public class Bomb_NovaPulse : IAbility, IPoolingAware
	{
        public float DamageFactor = 1.0f;
        public double BaseCritChance;
        public double BaseCritFactor;

        /// <summary>
        /// Negative means no override; getCritFactor then uses the Base values. onObjectReleased
        /// sets both back to -1.
        /// </summary>
        double overridenCritChance = -1.0f;
		double overridenCritFactor = -1.0f;

		bool active;
		double damage;
		public List< ParticleSystem > Particles = new List< ParticleSystem >();
		public List< float > DamageDelay;
		public Prefetchable OnHitExplosion;
		
		float elapsedTime;
		bool damageDone;
		Action completionCallback;
		int damageIdx;

		DamageContext damageContext;

		List< Enemy > killQueue = new List< Enemy >();

		void Awake()
		{
			cleanParticles();
			damageContext = new DamageContext();
			damageContext.DamageSource = Destructible.DamageReceiverType.Player;
			damageContext.DamageType = WeaponType.Bomb;
		}

		public override void Activate( Action _callback )
		{
			// Replacing the list discards enemies left queued from a previous use of this pooled
			// instance.
			killQueue = new List< Enemy >();

			for( int _part = 0; _part < Particles.Count; _part++ )
			{
				Particles[ _part ].Play();
			}

			active = true;
			damageDone = false;
			elapsedTime = 0;
			completionCallback = _callback;
			damageIdx = 0;
			damageContext.UpdateRNG();
		}

		public override void SetAbilityValue( double _val )
		{
			// The input is multiplied by DamageFactor and then boosted. GetFinalAbilityValue
			// returns the same figure without storing it.
			damage = BoostHelper.CalculateBoostedValue( _val* DamageFactor, BoostQueryType.BombDamage );	
		}

		public override double GetDefaultCritChance()
		{
			return BaseCritChance;
		}

		public override double GetDefaultCritFactor()
		{
			return BaseCritFactor;
		}

		public override void SetCritStats( double _chance, double _factor )
		{
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}

		/// <summary>
		/// With chance 0.1 and factor 1.0, a roll of 0.1 or less returns 2.0, doubling the hit; any
		/// other roll returns 1.0.
		/// </summary>
		double getCritFactor()
		{
			double currentCritChance = BaseCritChance;

			if ( overridenCritChance >= 0.0f )
				currentCritChance = overridenCritChance;

			if( UnityEngine.Random.value <= currentCritChance )
			{
				double critFactor = BaseCritFactor;

				if ( overridenCritFactor >= 0.0f )
					critFactor = overridenCritFactor;

				return 1.0f + critFactor;
			}

			return 1.0f;
		}

		void Update()
		{
			// The queue drains one enemy per frame, even after active is false. A multiplier above
			// 1 is reported to AddDamage as a crit, and each hit receives a cloned context.
			if(killQueue.Count > 0)
			{
				Enemy enemy = killQueue[0];
				killQueue.RemoveAt(0);

				if (OnHitExplosion != null)
					PooledObjectManager.Instance.GetObject(OnHitExplosion, enemy.Position, Quaternion.identity);

				double critFactor = getCritFactor ();
				enemy.Destructible.AddDamage(damage * critFactor, damageContext.Clone(), false, critFactor > 1.0f);
			}

			transform.rotation = Quaternion.identity;

			if( active )
			{
				if( !damageDone )
				{
					elapsedTime += TimeManager.DeltaTime;

					// Each entry is a cumulative time since Activate. Only one entry is consumed
					// per frame, even if several are already passed.
					if( elapsedTime >= DamageDelay[ damageIdx ] )
					{
                        List<Enemy> enemies = EnemyManager.Instance.GetAll();

                        for (int i = 0; i < enemies.Count; i++)
                        {
                            // Skips enemies still waiting from an earlier threshold.
                            if (!killQueue.Contains(enemies[i]))
                                killQueue.Add(enemies[i]);
                        }

                        damageIdx++;

						if( damageIdx >= DamageDelay.Count )
						{
							damageDone = true;
						}
					}
				}

				// Once every system has finished, they are stopped and cleared so no particles
				// linger.
				if( !particlesPlaying())
				{
					cleanParticles();
				}
			}

			if(	active && damageDone && killQueue.Count == 0 && !particlesPlaying() )
			{
				active = false;

				// The callback is taken before release and the field emptied, so it cannot run
				// twice.
				Action callback = completionCallback;
				completionCallback = null;
                PooledObjectManager.Instance.ReleaseObject(gameObject);

                if (callback != null)
					callback();			
			}
		}

		/// <summary>
		/// Returns true while any system plays. An empty Particles list returns false, so
		/// completion then depends only on the thresholds and the queue.
		/// </summary>
		bool particlesPlaying()
		{
			for( int _part = 0; _part < Particles.Count; _part++ )
			{
				if( Particles[ _part ].isPlaying )
					return true;
			}

			return false;
		}

		void cleanParticles()
		{
			for( int _part = 0; _part < Particles.Count; _part++ )
			{
				Particles[ _part ].Stop();
				Particles [_part].Clear ();
			}
		}

        private void OnDestroy()
        {
			aldetor.config.AbilityManager.Instance.Reset -= onabilityReset;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
			overridenCritChance = -1.0f;
			overridenCritFactor = -1.0f;
			aldetor.config.AbilityManager.Instance.Reset -= onabilityReset;
			cleanParticles();
		}

		public void Reset()
		{
			active = false;
			elapsedTime = 0;
			damageDone = false;
			completionCallback = null;
			aldetor.config.AbilityManager.Instance.Reset += onabilityReset;
        }

		/// <summary>
		/// Releases the bomb when AbilityManager.Reset fires, without invoking the completion
		/// callback.
		/// </summary>
		void onabilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(gameObject);
		}

        public override double GetFinalAbilityValue(double _val)
        {
            return BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.BombDamage);
        }
    }
}
