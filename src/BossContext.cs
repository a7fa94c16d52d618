using System.Collections.Generic;

namespace aldetor {
	//
	// This class allows the booster functions, bound to
	// bosses (i.e. their spawn), to access them when they 
	// get spawned.
	//
	public class BossContext {
	
	
		/// <summary>
		/// Created on first access and kept from then on.
		/// </summary>
		private static BossContext instance;
		
		public static BossContext Instance {
			get { 
				if (instance == null) {
					instance = new BossContext();
				} 
				return instance;
			}
		}
		
		private List<Enemy> bosses = new List<Enemy>();
		
		/// <summary>
		/// Returns the live list, so callers see later adds and removes and can change it.
		/// </summary>
		public List<Enemy> Bosses {
			get { return (bosses); }
		}
		
		public BossContext() {
		
		}
		
		public void AddEnemy(Enemy _enemy) {
			bosses.Add(_enemy);
		}
		
		public void RemoveEnemy(Enemy _enemy) {
			// Removes one matching entry only, so an enemy added twice stays listed once.
			bosses.Remove(_enemy);
		}

	}
}
