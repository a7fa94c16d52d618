/*
 * Sorts loaded command groups into tutorial, gold chest and silver chest pools and picks groups
 * from them, alongside level groups from a separate enemy-group config list. InitCo must finish
 * first: it loads both config sets through coroutine loaders and fills the pools. Each picker
 * filters candidates by their conditions, evaluated with a null argument. The level-group, boss
 * and boss-check queries all go through getLevelGroup, so they read from the first level config
 * whose conditions currently hold. InstantiateGroup clones a group prefab and hands it over once
 * pooled prefetching completes.
 */
using aldetor.balancing;
using aldetor.config;
using aldetor.conditions;
using aldetor.statemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace aldetor
{
	public class CommandGroupHelper
	{
		/// <summary>
		/// Created lazily on first access of Instance.
		/// </summary>
		private static CommandGroupHelper instance = null;
		/// <summary>
		/// Null until InitCo finishes, so level-group and boss queries depend on InitCo having
		/// completed.
		/// </summary>
		private EnemyGroupsConfig[] levelGroupsList = null;

		private readonly List<CommandGroup> tutorialGroups = new List<CommandGroup>();
		private readonly List<CommandGroup> goldChestGroups = new List<CommandGroup>();
		private readonly List<CommandGroup> silverChestGroups = new List<CommandGroup>();


		private CommandGroupHelper() { }

		public static CommandGroupHelper Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CommandGroupHelper();
				}

				return instance;
			}
		}

		public IEnumerator InitCo()
		{
			AsyncConfigLoader<CommandGroup> groupLoader = new AsyncConfigLoader<CommandGroup>();
			yield return groupLoader.LoadCo();

			CommandGroup[] groups = groupLoader.Data;
			yield return new WaitForEndOfFrame();

			AsyncConfigLoader<EnemyGroupsConfig> levelGroupsLoader = new AsyncConfigLoader<EnemyGroupsConfig>();
			yield return levelGroupsLoader.LoadCo();

			levelGroupsList = levelGroupsLoader.Data;

			// Cleared before refilling so running InitCo again does not add duplicates.
			tutorialGroups.Clear();
			goldChestGroups.Clear();
			silverChestGroups.Clear();

			for (int i = 0; i < groups.Length; ++i)
			{
				CommandGroup g = groups[i];
				// Each type is checked separately; groups of any other type, such as Default or
				// Boss, are not pooled here.
				if (g.Type == CommandGroup.CommandGroupType.Tutorial)
				{
					tutorialGroups.Add(g);
				}

				if (g.Type == CommandGroup.CommandGroupType.GoldChest)
				{
					goldChestGroups.Add(g);
				}

				if (g.Type == CommandGroup.CommandGroupType.SilverChest)
				{
					silverChestGroups.Add(g);
				}
			}
		}

		/// <summary>
		/// Returns the first tutorial group, in load order, whose conditions hold, or null when
		/// none do.
		/// </summary>
		public CommandGroup GetNextTutorialGroup()
		{
			for (int i = 0; i < tutorialGroups.Count; ++i)
			{
				if (tutorialGroups[i].Conditions.Evaluate(null))
				{
					return tutorialGroups[i];
				}
			}

			return null;
		}
	    
		public CommandGroup GetRandomGoldChestGroup()
		{
			CommandGroup groupForChest = null;

			List<CommandGroup> groups = new List<CommandGroup>();

			for (int i = 0; i < goldChestGroups.Count; ++i)
			{
				if (goldChestGroups[i].Conditions.Evaluate(null))
				{
					groups.Add(goldChestGroups[i]);
				}
			}

			if (groups.Count > 0)
			{
				// Range with int bounds excludes the upper bound, so with three eligible groups
				// the index is 0, 1 or 2.
				groupForChest = groups[UnityEngine.Random.Range(0, groups.Count)];
			}

			return groupForChest;
		}

		public CommandGroup GetRandomSilverChestGroup()
		{
			CommandGroup groupForChest = null;

			List<CommandGroup> groups = new List<CommandGroup>();

			for (int i = 0; i < silverChestGroups.Count; ++i)
			{
				if (silverChestGroups[i].Conditions.Evaluate(null))
				{
					groups.Add(silverChestGroups[i]);
				}
			}

			if (groups.Count > 0)
			{
				groupForChest = groups[UnityEngine.Random.Range(0, groups.Count)];
			}

			return groupForChest;
		}

		/// <summary>
		/// The first match in list order wins, so earlier configs take priority; returns null when
		/// none match.
		/// </summary>
		private EnemyGroupsConfig getLevelGroup()
		{
			for (int i = 0; i < levelGroupsList.Length; ++i)
			{
				if (levelGroupsList[i].Conditions.Evaluate(null))
				{
					return levelGroupsList[i];
				}
			}

			return null;
		}

		public CommandGroup GetRandomLevelGroup()
		{
			EnemyGroupsConfig config = getLevelGroup();
			if (config != null)
			{
				// The sector comes from current game progress, not from a parameter.
				return config.GetEnemyGroup(GameProgressManager.Instance.CurrentSector);
			}

			return null;
		}

		public bool HasBoss(int _sector)
		{
			EnemyGroupsConfig config = getLevelGroup();
			if (config != null)
			{
				return config.HasBoss(_sector);
			}

			return false;
		}

		public CommandGroup GetBossGroup(int _sector)
		{
			EnemyGroupsConfig config = getLevelGroup();
			if (config != null)
			{
				ReadOnlyCollection<CommandGroup> cmdGroupList = config.GetBoss(_sector);
				if (cmdGroupList != null && cmdGroupList.Count > 0)
				{
					// We want to get the same boss group for each boss
					UnityEngine.Random.State state = UnityEngine.Random.state;
					// Seeding with the sector makes the pick repeatable: the same sector and list
					// size always give the same index. The previous random state is saved and put
					// back so the rest of the game's random sequence is unaffected by this pick.
					UnityEngine.Random.InitState(_sector);
					int idx = UnityEngine.Random.Range(0, cmdGroupList.Count);
					UnityEngine.Random.state = state;
					return cmdGroupList[idx];
				}
			}

			return null;
		}

        public static void InstantiateGroup(CommandGroup _grp, Action<CommandGroup> _activationCallback)
        {
            // The clone is placed at the origin, and the callback receives its CommandGroup
            // component only after the pool manager reports prefetching complete, not immediately.
            GameObject go = GameObject.Instantiate(_grp.gameObject, Vector3.zero, Quaternion.identity);
            CommandGroup group = go.GetComponent<CommandGroup>();
            PooledObjectManager poolMgr = PooledObjectManager.Instance;
            poolMgr.AddPrefetchCompletedCallback(() => _activationCallback(group));
        }
	}
}
