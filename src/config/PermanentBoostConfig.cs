/*
 * Asset describing one permanent boost: the conditions it depends on, its BoostType, balancing
 * formulas for its value and cost, and a Chance value.
 */
using System;
using aldetor.balancing;
using aldetor.conditions;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Permanent Boost" )]
    public class PermanentBoostConfig : ScriptableObject
    {
        public GameConditionList Conditions;

        public BoostType Type;

        public BalancingFormula Value;

        public BalancingFormula Cost;

        public float Chance;
    }
}
