/*
 * Estimates ship upgrade progress by repeatedly buying the cheapest of the machine gun, missile,
 * hull and abilities upgrades, priced by their balancing formulas. Set the levels with SetLevel
 * first. SetCredits then spends a budget greedily, and GetCreditsForNextUpgrades prices further
 * purchases; both move the stored levels forward as they go.
 */
using aldetor.balancing;
using aldetor.config;

namespace aldetor {
	public class ShipUpgradeSimulator {
		private int mgLevel;
		private int missileLevel;
		private int techLevel;
		private int hullLevel;

		private BalancingFormula mgCost;
		private BalancingFormula missileCost;
		private BalancingFormula hullCost;
		private BalancingFormula techCost;

		private double credits;

		public ShipUpgradeSimulator() {
			PlayerShipConfigManager manager = PlayerShipConfigManager.Instance;
			mgCost = manager.GetPropertyConfigByType(ShipPropertyType.MachineGun).Cost;
			missileCost = manager.GetPropertyConfigByType(ShipPropertyType.Missile).Cost;
			hullCost = manager.GetPropertyConfigByType(ShipPropertyType.Hull).Cost;
			techCost = manager.GetPropertyConfigByType(ShipPropertyType.Abilities).Cost;
		}

		public void SetLevel(int _mgLevel, int _missileLevel, int _techLevel, int _hullLevel) {
			mgLevel = _mgLevel;
			missileLevel = _missileLevel;
			techLevel = _techLevel;
			hullLevel = _hullLevel;
		}

		public void SetCredits(double _credits) {
			credits = _credits;
			// The counter runs from 100 down to 0, capping one call at 101 purchases. Example:
			// 1000 credits with a cheapest cost of 300 buys it and leaves 700, then repeats until
			// the cheapest cost exceeds what is left.
			int infCounter = 100;
			while(infCounter >= 0) {
				infCounter--;
				double cost;
				ShipPropertyType type = getCheapestUpgrade(out cost);
				if(credits >= cost) {
					upgrade(type);
					credits -= cost;
				} else {
					break;
				}
			}
		}

		/// <summary>
		/// Each counted upgrade is applied, so a later call continues from the raised levels
		/// instead of repeating the same prices.
		/// </summary>
		public double GetCreditsForNextUpgrades(int _count) {
			double sum = 0;
			for(int i = 0; i < _count; ++i) {
				double cost;
				ShipPropertyType type = getCheapestUpgrade(out cost);
				sum += cost;
				upgrade(type);
			}
			return sum;
		}

		private void upgrade(ShipPropertyType _type, int _level = 1) {
			if(_type == ShipPropertyType.MachineGun) {
				mgLevel += _level;
			}
			if(_type == ShipPropertyType.Missile) {
				missileLevel += _level;
			}
			if(_type == ShipPropertyType.Abilities) {
				techLevel += _level;
			}
			if(_type == ShipPropertyType.Hull) {
				hullLevel += _level;
			}
		}

		/// <summary>
		/// Prices the next level of each property. Strict comparisons give ties to the earlier
		/// property in the order machine gun, missile, hull, abilities. Example: costs of 50, 30,
		/// 30 and 40 pick missile at 30.
		/// </summary>
		private ShipPropertyType getCheapestUpgrade(out double _cost) {
			ShipPropertyType res = ShipPropertyType.MachineGun;
			_cost = mgCost.CalculateValue(mgLevel + 1);

			double missileCosts = missileCost.CalculateValue(missileLevel + 1);
			if(_cost > missileCosts) {
				res = ShipPropertyType.Missile;
				_cost = missileCosts;
			}

			double hullCosts = hullCost.CalculateValue(hullLevel + 1);
			if(_cost > hullCosts) {
				res = ShipPropertyType.Hull;
				_cost = hullCosts;
			}

			double techCosts = techCost.CalculateValue(techLevel + 1);
			if(_cost > techCosts) {
				res = ShipPropertyType.Abilities;
				_cost = techCosts;
			}
			return res;
		}
	}
}
