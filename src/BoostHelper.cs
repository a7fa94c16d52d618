/*
 * Computes a boosted value by passing it through a fixed chain of boost sources, each step taking
 * the previous result as input. The order is permanent boosts, v1 temporary boosts, the summed
 * ship and tech-tree factor, then v2 temporary boosts and premium boosts last. Each query type
 * decides how a factor applies: added, multiplied, or as a percentage on top. An optional
 * StringBuilder collects a trace of every stage, and passing null skips all logging.
 */
using System.Text;
using aldetor.transaction;

namespace aldetor
{
    public class BoostHelper
    {
        /// <summary>
        /// E.g. additive: 0.05 with factor 0.1 gives 0.15; multiplicative: 100 with factor 2 gives
        /// 200; otherwise 100 with factor 0.5 gives 150.
        /// </summary>
        private static double applyModifier(double _origin, BoostQueryType _query, double _queryFactor)
        {
            // Adds for sub modifiers (additive)                 
            if (_query.isAdditive())
            {
                return _origin + _queryFactor;
            }

            // Multiplies for sub modifiers (multiplicative)                     
            if (_query.isMultiplicative())
            {
                // If _queryFactor is 0 ignor it.
                if (_queryFactor == 0)
                {
                    return _origin;
                }
                return _origin * _queryFactor;
            }

            // Adds for sub modifiers (additive) like every other value
            return _origin * (1f + _queryFactor);
        }

        public static double CalculateBoostedValueWithoutTemporaryBoosts(double _origin, BoostQueryType _query, StringBuilder _debug = null)
        {
            if (_debug != null)
            {
                _debug.AppendLine("###### Start Boost Calcuilation ######");
                _debug.AppendLine("## Calculating Boost: " + _query);
                _debug.AppendLine("## Initial Value: " + _origin);
                _debug.AppendLine("############################");
            }
            double result;

            result = BoostManager.Instance.CalculatePermanentBoosts(_origin, _query, _debug);
            if (_debug != null)
            {
                _debug.AppendLine("## Perma Boosts Result: " + result);
                _debug.AppendLine("##--------------------------------------------");
            }

            // v1 temporary boosts are applied in this method; only v2 temporary and premium boosts
            // are added later by CalculateBoostedValue.
            result = BoostManager.Instance.CalculateTemporaryBoosts(result, _query, _debug);
            if (_debug != null)
            {
                _debug.AppendLine("## Temp v1 Boosts Result: " + result);
                _debug.AppendLine("##--------------------------------------------");
            }

            double shipBoostFactor = ShipManager.Instance.GetShipBoostMultiplicator(_query);
            double techBoostFactor = TechtreeManager.Instance.GetBoostValue(_query);
            // Ship and tech factors are summed before a single application, so in the percentage
            // mode factors of 0.2 and 0.3 give 1.5 times the value rather than 1.2 times 1.3,
            // which is 1.56.
            result = applyModifier(result, _query, shipBoostFactor + techBoostFactor);

            if (_debug != null)
            {
                _debug.AppendLine("## Shippart value: " + shipBoostFactor);
                _debug.AppendLine("## Techtree value: " + techBoostFactor);
                _debug.AppendLine("## ship + tech Boost: " + result);
                _debug.AppendLine("##--------------------------------------------");
            }

            return result;
        }

        public static double CalculateBoostedValue(double _origin, BoostQueryType _query, StringBuilder _debug = null)
        {

            // Runs the whole chain above first; the order matters because the percentage and
            // additive steps act on whatever came before them.
            double result = CalculateBoostedValueWithoutTemporaryBoosts(_origin, _query, _debug);
            
            result = BoostManager.Instance.CalculateTemporaryBoostsV2(result, _query, _debug);
            if (_debug != null)
            {
                _debug.AppendLine("## Temp v2 Boosts Result: " + result);
                _debug.AppendLine("##--------------------------------------------");
            }

            // apply the premium boost at the very end
            double premiumBoostResult = BoostManager.Instance.CalculatePremiumBoosts(result, _query);
            if (_debug != null)
            {
                _debug.AppendLine("## Premium Boosts: " + premiumBoostResult);
                _debug.AppendLine("############################");
            }


            return premiumBoostResult;
        }


    }
}
