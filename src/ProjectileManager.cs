/*
 * A scene-wide singleton keeps every registered projectile in one of two lists, split by whether
 * its GameObject is on an enemy layer. The manager ticks each list with its own time step: player
 * projectiles use TimeManager.DeltaTime and enemy projectiles use NonPlayerDeltaTime. It can also
 * disarm every known projectile or release all of them back to the pool.
 */
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor 
{
	public class ProjectileManager : MonoBehaviour 
	{
		private static ProjectileManager instance;
		
		private readonly List<IProjectile> knownObjects = new List<IProjectile>();
		private readonly List<IProjectile> knownEnemyObjects = new List<IProjectile>();

		/// <summary>
		/// The instance is created on first access. AddComponent runs Awake, which assigns the
		/// instance, so the getter returns the new manager.
		/// </summary>
		public static ProjectileManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("ProjectileManager");
					go.AddComponent<ProjectileManager>();
				}
				
				return instance;
			}
		}
		
		void Awake()
		{
			// A second manager destroys its own GameObject and leaves the first as the instance.
			if (instance != null && instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
			else
			{
				instance = this;
			}
		}
		
		void OnDestroy()
		{
			// Only the registered instance clears the static field, so destroying a duplicate
			// leaves the real one in place.
			if (instance != null && instance.GetInstanceID() == GetInstanceID())
			{
				instance = null;
			}
		}
		
		public void Register(IProjectile _proj)
		{
			GameObject go = _proj.GetGameObject();
			if(LayerUtil.IsEnemy(go))
			{
				knownEnemyObjects.Add(_proj);
			}
			else
			{
				knownObjects.Add(_proj);
			}
		}
		
		/// <summary>
		/// Removes from both lists, so callers need not know which list holds the projectile.
		/// </summary>
		public void Unregister(IProjectile _proj)
		{
			this.knownObjects.Remove(_proj);
			this.knownEnemyObjects.Remove(_proj);
		}
		
		public void DisarmAll()
		{
			for (int i = 0; i < knownObjects.Count; i++) 
			{
				knownObjects[i].Disarm();
			}
			for (int i = 0; i < knownEnemyObjects.Count; i++) 
			{
				knownEnemyObjects[i].Disarm();
			}
		}
		
		public void KillAll()
		{
			// GameObjects are collected first, so neither list is being walked while objects are
			// released.
			List<GameObject> goToDelete = new List<GameObject>();
			for (int i = 0; i < knownObjects.Count; i++) 
			{
				goToDelete.Add(knownObjects[i].GetGameObject());
			}
			for (int i = 0; i < knownEnemyObjects.Count; i++) 
			{
				goToDelete.Add(knownEnemyObjects[i].GetGameObject());
			}
			for(int i = 0; i< goToDelete.Count; i++)
			{
				PooledObjectManager.Instance.ReleaseObject(goToDelete[i]);
			}
		}
		
		void Update()
		{
			CallUpdate();
		}
		
		public void CallUpdate()
		{
			float dt = TimeManager.DeltaTime;
			// A time step of 0 skips the whole list, so those projectiles stay still while their
			// clock is stopped.
			if(dt > 0)
			{
				for (int i = 0; i < knownObjects.Count; i++) 
				{
					knownObjects[i].Update_internal(dt);
				}
			}
			float dte = TimeManager.NonPlayerDeltaTime;
			if(dte > 0)
			{
				for (int i = 0; i < knownEnemyObjects.Count; i++) 
				{
					knownEnemyObjects[i].Update_internal(dte);
				}
			}
		}
	}
}
