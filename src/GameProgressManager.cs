/*
 * Tracks the player's sector progress and boss-fight state, and holds the chain of serializable
 * formats used to read the older progress save file. Sector, highest sector, dimension and kill
 * counts are not stored here: each getter reads them live from
 * TransactionDBManager.Instance.Statistics.progress. The boss flags are private fields of this
 * lazily created singleton. TryMigrateState moves an unmigrated "PROG" file into the database by
 * converting it to SaveData_v06 and applying a MigrateProgressTransaction. Listeners learn of
 * changes through the SectorProgressChanged, SectorChanged and BossStateChanged events.
 */
using System;
using UnityEngine;
using aldetor.savegame;
using aldetor.config;
using aldetor.transaction;
using aldetor.balancing;
using System.Collections.Generic;

namespace aldetor {

	public class GameProgressManager : ISaveGameDataManager {

		private static GameProgressManager instance;

		//Boss Retry

		#region New boss logic
		private bool lastBossFailed;
		private int premiumBossRetryCount;

		private bool bossFightInProgress;
		#endregion

		#region Constructor

		/// <summary>
		/// Through LeftEnemiesInSector, the constructor reads TransactionDBManager and
		/// SectorBalancing, so the first access to Instance needs both to be usable.
		/// </summary>
		private GameProgressManager() {
			restoreState ();

			// A sector that already has zero enemies left when the instance is built starts with
			// LastBossFailed reading true.
			if (LeftEnemiesInSector == 0) {
				lastBossFailed = true;
			}
		}

		/// <summary>
		/// Creates the shared instance on first read; every later read returns that same object.
		/// </summary>
		public static GameProgressManager Instance {
			get {
				if(instance == null) {
					instance = new GameProgressManager();
				}
				return instance;
			}
		}

		#endregion

		/// <summary>
		/// Brings a stored progress object of any listed version up to the newest format by
		/// delegating to SaveData_v06.Convert.
		/// </summary>
		public static SaveData_v06 ConvertSaveGame(object _obj) {
			return SaveData_v06.Convert(_obj);
		}

		#region SaveGame

		private void restoreState() {
		}

		public bool supportsRefresh() {
			return true;
		}

		public void RefreshData() {
			restoreState ();
		}

		public void SaveData() {
			SaveState ();
		}

		private SaveGameDataV3 getSaveGame() {
			return null;
		}

		private void SaveState() {
		}

		//V6 Migration
		public void TryMigrateState() {

			// Runs only while the database has not recorded "PROG" as migrated and the file still
			// exists, so a finished migration is not repeated.
			if(!TransactionDBManager.Instance.Statistics.migration.IsMigrated("PROG") && SaveGameUtil.ExistsFile("PROG")) {
				//Do Migration
				SaveGameDataV3 data = SaveGameManager.Instance.GetState(this);
				SaveData_v06 converted = ConvertSaveGame(data);

				// The fourth value is Ascensions + 1, the inverse of the Ascensions getter below,
				// which is Dimension - 1; for example, 2 saved ascensions are passed as 3.
				MigrateProgressTransaction transaction = new MigrateProgressTransaction(converted.Sector, converted.HighestSector, converted.KilledEnemies, converted.Ascensions + 1);
				// The file is marked deleted only once the transaction is applied.
				if (TransactionDBManager.Instance.CanApply(transaction)) {
					TransactionDBManager.Instance.ApplyTransaction(transaction);
					SaveGameUtil.MarkFileDeleted("PROG");
				}
			}

		}

		#endregion

		#region Save Games

		[System.Serializable]
		public class SaveData_v01 : ISaveGameData {


			public int KilledEnemies;
			public int Sector = 1;

			public override int Version { get {
					return 1;
				}
			}

			/// <summary>
			/// Passes null where each later version passes the Convert of the version before it, so
			/// this is the end of that chain.
			/// </summary>
			public static SaveData_v01 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v01> (_obj, null);
			}
		}

		[System.Serializable]
		public class SaveData_v02 : ISaveGameData {


			public int KilledEnemies;
			public int Sector = 1;
			public int HighestSector = 1;
			public int Ascensions;

			public override int Version { get {
					return 2;
				}
			}

			public static SaveData_v02 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}


		/// <summary>
		/// Kinds of sector command kept in the save formats' transaction dictionaries.
		/// </summary>
		public enum TransactionCmdType {
			IncSector,
			SetIdleSector
		}

		[System.Serializable]
		public class TransactionCmd_v01 {
			public TransactionCmdType Type;
		}

		[System.Serializable]
		public class SaveData_v03 : ISaveGameData {

			public int KilledEnemies;
			public int Sector = 1;
			public int HighestSector = 1;
			public int Ascensions;

			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01> ();

			public override int Version { get { return 3; } }

			public static SaveData_v03 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
			}
		}

		[System.Serializable]
		public class SaveData_v04 : ISaveGameDataV2 {

			public int KilledEnemies;
			public int Sector = 1;
			public int HighestSector = 1;
			public int Ascensions;

			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01> ();

			public override int Version { get { return 4; } }

			public static SaveData_v04 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
			}

			// Implement saving version 2
			public override Dictionary<string, string> GetMeta () {
				
				var meta = new Dictionary<string,string> ();

				// Numbers are stored as strings, and the "Dimension" entry is filled from
				// Ascensions.
				meta.Add ("Dimension", this.Ascensions.ToString ());
				meta.Add ("HighestSector", this.HighestSector.ToString ());
				meta.Add ("Sector", this.Sector.ToString ());



				return meta;
			}

		}

		/// <summary>
		/// Keeps the v04 fields but derives from SaveGameDataV3, the type that GetState returns in
		/// TryMigrateState.
		/// </summary>
		[System.Serializable]
		public class SaveData_v05 : SaveGameDataV3 {

			public int KilledEnemies;
			public int Sector = 1;
			public int HighestSector = 1;
			public int Ascensions;

			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01> ();

			public override int Version { get { return 5; } }

			public static SaveData_v05 Convert(object _obj) {
				return SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);
			}

			// Implement saving version 2
			public override Dictionary<string, string> GetMeta () {
				
				var meta = new Dictionary<string,string> ();

				meta.Add ("Dimension", this.Ascensions.ToString ());
				meta.Add ("HighestSector", this.HighestSector.ToString ());
				meta.Add ("Sector", this.Sector.ToString ());

				return meta;
			}

		}

		[System.Serializable]
		public class SaveData_v06 : SaveGameDataV3 {

			public int KilledEnemies;
			public int Sector = 1;
			public int HighestSector = 1;
			public int Ascensions;

			public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();		//deprecated

			public Dictionary<string, TransactionCmd_v02> TransactionsV2 = new Dictionary<string, TransactionCmd_v02>();

			public override int Version { get { return 6; } }

			public static SaveData_v06 Convert(object _obj) {
				SaveData_v06 saveGame = SaveGameUtil.ConvertSaveGame<SaveData_v06>(_obj, SaveData_v05.Convert);

				// Each old command is moved into TransactionsV2 under the same key, and only Type
				// is copied, so Sector and EnemiesLeft stay 0. An entry already in TransactionsV2
				// is kept over an old one with the same key; for example, old {"a": IncSector} and
				// new {"a": SetIdleSector} leave SetIdleSector.
				if(saveGame.Transactions.Count > 0) {
					foreach(var kvp in saveGame.Transactions) {
						TransactionCmd_v02 cmd = new TransactionCmd_v02() {
							Type = kvp.Value.Type,
						};

						if(!saveGame.TransactionsV2.ContainsKey(kvp.Key)) {
							saveGame.TransactionsV2.Add(kvp.Key, cmd);
						}
					}

					// Clearing the old dictionary stops a later conversion of this object from
					// copying the same commands again.
					saveGame.Transactions.Clear();
				}

				return saveGame;
			}

			// Implement saving version 2
			public override Dictionary<string, string> GetMeta () {
				
				var meta = new Dictionary<string,string> ();

				meta.Add ("Dimension", this.Ascensions.ToString ());
				meta.Add ("HighestSector", this.HighestSector.ToString ());
				meta.Add ("Sector", this.Sector.ToString ());

				return meta;
			}

		}

		/// <summary>
		/// Command format that adds the sector and the enemy count that TransactionCmd_v01 lacks.
		/// </summary>
		[System.Serializable]
		public class TransactionCmd_v02 {
			public TransactionCmdType Type;
			public int Sector;
			public int EnemiesLeft;


		}


		#endregion

		#region MissionProgress

		public event Action SectorProgressChanged;
		public event Action SectorChanged;

		/// <summary>
		/// The event is raised only when it has subscribers; with none, the call does nothing.
		/// </summary>
		public void NotifySectorProgressChanged() {
			if(SectorProgressChanged != null) {
				SectorProgressChanged();
			}
		}

		public void NotifySectorChanged() {
			if(SectorChanged != null) {
				SectorChanged();
			}
		}

		/**
		 * Current Sector in the game
		 */
		public int CurrentSector {
			get {
				int sector = TransactionDBManager.Instance.Statistics.progress.CurrentSector;
  				return sector;
			}
		}

		/**
		 * Highest Reached Sector in the Game
		 */
		public int HighestSector {
			get {
				return TransactionDBManager.Instance.Statistics.progress.HighestSector;
			}
		}

		/**
		 * Dimension of the Game
		 */
		public int Dimension {
			get {
				int dim = TransactionDBManager.Instance.Statistics.progress.Dimension;

				return dim;
			}
		}

		/// <summary>
		/// Derived from Dimension minus one, so dimension 1 means 0 ascensions.
		/// </summary>
		public int Ascensions {
			get {
				return TransactionDBManager.Instance.Statistics.progress.Dimension - 1;
			}
		}

		#region BOSS HELPER

		public event Action BossStateChanged;

		private void NotifyBossStateChanged() {
			if(BossStateChanged != null) {
				BossStateChanged ();
			}
		}

		/********** Last Boss Failed **********/
		public bool LastBossFailed {
			get {
				return lastBossFailed;
			}
		}

		public int PremiumBossRetryCount {
			get {
				return premiumBossRetryCount;
			}
		}

		public bool IsBossFightInProgress {
			get {
				return bossFightInProgress;
			}
		}

		//On Boss Fight Ended
		public void OnBossFightEnded() {
			bossFightInProgress = false;
			NotifySectorProgressChanged ();
			NotifyBossStateChanged ();
		}

		/// <summary>
		/// Clears the flag without raising either event.
		/// </summary>
		public void ResetBossFightState() {
			bossFightInProgress = false;
		}

		#endregion

		#region SECTOR HELPER

		public int KilledEnemiesInSector {
			get {
				return TransactionDBManager.Instance.Statistics.progress.KilledEnemiesInSector;

			}
		}

		/// <summary>
		/// The float cast avoids integer division, and the result is capped at 1; for example, 3
		/// kills of 10 gives 0.3, and 12 of 10 gives 1.
		/// </summary>
		public float KilledEnemiesInSectorPerCent {
			get {
				return Mathf.Min(1, KilledEnemiesInSector / (float)EnemiesInSector);
			}
		}

		/// <summary>
		/// The total comes from SectorBalancing for the database's current sector, so it follows
		/// sector changes without any caching here.
		/// </summary>
		private int EnemiesInSector {
			get {
				return SectorBalancing.Instance.GetEnemyCountForSector(CurrentSector);
			}
		}

		/// <summary>
		/// Clamped at zero; for example, 10 enemies and 12 kills give 0, which SectorCompleted
		/// counts as done.
		/// </summary>
		public int LeftEnemiesInSector {
			get {
				return Mathf.Max(0, EnemiesInSector - KilledEnemiesInSector);
			}
		}

		public bool SectorCompleted {
			get {
				return LeftEnemiesInSector <= 0;
			}
		}
		#endregion


		#endregion


	}
}
