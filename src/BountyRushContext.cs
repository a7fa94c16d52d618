/*
 * Lazily created singleton that reports whether a bounty rush is active, based on the stored ship
 * boost count, and offers a Changed event that callers raise through NotifyChanged.
 */
using System;
using aldetor.transaction;

namespace aldetor {

	public class BountyRushContext {
	
	
		private static BountyRushContext instance;
		
		public static BountyRushContext Instance {
			get { 
				if (instance == null) {
					instance = new BountyRushContext();
				} 
				return instance;
			}
		}

		/// <summary>
		/// Active whenever at least one rush is stored.
		/// </summary>
		public bool IsActive {
			get { return RushCount > 0; }
		}

		public int RushCount {
			get { 
				return (TransactionDBManager.Instance.ShipData.boosts.BountyRushCount); 
			}
		}

		public BountyRushContext() {
			
		}

		public event Action Changed;

		public void NotifyChanged() {
			if (Changed != null) {
				Changed();
			}
		}
		
	}
}
