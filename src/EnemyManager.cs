using System.Collections.Generic;
using UnityEngine;

namespace aldetor {
	/// <summary>
	/// The live enemies of a level. An enemy adds itself when it is taken from the pool
	/// (Enemy.Reset) and removes itself when it fades out or goes back to the pool; the level
	/// contexts clear the list when a level starts.
	/// </summary>
	public class EnemyManager {

		/// <summary>
		/// Created on first access and kept from then on.
		/// </summary>
		private static EnemyManager instance;

		public static EnemyManager Instance {
			get {
				if (instance == null) {
					instance = new EnemyManager();
				}
				return instance;
			}
		}

		private List<Enemy> enemies = new List<Enemy>();

		public EnemyManager() {

		}

		public void AddEnemy(Enemy _enemy) {
			// An enemy is listed once, however often it reports itself.
			if (!enemies.Contains(_enemy)) {
				enemies.Add(_enemy);
			}
		}

		/// <summary>
		/// FadeOut and the pool release both report the same enemy; the second call finds nothing
		/// to remove.
		/// </summary>
		public void RemoveEnemy(Enemy _enemy) {
			enemies.Remove(_enemy);
		}

		/// <summary>
		/// A copy, so callers can damage (and so remove) enemies while they walk through it.
		/// Every enemy is in it, targetable or not.
		/// </summary>
		public List<Enemy> GetAll() {
			return new List<Enemy>(enemies);
		}

		/// <summary>
		/// The targetable enemy whose position is closest to _position, or null when there is
		/// none. Enemies already covered by damage in flight or not targetable by the player are
		/// skipped.
		/// </summary>
		public Enemy GetNearestEnemy(Vector3 _position) {
			Enemy nearest = null;
			float nearestDistance = float.MaxValue;
			for (int i = 0; i < enemies.Count; i++) {
				if (!isTargetable(enemies[i])) {
					continue;
				}
				float distance = (enemies[i].Position - _position).sqrMagnitude;
				if (distance < nearestDistance) {
					nearestDistance = distance;
					nearest = enemies[i];
				}
			}
			return nearest;
		}

		/// <summary>
		/// The targetable enemy with the most health left once damage in flight is counted, or
		/// null when there is none.
		/// </summary>
		public Enemy GetEnemyWithMostHealth() {
			Enemy strongest = null;
			double mostHealth = double.MinValue;
			for (int i = 0; i < enemies.Count; i++) {
				if (!isTargetable(enemies[i])) {
					continue;
				}
				double health = enemies[i].Destructible.UnclampedHealth;
				if (health > mostHealth) {
					mostHealth = health;
					strongest = enemies[i];
				}
			}
			return strongest;
		}

		/// <summary>
		/// One of the targetable enemies, each equally likely, or null when there is none.
		/// </summary>
		public Enemy GetRandomEnemy() {
			List<Enemy> targetable = new List<Enemy>();
			for (int i = 0; i < enemies.Count; i++) {
				if (isTargetable(enemies[i])) {
					targetable.Add(enemies[i]);
				}
			}
			if (targetable.Count == 0) {
				return null;
			}
			return targetable[Random.Range(0, targetable.Count)];
		}

		/// <summary>
		/// The first enemy whose GameObject has this name, or null.
		/// </summary>
		public Enemy GetByName(string _name) {
			for (int i = 0; i < enemies.Count; i++) {
				if (enemies[i].gameObject.name == _name) {
					return enemies[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Forgets every enemy; called when a level starts.
		/// </summary>
		public void Reset() {
			enemies.Clear();
		}

		private bool isTargetable(Enemy _enemy) {
			return _enemy.IsSelectable && _enemy.IsPlayerTargetable;
		}
	}
}
