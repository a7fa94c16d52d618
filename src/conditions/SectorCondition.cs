/*
 * Condition on sector progress, read from GameProgressManager, the level context or sector
 * balancing on each evaluation. Type picks one number: current sector, dimension, highest sector,
 * enemies left, ascensions, boss repairs used or enemies killed in the sector. Comp then compares
 * that number with Value. Serialization has a single version and no events are registered.
 */
using System;
using UnityEngine;



namespace aldetor.conditions
{		
	public class SectorCondition : IGameCondition
	{
		public SectorConditionType Type = SectorConditionType.EnemiesLeft;
		/// <summary>
		/// No initializer, so Comp starts as the enum's zero member.
		/// </summary>
		public GameConditionNumericComparator Comp;
		public int Value = 0;

		public SectorCondition()
		{
		}

        #region IGameCondition implementation

		public bool Evaluate(statemachine.StateMachineContext _ctx)
        {
			// Read once here and reused by CurrentSector and EnemiesLeft.
			int sector = GameProgressManager.Instance.CurrentSector;
		
			if (Type == SectorConditionType.CurrentSector)
			{ 
				return this.Comp.eval(sector, Value);
			}

			if (Type == SectorConditionType.CurrentDimension)
			{
				return this.Comp.eval(GameProgressManager.Instance.Dimension, Value);
			}

			if (Type == SectorConditionType.HighestSector)
			{
				int highestSector = GameProgressManager.Instance.HighestSector;
				return this.Comp.eval(highestSector, Value);
			}

			if (Type == SectorConditionType.EnemiesLeft)
			{
				int enemyCount = aldetor.balancing.SectorBalancing.Instance.GetEnemyCountForSector(sector);
				int killed = GameProgressManager.Instance.KilledEnemiesInSector;
				// Remaining enemies are the sector's enemy count minus kills, floored at zero. For
				// example, 10 enemies and 12 kills give 0, not -2.
				int left = UnityEngine.Mathf.Max(0, enemyCount - killed);
				return Comp.eval(left, Value);
			}

			if (Type == SectorConditionType.Ascensions)
			{
				int ascensions = GameProgressManager.Instance.Ascensions;
				return Comp.eval(ascensions, Value);
			}

			if (Type == SectorConditionType.BossRepairs)
			{
				int repairs = 0;
				// Without a level context, the repair count is taken as 0 and still compared.
				if (LevelContext.Instance != null)
					repairs = LevelContext.Instance.RepairsUsed;
				return Comp.eval(repairs, Value);
			}

			if (Type == SectorConditionType.EnemiesKilledInSector)
			{
				int killed = GameProgressManager.Instance.KilledEnemiesInSector;
				return Comp.eval(killed, Value);
			}

			// Reached only for a Type that no branch handles.
			return false;
        }

        public SerializableData Serialize()
        {
			SerializableData data = new SerializableData(1);

	        data.PushInt((int)StateObjectType.SectorCondition);
	        data.PushInt((int)Type);
	        data.PushInt((int)Comp);
            data.PushInt(Value);

            return data;
        }

        public void Deserialize(SerializableData _data)
        {
	        Type = (SectorConditionType)_data.ReadInt();
            Comp = (GameConditionNumericComparator)_data.ReadInt();
            Value = _data.ReadInt();
        }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }
		#endregion
	}
}
