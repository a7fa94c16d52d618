/*
 * Keeps a small set of active objectives, advances them from game events, and replaces each one
 * with a freshly drawn objective when its reward is taken. InitCo loads the objective configs, and
 * GetStatusForObjective tops the active list up to three slots. RegisterToGameEvents wires the
 * handlers, which count progress only once the highest sector reaches the objectives unlock
 * sector. Taking a reward applies a transaction and puts the new objective into the same slot. The
 * SaveData classes define the saved layouts, and each converts through the previous version.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using aldetor.savegame;
using aldetor.config;
using aldetor.eventbus;
using aldetor.tracking;
using aldetor.transaction;

namespace aldetor.objectives {
	public class ObjectivesManager : ISaveGameDataManager {
		private static ObjectivesManager instance = null;
		/// <summary>
		/// Slot order matters because GetStatusForObjective indexes into this list and
		/// TakeObjectiveReward reuses a slot. An entry is null when no objective could be drawn for
		/// it.
		/// </summary>
		public List<ObjectiveState> activeObjectives = new List<ObjectiveState> ();

		private ObjectiveConfig[] objectives;

		/// <summary>
		/// Incremented only when a reward is taken.
		/// </summary>
		private int completedObjectives = 0;
		private int objectiveLevel = 1;

		private ObjectivesManager() {
		}

		private SaveGameDataV3 getSaveGame () {
			return null;
		}

		private void saveState () {
		}

		/// <summary>
		/// Enters the save conversion chain at the newest layout.
		/// </summary>
		public static SaveData_v04 ConvertSaveGame (object _obj) {
			return SaveData_v04.Convert (_obj);
		}

		private void restoreState() {
		}

		public bool supportsRefresh() {
			return true;
		}

		public void RefreshData () {
			restoreState ();
		}

		public void SaveData () {
			saveState ();
		}
		public static ObjectivesManager Instance {
			get {
				if (instance == null) {
					instance = new ObjectivesManager();
				}
				return instance;
			}
		}
		
		public bool IsActive {
			get {
				return GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.Objectives.UnlockSector;
			}
		}
		
		public int CompletedObjectives {
			get {
				return completedObjectives;
			}
		}
		
		public IEnumerator InitCo() {
			AsyncConfigLoader<ObjectiveConfig> configLoader = new AsyncConfigLoader<ObjectiveConfig>();
			// Must finish before any objective is drawn, since generateNextObjective and
			// GetConfigById read this array.
			yield return configLoader.LoadCo();
			objectives = configLoader.Data;
			yield return new WaitForEndOfFrame();
			restoreState();
			SaveGameManager.Instance.AddSuspendCallback(new Action(saveState));
		}
		
		public void RegisterToGameEvents() {
			// Removing each handler before adding it keeps repeated calls from subscribing twice;
			// removing a handler that was never added has no effect.
			GameProgressManager.Instance.SectorChanged -= onSectorChanged;
			EventBus.Instance.Unregister<BossFightResultEvent> (onBossGroupCompleted);
			ShipManager.Instance.ShipPropertyUpgraded -= onShipPropertyUpgraded;
			AbilityManager.Instance.AbilityUsed -= onAbilityUsed;
			WalletManager.Instance.CreditsIncreased -= onCreditsIncreased;
			GameProgressManager.Instance.SectorProgressChanged -= onEnemyKilled;
			
			GameProgressManager.Instance.SectorChanged += onSectorChanged;
			EventBus.Instance.Register<BossFightResultEvent> (onBossGroupCompleted);
			ShipManager.Instance.ShipPropertyUpgraded += onShipPropertyUpgraded;
			AbilityManager.Instance.AbilityUsed += onAbilityUsed;
			WalletManager.Instance.CreditsIncreased += onCreditsIncreased;
			GameProgressManager.Instance.SectorProgressChanged += onEnemyKilled;
		}

		/// <summary>
		/// Credit objectives advance by the amount gained, while the other handlers advance
		/// matching objectives by one per event.
		/// </summary>
		private void onCreditsIncreased(double _amount) {
			if (!IsActive) {
				return;
			}
			for (int i = 0; i < activeObjectives.Count; ++i) {
				ObjectiveState state = activeObjectives [i];
				if (state != null && state.Type == ObjectiveConfig.ObjectiveType.CollectCredits) {
					state.Increment (_amount);
				}
			}
		}

		/// <summary>
		/// Maps each ability objective type to exactly one ability; any other pairing is no match.
		/// </summary>
		private bool matchObjectiveToAbility (ObjectiveConfig.ObjectiveType _type, ShipAbilityType _abilityType) {
			if (_type == ObjectiveConfig.ObjectiveType.UseScreenBomb && _abilityType == ShipAbilityType.Bomb_Bomb) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UseAbsorb && _abilityType == ShipAbilityType.Shield_Absorb) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UseBurst && _abilityType == ShipAbilityType.Bomb_Burst) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UseDeflect && _abilityType == ShipAbilityType.Shield_Deflect) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UseGatling && _abilityType == ShipAbilityType.Laser_Gatling) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UseIonStorm && _abilityType == ShipAbilityType.Laser_IonStorm) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UseLaserBeam && _abilityType == ShipAbilityType.Laser_Beam) {
				return true;
			}
			return false;
		}

		private void onAbilityUsed(ShipAbilityType _shipAbilityType) {
			if (!IsActive) {
				return;
			}
			for (int i = 0; i < activeObjectives.Count; ++i) {
				ObjectiveState state = activeObjectives [i];
				if (state != null && matchObjectiveToAbility (state.Type, _shipAbilityType)) {
					state.Increment (1);
				}
			}
		}

		private bool matchObjectiveToShipProperty (ObjectiveConfig.ObjectiveType _type, ShipPropertyType _propertyType) {
			// UpgradeShiled objectives are counted by hull upgrades.
			if (_type == ObjectiveConfig.ObjectiveType.UpgradeShiled && _propertyType == ShipPropertyType.Hull) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UpgradeMachinegun && _propertyType == ShipPropertyType.MachineGun) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UpgradeMissile && _propertyType == ShipPropertyType.Missile) {
				return true;
			}
			if (_type == ObjectiveConfig.ObjectiveType.UpgradeAbility && _propertyType == ShipPropertyType.Abilities) {
				return true;
			}
			return false;
		}
		
		private void onShipPropertyUpgraded(ShipPropertyType _shipPropertyType) {
			if (!IsActive) {
				return;
			}
			for (int i = 0; i < activeObjectives.Count; ++i) {
				ObjectiveState state = activeObjectives [i];
				if (state != null && matchObjectiveToShipProperty (state.Type, _shipPropertyType)) {
					state.Increment (1);
				}
			}
		}
		
		private void onBossGroupCompleted(BossFightResultEvent _ev) {
			// Boss fights that were lost do not count.
			if (!IsActive || !_ev.Won) {
				return;
			}
			for (int i = 0; i < activeObjectives.Count; ++i) {
				ObjectiveState state = activeObjectives[i];
				if (state != null && state.Type == ObjectiveConfig.ObjectiveType.DefeatBosses) {
					state.Increment (1);
				}
			}
		}
		
		private void onSectorChanged() {
			if (!IsActive) {
				return;
			}
			for (int i = 0; i < activeObjectives.Count; ++i) {
				ObjectiveState state = activeObjectives[i];
				if (state != null && state.Type == ObjectiveConfig.ObjectiveType.CompleteSectors) {
					state.Increment (1);
				}
			}
		}
		
		public void Activate () {
			saveState ();
		}
		
		private void onEnemyKilled() {
			if (!IsActive) {
				return;
			}
			for (int i = 0; i < activeObjectives.Count; ++i) {
				ObjectiveState state = activeObjectives[i];
				if (state != null && state.Type == ObjectiveConfig.ObjectiveType.DefeatEnemies) {
					state.Increment (1);
				}
			}
		}
		
		public ObjectiveState GetStatusForObjective(int _id) {
			// Null entries count toward the three, so the loop stops after at most three draws
			// even when no config qualifies. An id at or beyond the list length returns null.
			while (activeObjectives.Count < 3) {
				fillObjectives ();
			}
			if (_id < activeObjectives.Count) {
				return activeObjectives[_id];
			}
			return null;
		}

		public ObjectiveConfig GetConfigById(string _id) {
			// Linear search that returns null for an unknown id.
			for (int i = 0; i < objectives.Length; ++i) {
				if (objectives[i].Id == _id) {
					return objectives[i];
				}
			}
			return null;
		}
		
		public void TakeObjectiveReward (ObjectiveState _status) {
			// A state that is not in the active list is ignored, so calling again with the same
			// state does nothing.
			int i = activeObjectives.IndexOf (_status);
			if (i >= 0) {
				completedObjectives += 1;
				double rewards = _status.Rewards;

				ObjectiveRewardTransaction transaction = new ObjectiveRewardTransaction (_status.Config.Id, rewards, true);
				TransactionDBManager.Instance.ApplyTransaction (transaction);

				// The reward is reported to tracking as diamonds, cast to float.
				TrackingUtility.TrackCurrencyGiven ("Objective", "Diamonds", (float)rewards);
		
				// The completed state is removed before the next one is drawn, so its type can be
				// drawn again. The new state goes back into the same index, and the other slots
				// keep their positions.
				activeObjectives.RemoveAt(i);
				ObjectiveState next = generateNextObjective ();
				activeObjectives.Insert (i, next);
				
				_status.NotifyRewardTaken ();
				saveState ();
			}
		}
		
		public bool IsObjectiveCompleted (ObjectiveConfig.ObjectiveType _type) {
			for (int i = 0; i < activeObjectives.Count; ++i) {
				// Returns the completion of the first active objective of that type, and false
				// when none is active.
				if (activeObjectives[i] != null && activeObjectives[i].Type == _type) {
					return activeObjectives[i].IsCompleted;
				}
			}
			return false;
		}
		
		private ObjectiveState createObjective (ObjectiveConfig _config) {
			// Initial and current values both come from GetCurrentValue at the moment of creation.
			return new ObjectiveState (new ObjectiveStateData_v02 () {
				ObjectiveId = _config.Id,
				InitialValue = _config.GetCurrentValue (),
				CurrentValue = _config.GetCurrentValue (),
				NeededValue = _config.GetNeededValue ()
			});
		}
		
		private ObjectiveState generateNextObjective () {
			HashSet<ObjectiveConfig.ObjectiveType> activeTypes = new HashSet<ObjectiveConfig.ObjectiveType> ();
			for (int i = 0; i < activeObjectives.Count; ++i) {
				if (activeObjectives [i] != null) {
					activeTypes.Add (activeObjectives [i].Type);
				}
			}
			
			List<ObjectiveConfig> possibleObjectives = new List<ObjectiveConfig> ();
			for (int i = 0; i < objectives.Length; ++i) {
				ObjectiveConfig config = objectives [i];
				// Candidates are configs whose type is not already active and whose conditions
				// hold. Random.Range with int bounds excludes the upper bound, so each candidate
				// has an equal chance, and the method returns null when none qualifies.
				if (!activeTypes.Contains (config.Type) && config.Conditions.Evaluate(null)) {
					possibleObjectives.Add (config);
				}
			}
			
			if (possibleObjectives.Count > 0) {
				ObjectiveConfig nextConfig = possibleObjectives [UnityEngine.Random.Range (0, possibleObjectives.Count)];
				return createObjective (nextConfig);
			}
			
			return null;
		}
		
		private void fillObjectives() {
			ObjectiveState state = generateNextObjective ();
			activeObjectives.Add (state);
		}

		public void Reset() {
			activeObjectives.Clear ();
		}
	}

	[Serializable]
	public class SaveData_v01 : ISaveGameData {
		public bool Active = false;
		public int Level = 0;
		public int CompletedObjectives = 0;
		/// <summary>
		/// Version 1 keeps full ObjectiveState objects and a Level, while later versions store only
		/// plain ObjectiveStateData_v02 values.
		/// </summary>
		public List<ObjectiveState> ActiveObjectives = new List<ObjectiveState>();

		public override int Version {
			get {
				return 1;
			}
		}

		public static SaveData_v01 Convert(object _obj) {
			// Each Convert hands SaveGameUtil the previous version's converter, chaining v04 to
			// v03, v02 and v01; v01 passes null and ends the chain.
			return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
		}
	}

	[Serializable]
	public class SaveData_v02 : ISaveGameData {
		public bool Active = false;
		public int CompletedObjectives = 0;
		public List<ObjectiveStateData_v02> ActiveObjectivesData = new List<ObjectiveStateData_v02>();

		public override int Version {
			get {
				return 2;
			}
		}

		public static SaveData_v02 Convert(object _obj) {
			return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
		}
	}

	[Serializable]
	public class SaveData_v03 : ISaveGameDataV2 {
		public bool Active = false;
		public int CompletedObjectives = 0;
		public List<ObjectiveStateData_v02> ActiveObjectivesData = new List<ObjectiveStateData_v02>();

		public override int Version {
			get {
				return 3;
			}
		}

		public static SaveData_v03 Convert(object _obj) {
			return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
		}
	}

	[Serializable]
	public class SaveData_v04 : SaveGameDataV3 {
		public bool Active = false;
		public int CompletedObjectives = 0;
		public List<ObjectiveStateData_v02> ActiveObjectivesData = new List<ObjectiveStateData_v02>();

		public override int Version {
			get {
				return 4;
			}
		}

		public static SaveData_v04 Convert(object _obj) {
			return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
		}
	}

	[Serializable]
	public class ObjectiveStateData_v02 {
		public double InitialValue;
		public double CurrentValue;
		public double NeededValue;
		public string ObjectiveId;
	}
}
