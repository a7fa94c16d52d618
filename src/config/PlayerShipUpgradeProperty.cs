/*
 * Serializable pairing of a ship property type with balancing formulas for its value and its
 * costs.
 */
using System;
using aldetor.balancing;

namespace aldetor.config
{
    [Serializable]
    public class PlayerShipUpgradeProperty
    {
        public ShipPropertyType Type;

        public BalancingFormula Value;
        
        public BalancingFormula Costs;
    }
}
