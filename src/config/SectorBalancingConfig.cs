/*
 * Asset giving a balancing formula for one SectorBalancingType under a set of conditions, with one
 * config per type flagged as Default. DoSanityCheck loads every config under Resources, counts the
 * defaults per type and fails for any type whose count is not exactly one.
 */
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.conditions;
using aldetor.debug;
using UnityEngine;

namespace aldetor.config
{
	[CreateAssetMenu( menuName = "AldeTor/Sector Balancing" )]
	public class SectorBalancingConfig : ScriptableObject, ISanityCheck
	{
		public SectorBalancingType BalancingType;

		public bool Default;

		public GameConditionList Conditions;

		public BalancingFormula Balancing;
		
		public bool DoSanityCheck()
		{
			var result = true;
			var configs = Resources.LoadAll<SectorBalancingConfig>( string.Empty );

			// Each type seen gets an entry even when it has no default, so a type with zero
			// defaults is reported just like one with two.
			var dic = new Dictionary<SectorBalancingType,int>();
			for (var i = 0; i < configs.Length; i++)
			{
				var config = configs[i];
				
				if (!dic.ContainsKey(config.BalancingType))
				{
					dic.Add(config.BalancingType, 0);
				}

				if (config.Default)
				{
					dic[config.BalancingType] += 1;
				}
			}

			foreach (var pair in dic)
			{
				if (pair.Value != 1)
				{
					Debug.LogWarning("Found error Sector config of type: " + pair.Key);
					Debug.LogWarning("Default count is: " + pair.Value);

					result = false;
				}
			}

			return result;
		}
	}
}
