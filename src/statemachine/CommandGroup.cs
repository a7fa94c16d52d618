/*
 * MonoBehaviour that gathers every StateMachine under it into one wave of commands, with start
 * conditions and a list of conditional follow-up groups. Activate sums enemy counts, gives boss or
 * elite-boss groups a share of the sector's boss DPS, subscribes to each machine's completion and
 * starts them. Completed fires once as many machines have finished as were started. Other methods
 * pass a call on to the cached machines or gather prefetch and weak-reference data across them.
 */
using aldetor.balancing;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using aldetor.conditions;

namespace aldetor.statemachine
{
	[DisallowMultipleComponent]
	public class CommandGroup : MonoBehaviour, IPoolingAware, IHasWeakReference
	{
		public enum CommandGroupType
		{
			Default,
			Boss,
			Tutorial,
			Blocked,
			GoldChest,
			SilverChest,
			EliteBoss
		}

		public CommandGroupType Type;
		/// <summary>
		/// Both counters are zeroed only in Reset, so a reused instance needs Reset before it is
		/// activated again.
		/// </summary>
		private int stateMachineCount;
		private int completedStateMachineCount;
		private StateMachine[] stateMachines;

		[Header("Start Conditions")]
		public GameConditionList Conditions = new GameConditionList();

		[Header("Next Group List")]
		public List<CommandGroupWithCondition> NextGroups = new List<CommandGroupWithCondition>();

		public event Action<CommandGroup> Completed;

		
		public void SetPauseMode(bool _val)
		{
			if (stateMachines != null)
			{
				for (int i = 0; i < stateMachines.Length; ++i)
				{
					stateMachines[i].SetPauseMode(_val);
				}
			}
		}

		void Awake()
		{
			// Cached once and used by later methods, while GetPrefetchables and GetWeakReferences
			// query the children afresh.
			stateMachines = GetComponentsInChildren<StateMachine>();
		}

		public List<PrefetchInfo> GetPrefetchables()
		{
			StateMachine[] machines = GetComponentsInChildren<StateMachine>();
			Dictionary<Prefetchable, int> dict = new Dictionary<Prefetchable, int>();

			for (int i = 0; i < machines.Length; ++i)
			{
				List<PrefetchInfo> list = machines[i].GetPrefatchables();

				for (int j = 0; j < list.Count; ++j)
				{
					PrefetchInfo info = list[j];
					if (dict.ContainsKey(info.Prefab) == false)
					{
						dict.Add(info.Prefab, 0);
					}

					// Counts for the same prefab are summed across machines: two machines each
					// asking for 3 of one prefab yield one entry with 6.
					dict[info.Prefab] += info.Count;
				}
			}

			List<PrefetchInfo> outList = new List<PrefetchInfo>();

			foreach (KeyValuePair<Prefetchable, int> item in dict)
			{
				outList.Add(new PrefetchInfo
				{
					Prefab = item.Key,
					Count = item.Value
				});
			}

			return outList;
		}

		public void Activate()
		{
			stateMachineCount = stateMachines.Length;
			int totalEnemyCount = 0;
			for (int i = 0; i < stateMachines.Length; ++i)
			{
				totalEnemyCount += stateMachines[i].EnemyCount;
			}

			for (int i = 0; i < stateMachines.Length; ++i)
			{
				if (Type == CommandGroupType.Boss || Type == CommandGroupType.EliteBoss)
				{
					int sector = GameProgressManager.Instance.CurrentSector;

					if (EventLevelContext.Instance != null)
					{
						// An event level overrides the progress sector for the boss DPS lookup.
						sector = EventLevelContext.Instance.GetEventBossSector();
					}

					double bossDPS = SectorBalancing.Instance.GetBossDPS(sector);
					// Each machine gets DPS in proportion to its enemies: with boss DPS 100 and
					// machines of 2 and 6 enemies, they receive 25 and 75.
					float count = (float)(stateMachines[i].EnemyCount) / (float)totalEnemyCount;
					stateMachines[i].SetBossGroup(true, bossDPS * count);
					stateMachines[i].SetEliteBoss(Type == CommandGroupType.EliteBoss);
				}
				else
				{
					stateMachines[i].SetBossGroup(false, 0.0d);
				}

                stateMachines[i].Completed += onStateMachineCompleted;
				stateMachines[i].Activate();
			}
		}
       
        private void onStateMachineCompleted(StateMachine _stateMachine)
        {
            // Unsubscribed per machine so a later completion from the same machine is not counted
            // again.
            _stateMachine.Completed -= onStateMachineCompleted;
            completedStateMachineCount++;
            // Fires when completions reach the count recorded in Activate; with three machines,
            // that happens on the third.
            if (completedStateMachineCount >= stateMachineCount && Completed != null)
            {
                Completed(this);
            }
        }

		public void MakeInvincible(bool _val)
		{
			for (int i = 0; i < stateMachines.Length; ++i)
			{
				stateMachines[i].MakeInvincible(_val);
			}
		}

		public double GetBossDamage()
		{
			for (int i = 0; i < stateMachines.Length; ++i)
			{
				double dmg = stateMachines[i].GetBossDamage();
				if (dmg > 0.0d)
				{
					// Returns the first positive damage value in child order, or 0 when none is
					// positive.
					return dmg;
				}
			}

			return 0.0d;
		}

		public void SetBossDamage(double _damage)
		{
			for (int i = 0; i < stateMachines.Length; ++i)
			{
				stateMachines[i].SetBossDamage(_damage);
			}
		}

		public void Kill()
		{
			for (int i = 0; i < stateMachines.Length; ++i)
			{
				stateMachines[i].Kill();
			}
		}

		public void onObjectReleased(GameObject _releasedObject) { }

        public void Reset()
        {
			stateMachineCount = 0;
			completedStateMachineCount = 0;
		}

		public void ReduceEnemyCount(int _count)
		{
			int curCount = 0;

			for (int i = 0; i < stateMachines.Length; ++i)
			{
				curCount += stateMachines[i].EnemyCount;
			}

			// Only acts when the group has more enemies than the limit. Machines are kept whole
			// while the budget lasts, the first one that does not fit gets the remainder, and
			// later ones get 0. Example: machines of 4, 4 and 4 with limit 6 keep the first,
			// override the second with 2 and the third with 0.
			if (curCount > _count)
			{
				int count = _count;
				for (int i = 0; i < stateMachines.Length; ++i)
				{
					if (stateMachines[i].EnemyCount <= count)
					{
						count -= stateMachines[i].EnemyCount;
					}
					else
					{
						stateMachines[i].OverrideRepeatCount(count);
						count = 0;
					}
				}
			}
		}

		public CommandGroup GetNextGroup()
		{
			for (int i = 0; i < NextGroups.Count; ++i)
			{
				// The first entry whose conditions hold wins, in list order; returns null if none
				// do.
				if (NextGroups[i].ConditionMatched)
				{
					return NextGroups[i].NextGroup;
				}
			}

			return null;
		}

		public void OnDrawGizmos()
		{
			Vector3 center = transform.position;
			// Values are mirrored around the group's x, so the lines form a symmetric outline on
			// the ground plane at the group's position.
			float enemyX = -20.44f;
			float enemyY = 20.44f;
			float edgeX = -27.3f;
			float edgeY = 27.3f;
			float enemyZ = -20.59f;
			float edgeZ = 52.19f;

			Gizmos.color = new Color(0.23529412f, 0.39215687f, 0.5882353f); // Light blue
			Gizmos.DrawLine(center + new Vector3(edgeX, 0, 0), center + new Vector3(edgeY, 0, 0));
			Gizmos.DrawLine(center + new Vector3(edgeX, 0, edgeZ), center + new Vector3(edgeY, 0, edgeZ));
			Gizmos.DrawLine(center + new Vector3(edgeX, 0, enemyZ), center + new Vector3(edgeY, 0, enemyZ));

			Gizmos.DrawLine(center + new Vector3(enemyX, 0, enemyZ), center + new Vector3(enemyX, 0, edgeZ));
			Gizmos.DrawLine(center + new Vector3(edgeX, 0, enemyZ), center + new Vector3(edgeX, 0, edgeZ));
			Gizmos.DrawLine(center + new Vector3(enemyY, 0, enemyZ), center + new Vector3(enemyY, 0, edgeZ));
			Gizmos.DrawLine(center + new Vector3(edgeY, 0, enemyZ), center + new Vector3(edgeY, 0, edgeZ));
		}

		public List<IWeakReference> GetWeakReferences()
		{
			List<IWeakReference> list = new List<IWeakReference>();
			StateMachine[] machines = GetComponentsInChildren<StateMachine>();
			for (int i = 0; i < machines.Length; ++i)
			{
				list.AddRange(machines[i].GetWeakReferences());
			}

			// The group's own start conditions are added after the machines' references;
			// NextGroups entries are not included.
			list.AddRange(Conditions.GetWeakReferences());
			return list;
		}
	}
}
