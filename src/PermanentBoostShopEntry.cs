/*
 * Serializable shop entry whose value and cost are recomputed on every read by evaluating the
 * permanent boost config's formulas for Type at CountingNumber, so nothing is cached between
 * reads.
 */
using System;
using aldetor.balancing;

namespace aldetor
{
    [Serializable]
    public class PermanentBoostShopEntry
    {
        public BoostType Type;
        public int CountingNumber;

        public double Value
        {
            get
            {
                BalancingFormula valueFormula = BoostManager.Instance.GetPermanentBoostConfigByType(Type).Value;
                double result = valueFormula.CalculateValue(CountingNumber);

                return result;
            }
        }

        public double Cost
        {
            get
            {
                BalancingFormula costFormula = BoostManager.Instance.GetPermanentBoostConfigByType(Type).Cost;
                double result = costFormula.CalculateValue(CountingNumber);

                return result;
            }
        }
    }
}
