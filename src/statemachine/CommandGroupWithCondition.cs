/*
 * Pairs a follow-up command group with a condition list that matches when it evaluates true for a
 * null argument.
 */
using System;
using aldetor.conditions;
using UnityEngine;

namespace aldetor.statemachine
{
    [Serializable]
    public class CommandGroupWithCondition
    {
        public CommandGroup NextGroup;
        public GameConditionList Conditions = new GameConditionList();

        public bool ConditionMatched { get { return Conditions.Evaluate(null); } }
    }
}
