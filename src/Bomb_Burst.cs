/*
 * A bomb ability driven by an Animation, which damages every enemy present at each DamageDelay
 * threshold. Each threshold copies EnemyManager's enemies into killQueue. Update then hits one
 * queued enemy per frame with the boosted damage times a crit roll. The bomb ends only when all
 * thresholds have passed, the queue is empty and the animation has stopped. It then releases
 * itself and invokes the Activate callback. Reset subscribes to AbilityManager.Reset, and release
 * or destruction unsubscribes.
 */
using UnityEngine;
using aldetor.config;
using System;
using System.Collections.Generic;

namespace aldetor
{
	[RequireComponent( typeof(Prefetchable ) )]
	public class Bomb_Burst : IAbility, IPoolingAware
	{
        public float DamageFactor = 1.0f;
        public double BaseCritChance;
        public double BaseCritFactor;

		/// <summary>
		/// A negative value means no override, so getCritFactor falls back to BaseCritChance or
		/// BaseCritFactor. onObjectReleased restores -1.
		/// </summary>
		double overridenCritChance = -1.0f;
		double overridenCritFactor = -1.0f;
		
		bool active;
		double damage;

		public GameObject BombPlane;
		public List<float> DamageDelay;
		public Prefetchable OnHitExplosion;

		Animation animationComp;
		float elapsedTime;
		bool damageDone;
		Action completionCallback;
		int damageIdx;

		DamageContext damageContext;

		List< Enemy > killQueue = new List< Enemy >();

		void Awake()
		{
			BombPlane.SetActive( false );
			animationComp = GetComponent< Animation >();
			damageContext = new DamageContext();
			damageContext.DamageSource = Destructible.DamageReceiverType.Player;
			damageContext.DamageType = WeaponType.Bomb;
		}

		public override void Activate( Action _callback )
		{
			// A fresh list drops any enemies still queued from an earlier use of this pooled
			// instance.
			killQueue = new List< Enemy >();
			BombPlane.SetActive( true );
			animationComp.Play();
			active = true;
			damageDone= false;
			elapsedTime = 0;
			completionCallback = _callback;
			damageIdx = 0;
			damageContext.UpdateRNG();
		}

		public override void SetAbilityValue( double _val )
		{
			// DamageFactor scales the input before boosting. GetFinalAbilityValue computes the
			// same value without storing it.
			damage = BoostHelper.CalculateBoostedValue( _val * DamageFactor, BoostQueryType.BombDamage );	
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
		/// Returns the damage multiplier. With chance 0.25 and factor 0.5, a roll at or below 0.25
		/// gives 1.5; otherwise it gives 1.0.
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
            // Only one queued enemy is damaged per frame, so 30 enemies take 30 frames. The last
            // AddDamage argument marks whether the crit multiplier exceeded 1. Each hit gets its
            // own clone of the shared context.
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
					
					// Thresholds are cumulative seconds since Activate, and at most one index
					// advances per frame.
					if( elapsedTime >= DamageDelay[ damageIdx ] )
					{
                        List<Enemy> enemies = EnemyManager.Instance.GetAll();

                        for (int i = 0; i < enemies.Count; i++)
                        {
                            // Contains keeps an enemy still waiting from an earlier threshold from
                            // being queued twice.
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
										
				if( !animationComp.isPlaying ) 
				{
					BombPlane.SetActive( false );
				}
			}
			
			if(	active && damageDone && killQueue.Count == 0 && !animationComp.isPlaying )
			{
				active = false;
				
				// The callback is captured and the field cleared before release, so it runs at
				// most once even if the field is cleared during release.
				Action callback = completionCallback;
				completionCallback = null;
                PooledObjectManager.Instance.ReleaseObject(gameObject);

                if (callback != null)
					callback();			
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
            BombPlane.SetActive(false);
        }

        public void Reset()
        {
            active = false;
            elapsedTime = 0;
            damageDone = false;
            completionCallback = null;
            aldetor.config.AbilityManager.Instance.Reset += onabilityReset;
        }
        
        void onabilityReset()
        {
            // Runs on AbilityManager.Reset while subscribed. It releases the bomb mid-effect
            // without invoking the completion callback.
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        public override double GetFinalAbilityValue(double _val)
        {
            return BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.BombDamage);    
        }
    }
}
