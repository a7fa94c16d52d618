/*
 * Holds a player's saved game statistics as a tree of nested sections, and moves that tree to and
 * from a versioned binary DataStream and a parsed StatisticsJson object. Statistics.Serialize
 * writes its own version number and then asks each section, in a fixed order, to write itself.
 * Each section also writes its own version first, so one section's layout can change without
 * touching the others. On load, the top-level version decides how many sections follow, and each
 * section's version decides which of its fields are present. FromJson copies already parsed JSON
 * into the sections and turns Unix-second numbers into DateTime values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.ui;
namespace aldetor.transaction.db {
    /// <summary>
    /// Root of the statistics tree. Every section field starts as a fresh instance, so a section
    /// that an older save does not contain keeps its defaults after Deserialize.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public class Statistics {
		public Progress progress = new Progress();
		public Kills kills = new Kills();
		public Currencies currencies = new Currencies();
		public Ship ship = new Ship();
		public Consumables consumables = new Consumables();
		public DailyRaffleStats dailyRaffle = new DailyRaffleStats();
		public ShopStats shop = new ShopStats();
		public Ads ads = new Ads();
		public TechsUsed techsUsed = new TechsUsed();
		public Chests chests = new Chests();
		public Migration migration = new Migration();
		public Rating rating = new Rating();
		public Meta meta = new Meta();
		public Achievements achievements = new Achievements();
		public Events events = new Events();
		public WheelOfFortune wheelOfFortune = new WheelOfFortune();
		
		public StatisticsEventProgress eventProgress = new StatisticsEventProgress();
		public StatisticsTimers timers = new StatisticsTimers();

		/// <summary>
		/// Writes top-level version 5 and then all sections. The section order here must match the
		/// version 5 branch of Deserialize exactly, because the stream has no section tags and is
		/// read purely by position.
		/// </summary>
		public void Serialize(DataStream _stream) {
			_stream.Write(5);

			progress.Serialize(_stream);
			kills.Serialize(_stream);
			currencies.Serialize(_stream);
			ship.Serialize(_stream);
			consumables.Serialize(_stream);
			dailyRaffle.Serialize(_stream);
			shop.Serialize(_stream);
			ads.Serialize(_stream);
			techsUsed.Serialize(_stream);
			chests.Serialize(_stream);
			migration.Serialize(_stream);
			rating.Serialize(_stream);
			meta.Serialize(_stream);
			achievements.Serialize(_stream);
			events.Serialize(_stream);
			wheelOfFortune.Serialize(_stream);
			eventProgress.Serialize(_stream);
			timers.Serialize(_stream);
		}

		/// <summary>
		/// Reads the top-level version, then the sections that version contains. Version 1 stops
		/// after achievements, and each later version adds one more trailing section: events (2),
		/// wheelOfFortune (3), eventProgress (4) and timers (5). For example, a version 3 save
		/// leaves eventProgress and timers as they were before the call. An unknown version reads
		/// nothing after the version int and changes no section.
		/// </summary>
		public void Deserialize(DataStream _stream) {
			int version = _stream.ReadInt();

			if (version == 1) {
				progress.Deserialize(_stream);
				kills.Deserialize(_stream);
				currencies.Deserialize(_stream);
				ship.Deserialize(_stream);
				consumables.Deserialize(_stream);
				dailyRaffle.Deserialize(_stream);
				shop.Deserialize(_stream);
				ads.Deserialize(_stream);
				techsUsed.Deserialize(_stream);
				chests.Deserialize(_stream);
				migration.Deserialize(_stream);
				rating.Deserialize(_stream);
				meta.Deserialize(_stream);
				achievements.Deserialize(_stream);
			}

			if (version == 2) {
				progress.Deserialize(_stream);
				kills.Deserialize(_stream);
				currencies.Deserialize(_stream);
				ship.Deserialize(_stream);
				consumables.Deserialize(_stream);
				dailyRaffle.Deserialize(_stream);
				shop.Deserialize(_stream);
				ads.Deserialize(_stream);
				techsUsed.Deserialize(_stream);
				chests.Deserialize(_stream);
				migration.Deserialize(_stream);
				rating.Deserialize(_stream);
				meta.Deserialize(_stream);
				achievements.Deserialize(_stream);
				events.Deserialize(_stream);
			}

			if (version == 3) {
				progress.Deserialize(_stream);
				kills.Deserialize(_stream);
				currencies.Deserialize(_stream);
				ship.Deserialize(_stream);
				consumables.Deserialize(_stream);
				dailyRaffle.Deserialize(_stream);
				shop.Deserialize(_stream);
				ads.Deserialize(_stream);
				techsUsed.Deserialize(_stream);
				chests.Deserialize(_stream);
				migration.Deserialize(_stream);
				rating.Deserialize(_stream);
				meta.Deserialize(_stream);
				achievements.Deserialize(_stream);
				events.Deserialize(_stream);
				wheelOfFortune.Deserialize(_stream);
			}

			if (version == 4) {
				progress.Deserialize(_stream);
				kills.Deserialize(_stream);
				currencies.Deserialize(_stream);
				ship.Deserialize(_stream);
				consumables.Deserialize(_stream);
				dailyRaffle.Deserialize(_stream);
				shop.Deserialize(_stream);
				ads.Deserialize(_stream);
				techsUsed.Deserialize(_stream);
				chests.Deserialize(_stream);
				migration.Deserialize(_stream);
				rating.Deserialize(_stream);
				meta.Deserialize(_stream);
				achievements.Deserialize(_stream);
				events.Deserialize(_stream);
				wheelOfFortune.Deserialize(_stream);
				eventProgress.Deserialize(_stream);
			}

			if (version == 5) {
				progress.Deserialize(_stream);
				kills.Deserialize(_stream);
				currencies.Deserialize(_stream);
				ship.Deserialize(_stream);
				consumables.Deserialize(_stream);
				dailyRaffle.Deserialize(_stream);
				shop.Deserialize(_stream);
				ads.Deserialize(_stream);
				techsUsed.Deserialize(_stream);
				chests.Deserialize(_stream);
				migration.Deserialize(_stream);
				rating.Deserialize(_stream);
				meta.Deserialize(_stream);
				achievements.Deserialize(_stream);
				events.Deserialize(_stream);
				wheelOfFortune.Deserialize(_stream);
				eventProgress.Deserialize(_stream);
				timers.Deserialize(_stream);
			}
		}

		/// <summary>
		/// Copies each JSON section into its matching section. wheelOfFortune gets the whole
		/// StatisticsJson because its data sits at the top level of the JSON. Shop and ads use
		/// methods spelled Fromjson.
		/// </summary>
		public void FromJson(StatisticsJson _json) {
			progress.FromJson(_json.progress);
			kills.FromJson(_json.kills);
			currencies.FromJson(_json.currencies);
			ship.FromJson(_json.ship);
			consumables.FromJson(_json.consumables);
			dailyRaffle.FromJson(_json.dailyRaffle);
			shop.Fromjson(_json.shop);
			ads.Fromjson(_json.ads);
			techsUsed.FromJson(_json.tech);
			chests.FromJson(_json.chests);
			migration.FromJson(_json.migration);
			rating.FromJson(_json.rating);
			meta.FromJson(_json.meta);
			achievements.FromJson(_json.achievements);
			events.FromJson(_json.events);
			wheelOfFortune.FromJson(_json);

			// eventProgress and timers are taken straight from the JSON object with plain
			// assignment, not rebuilt through a FromJson call.
			this.eventProgress = _json.eventProgress;
			this.timers = _json.timers;
		}

		/// <summary>
		/// Tracks sector progress, idle-reward and session timestamps, and accumulated play time.
		/// </summary>
		public class Progress {
			int currentSector = 0;
			/// <summary>
			/// Written only through SetSector and SetHighestSector; code outside this class reads
			/// it through the read-only property.
			/// </summary>
			int highestSector = 0;

			public int Dimension = 0;
			public int KilledEnemiesInSector = 0;
			public double PlayTime=0;
			public DateTime LastIdleReward = new DateTime();
			public DateTime LastSessionStart = new DateTime();

			public int CurrentSector { get { return currentSector; } }
			public int HighestSector { get { return highestSector; } }

			/// <summary>
			/// Play time including the session still running. When LastSessionStart is later than
			/// 2017-01-01, the seconds since then (measured against DateTime.UtcNow) are added to
			/// PlayTime. For example, PlayTime 100 with a session started 30 seconds ago gives 130.
			/// A default or unset start (year 1) fails the check, so only PlayTime is returned
			/// instead of a huge elapsed time.
			/// </summary>
			public double RealPlayTime{get{
					if(this.LastSessionStart.CompareTo(new DateTime(2017,1,1))>0){
						return (PlayTime + DateTime.UtcNow.Subtract(LastSessionStart).TotalSeconds);
					}else{
						return PlayTime;
					}
				}
			}

			/// <summary>
			/// Moves to the next sector through SetSector, so the highest sector is raised too when
			/// needed.
			/// </summary>
			public void IncSector(){
				SetSector(CurrentSector+1);
			}

			/// <summary>
			/// Sets the current sector and only ever raises the highest. With highest 7,
			/// SetSector(3) leaves highest at 7, while SetSector(9) makes both 9.
			/// </summary>
			public void SetSector(int _sector){
				this.currentSector = _sector;
				if (this.highestSector < _sector) {
					this.highestSector = _sector;
				}
			}

			/// <summary>
			/// Overwrites the highest sector unconditionally, so unlike SetSector it can lower the
			/// value, or leave it below currentSector.
			/// </summary>
			public void SetHighestSector(int _sector){
				highestSector = _sector;
			}

			/// <summary>
			/// Version 2 layout: current, highest, dimension, kills in sector, last idle reward,
			/// session start, play time. This order must match the version 2 branch of Deserialize.
			/// </summary>
			public void Serialize(DataStream _stream){
				_stream.Write(2);
				_stream.Write(currentSector);
				_stream.Write(highestSector);
				_stream.Write(Dimension);
				_stream.Write(KilledEnemiesInSector);
				_stream.Write(this.LastIdleReward);
				_stream.Write(this.LastSessionStart);
				_stream.Write(this.PlayTime);
			}

			public void Deserialize(DataStream _stream){
				int version = _stream.ReadInt();
				// Version 1 saves have no session start or play time, so those two fields keep
				// their previous values.
				if (version == 1) {
					currentSector = _stream.ReadInt();
					highestSector = _stream.ReadInt();
					Dimension = _stream.ReadInt();
					KilledEnemiesInSector = _stream.ReadInt();
					LastIdleReward = _stream.ReadDateTime();
				}
				if (version==2){
					currentSector = _stream.ReadInt();
					highestSector = _stream.ReadInt();
					Dimension = _stream.ReadInt();
					KilledEnemiesInSector = _stream.ReadInt();
					LastIdleReward = _stream.ReadDateTime();
					LastSessionStart = _stream.ReadDateTime();
					PlayTime = _stream.ReadDouble();
				}
			}

			public void FromJson(StatisticsJson.Progress _json){
				currentSector = _json.sector;
				highestSector = _json.highestSector;
				Dimension = _json.dimension;
				KilledEnemiesInSector = _json.sectorKills;
				// JSON timestamps are seconds since 1970-01-01, added onto that date; the result's
				// DateTimeKind is Unspecified.
				LastIdleReward = new DateTime(1970,1,1).AddSeconds(_json.lastIdleReward);
				LastSessionStart = new DateTime(1970,1,1).AddSeconds(_json.lastSessionStart);
				PlayTime = _json.playTime;
			}
		}

		/// <summary>
		/// Lifetime kill counters for regular enemies and bosses.
		/// </summary>
		public class Kills {
			public ulong enemies = 0;
			public ulong boss = 0;

			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(enemies);
				_stream.Write(boss);
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();

				if (version == 1) {
					enemies = _stream.ReadULong();
					boss = _stream.ReadULong();
				}
			}

			public void FromJson(StatisticsJson.Kills _json) {
				// The JSON values expose their numbers through ULongValue, which gives the ulong
				// counters here.
				enemies = _json.enemies.ULongValue;
				boss = _json.boss.ULongValue;
			}
		}

		/// <summary>
		/// Credit earnings split into three buckets, plus total dark matter spent.
		/// </summary>
		public class Currencies {
			public CurrencyStats Credits = new CurrencyStats();
			public double SpentDarkMatter = 0;

			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				Credits.Serialize(_stream);
				_stream.Write(SpentDarkMatter);
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					Credits.Deserialize(_stream);
					SpentDarkMatter = _stream.ReadDouble();
				}
			}

			public void FromJson(StatisticsJson.Currencies _json) {
				Credits.FromJson(_json.credits);
				SpentDarkMatter = _json.spentDarkMatter;
			}

			/// <summary>
			/// Splits one currency's earnings into three buckets (current sector, current
			/// dimension, everything earlier). The merge methods move value between buckets without
			/// changing Amount. For example, Sector 5, Dimension 20, Accumulated 100:
			/// MergeSectorToDimension gives 0/25/100, then MergeDimensionToAccumulated gives
			/// 0/0/125. Amount is 125 at every step.
			/// </summary>
			public class CurrencyStats {
				public double Sector;
				public double Dimension;
				public double Accumulated;

				public void AddSectorValue(double _amount) {
					Sector += _amount;
				}

				public void MergeSectorToDimension() {
					Dimension += Sector;
					Sector = 0;
				}

				/// <summary>
				/// Folds the sector bucket in as well, so calling MergeSectorToDimension first is
				/// not required.
				/// </summary>
				public void MergeDimensionToAccumulated() {
					Accumulated += Dimension + Sector;
					Sector = 0;
					Dimension = 0;
				}

				public double Amount {
					get { return Sector + Dimension + Accumulated; }
				}

				public void Serialize(DataStream _stream) {
					_stream.Write(1);
					_stream.Write(Sector);
					_stream.Write(Dimension);
					_stream.Write(Accumulated);
				}

				public void Deserialize(DataStream _stream) {
					int version = _stream.ReadInt();
					if (version == 1) {
						Sector = _stream.ReadDouble();
						Dimension = _stream.ReadDouble();
						Accumulated = _stream.ReadDouble();
					}
				}

				public void FromJson(StatisticsJson.Currencies.CurrencyStats _json) {
					Sector = _json.sector;
					Dimension = _json.dimension;
					Accumulated = _json.accumulated;
				}
			}
		}

		/// <summary>
		/// Ship-related counters.
		/// </summary>
		public class Ship {
			public ulong Scrap = 0;
			public ulong Fragments = 0;
			public ulong ConvertedScrap = 0;

			public void Serialize(DataStream _stream) {
				// Version 2 added ConvertedScrap after Scrap and Fragments.
				_stream.Write(2);
				_stream.Write(Scrap);
				_stream.Write(Fragments);
				_stream.Write(ConvertedScrap);
			}
			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				// Version 1 data has no ConvertedScrap, so that field keeps its previous value.
				if (version == 1) {
					Scrap = _stream.ReadULong();
					Fragments = _stream.ReadULong();
				}
				if (version == 2) {
					Scrap = _stream.ReadULong();
					Fragments = _stream.ReadULong();
					ConvertedScrap = _stream.ReadULong();
				}
			}

			public void FromJson(StatisticsJson.Ship _json) {
				Scrap = _json.scrap.ULongValue;
				Fragments = _json.fragments.ULongValue;
				ConvertedScrap = _json.convertedScrap.ULongValue;
			}
		}

		/// <summary>
		/// Lifetime usage count for each consumable item type.
		/// </summary>
		public class Consumables {
			Dictionary<WalletManager.ConsumableItemType, ulong> counts = new Dictionary<WalletManager.ConsumableItemType, ulong>();
			public Consumables() {
			}

			/// <summary>
			/// Adds to the existing count, or starts a new entry at _count for a type not yet seen.
			/// </summary>
			public void addUsedItem(WalletManager.ConsumableItemType _type, ulong _count) {
				if (counts.ContainsKey(_type))
					counts[_type] += _count;
				else
					counts.Add(_type, _count);
			}

			/// <summary>
			/// The count goes first, then each enum key as an int and its ulong count. Dictionary
			/// order is not guaranteed, which is fine because Deserialize rebuilds the dictionary.
			/// </summary>
			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(counts.Count);
				foreach (KeyValuePair<WalletManager.ConsumableItemType, ulong> c in counts) {
					_stream.Write((int)c.Key);
					_stream.Write(c.Value);
				}
			}
			public void Deserialize(DataStream _stream) {
				int versino = _stream.ReadInt();
				if (versino == 1) {
					int count = _stream.ReadInt();
					// Cleared before reading so loaded entries replace any earlier ones.
					// Dictionary.Add throws if the stream holds the same item type twice.
					counts.Clear();
					for (int i = 0; i < count; i++) {
						WalletManager.ConsumableItemType itemId = (WalletManager.ConsumableItemType)_stream.ReadInt();
						ulong itemCount = _stream.ReadULong();
						counts.Add(itemId, itemCount);
					}
				}
			}

			public void FromJson(StatisticsJson.Consumables _json) {
				// Builds a new dictionary from the JSON counts instead of clearing and filling the
				// old one.
				counts = new Dictionary<WalletManager.ConsumableItemType, ulong>(_json.Counts);
			}
		}

		/// <summary>
		/// State for the daily raffle: the last day a reward was taken, the month being tracked,
		/// and how many rewards were taken.
		/// </summary>
		public class DailyRaffleStats {
			public DateTime LastDay;
			public DateTime CurrentMonth;
			public int RewardsTaken;

			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(LastDay);
				_stream.Write(CurrentMonth);
				_stream.Write(RewardsTaken);
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					LastDay = _stream.ReadDateTime();
					CurrentMonth = _stream.ReadDateTime();
					RewardsTaken = _stream.ReadInt();
				}
			}

			public void FromJson(StatisticsJson.DailyRaffle _json) {
				LastDay = new DateTime(1970, 1, 1).AddSeconds(_json.lastDay);
				CurrentMonth = new DateTime(1970, 1, 1).AddSeconds(_json.currentMonth);
				RewardsTaken = _json.takenRewards;
			}
		}

		/// <summary>
		/// Shop history: crystals spent, a purchase counter per regular package id, and a log of
		/// premium purchases with their transaction ids.
		/// </summary>
		public class ShopStats {
			/// <summary>
			/// One logged premium purchase: when it happened, the product id and the store
			/// transaction id.
			/// </summary>
			public class PremiumPackageData {
				public DateTime timestamp;
				public String pid;
				public String transactionId;
			}

			public ulong CrystalsSpent = 0;
			public Dictionary<String, ulong> BuyedPackages = new Dictionary<string, ulong>();
			public List<PremiumPackageData> BuyedPremiumPackages = new List<PremiumPackageData>();

			/// <summary>
			/// Counts purchases per package id, starting at 1 the first time an id is bought.
			/// </summary>
			public void AddBuyedPackage(String _id) {
				if (BuyedPackages.ContainsKey(_id))
					BuyedPackages[_id]++;
				else
					BuyedPackages.Add(_id, 1);
			}

			/// <summary>
			/// Linear scan over the premium log using string equality. It returns false for an
			/// empty log.
			/// </summary>
			public bool HasTransactionId(string _transactionId){
				foreach (PremiumPackageData element in BuyedPremiumPackages){
					if (_transactionId == element.transactionId)
						return true;
				}
				return false;
			}

			public int GetPremiumPurchaseCount(){
				return BuyedPremiumPackages.Count;
			}

			/// <summary>
			/// Counts logged premium purchases whose pid equals _id.
			/// </summary>
			public int GetPremiumPurchaseCount(String _id){
				int count = 0;
				for (int i=0;i<BuyedPremiumPackages.Count;i++){
					if (BuyedPremiumPackages[i].pid == _id)
						count++;
				}
				return count;
			}

			/// <summary>
			/// Latest premium purchase time. The search starts at 1970-01-01, so an empty log, or a
			/// log with only earlier timestamps, returns 1970-01-01 instead of a default DateTime.
			/// </summary>
			public DateTime GetLastPurchaseTime(){
				DateTime last = new DateTime (1970, 1, 1);
				for (int i = 0; i < BuyedPremiumPackages.Count; i++) {
					if (DateTime.Compare (last, BuyedPremiumPackages[i].timestamp) < 0)
						last = BuyedPremiumPackages[i].timestamp;
				}
				return last;
			}

			/// <summary>
			/// Same as the overload above, but only purchases with a matching pid count. An unknown
			/// id returns 1970-01-01.
			/// </summary>
			public DateTime GetLastPurchaseTime(String _id){
				DateTime last = new DateTime (1970, 1, 1);
				for (int i = 0; i < BuyedPremiumPackages.Count; i++) {
					if (BuyedPremiumPackages[i].pid == _id && DateTime.Compare (last, BuyedPremiumPackages [i].timestamp) < 0)
						last = BuyedPremiumPackages [i].timestamp;
				}
				return last;
			}

			/// <summary>
			/// Appends to the log without checking the transaction id. Callers that need uniqueness
			/// can check HasTransactionId first.
			/// </summary>
			public void AddPremiumPackage(DateTime _timestamp, String _pid, String _transactionId){
				PremiumPackageData _data = new PremiumPackageData ();
				_data.timestamp = _timestamp;
				_data.pid = _pid;
				_data.transactionId = _transactionId;
				BuyedPremiumPackages.Add (_data);
			}

			/// <summary>
			/// Layout: crystals spent, package count followed by id/count pairs, then premium count
			/// followed by timestamp/pid/transactionId triples. This must match Deserialize.
			/// </summary>
			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(CrystalsSpent);
				_stream.Write(BuyedPackages.Count);
				foreach (KeyValuePair<String, ulong> c in BuyedPackages) {
					_stream.Write(c.Key);
					_stream.Write(c.Value);
				}
				_stream.Write(BuyedPremiumPackages.Count);
				for (int i = 0; i < BuyedPremiumPackages.Count; i++) {
					_stream.Write(BuyedPremiumPackages[i].timestamp);
					_stream.Write(BuyedPremiumPackages[i].pid);
					_stream.Write(BuyedPremiumPackages[i].transactionId);
				}
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					CrystalsSpent = _stream.ReadULong();
					int numBuyedPackages = _stream.ReadInt();
					// Both collections are cleared right before refilling, so a load replaces the
					// whole shop history.
					BuyedPackages.Clear();
					for (int i = 0; i < numBuyedPackages; i++) {
						string pid = _stream.ReadString();
						ulong count = _stream.ReadULong();
						BuyedPackages.Add(pid, count);
					}
					int numPremiumPackages = _stream.ReadInt();
					BuyedPremiumPackages.Clear();
					for (int i = 0; i < numPremiumPackages; i++) {
						PremiumPackageData _data = new PremiumPackageData ();
						_data.timestamp = _stream.ReadDateTime();
						_data.pid = _stream.ReadString();
						_data.transactionId = _stream.ReadString();
						BuyedPremiumPackages.Add (_data);
					}
				}
			}

			/// <summary>
			/// The JSON premium records use short names: tid becomes transactionId, and ts is Unix
			/// seconds turned into a DateTime.
			/// </summary>
			public void Fromjson(StatisticsJson.Shop _json) {
				CrystalsSpent = _json.spentCrystals.ULongValue;
				BuyedPackages = new Dictionary<string, ulong>(_json.buyedPackages.Counts);
				BuyedPremiumPackages.Clear ();

				foreach (StatisticsJson.Shop.PremiumPackagaData pdata in _json.buyedPremiumPackages) {
					PremiumPackageData _element = new PremiumPackageData ();
					_element.pid = pdata.pid;
					_element.transactionId = pdata.tid;
					_element.timestamp = new DateTime (1970, 1, 1).AddSeconds (pdata.ts);
					BuyedPremiumPackages.Add (_element);
				}
			}
		}

		/// <summary>
		/// Ad counters plus a short history of free-crystal ad views.
		/// </summary>
		public class Ads {
			public ulong offline = 0;
			public ulong chest = 0;

			/// <summary>
			/// Kept sorted oldest first and capped at 10 entries by AddFreeCrystalView.
			/// </summary>
			List<DateTime> freeCrystalViews = new List<DateTime>();

			/// <summary>
			/// Callers get a read-only wrapper, so the list can only grow through
			/// AddFreeCrystalView and keep its order and cap.
			/// </summary>
			public ReadOnlyCollection<DateTime> FreeCrystalViews { get { return this.freeCrystalViews.AsReadOnly(); } }

			/// <summary>
			/// Adds a view, sorts oldest first, then drops from the front until 10 remain. For
			/// example, with 10 views stored, an eleventh later view pushes out the oldest. If the
			/// new time is earlier than all stored views, the new entry is the one removed.
			/// </summary>
			public void AddFreeCrystalView(DateTime _time) {
				this.freeCrystalViews.Add(_time);
				this.freeCrystalViews.Sort();
				while (this.freeCrystalViews.Count > 10)
					this.freeCrystalViews.RemoveAt(0);
			}

			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(offline);
				_stream.Write(chest);

				_stream.Write(this.freeCrystalViews.Count);
				for (int i = 0; i < this.freeCrystalViews.Count; i++)
					_stream.Write(this.freeCrystalViews[i]);
			}

			/// <summary>
			/// The loaded list is taken as stored; the sort and the cap of 10 apply again only on
			/// the next AddFreeCrystalView.
			/// </summary>
			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					offline = _stream.ReadULong();
					chest = _stream.ReadULong();

					int freeViewCount = _stream.ReadInt();
					this.freeCrystalViews.Clear();
					for (int i = 0; i < freeViewCount; i++)
						this.freeCrystalViews.Add(_stream.ReadDateTime());
				}
			}

			public void Fromjson(StatisticsJson.Ads _json) {
				offline = _json.offline.ULongValue;
				chest = _json.chest.ULongValue;

				// JSON views are Unix seconds. As in Deserialize, they are neither sorted nor
				// capped here.
				freeCrystalViews.Clear();
				for (int i = 0; i < _json.freeCrystalViews.Count; i++) {
					DateTime date = new DateTime(1970, 1, 1).AddSeconds(_json.freeCrystalViews[i]);
					freeCrystalViews.Add(date);
				}
			}
		}

		/// <summary>
		/// Per-tech usage counts keyed by tech id.
		/// </summary>
		public class TechsUsed {
			Dictionary<string, ulong> usedTechs = new Dictionary<string, ulong>();

			/// <summary>
			/// Sum of all per-tech counts, computed on each access. It is 0 when nothing is
			/// recorded.
			/// </summary>
			public ulong UsedCount {
				get {
					ulong count = 0;
					foreach (KeyValuePair<string, ulong> c in usedTechs)
						count += c.Value;
					return count;
				}
			}

			/// <summary>
			/// Returns 0 for a tech id that was never used.
			/// </summary>
			public ulong GetUsedTechCount(string _id) {
				if (usedTechs.ContainsKey(_id))
					return usedTechs[_id];
				return 0;
			}

			/// <summary>
			/// Adds _count to the tech's total, creating the entry if needed.
			/// </summary>
			public void IncUsedTech(string _id, ulong _count) {
				if (usedTechs.ContainsKey(_id))
					usedTechs[_id] += _count;
				else
					usedTechs.Add(_id, _count);
			}

			/// <summary>
			/// The entry count goes first, then each id string and its ulong count.
			/// </summary>
			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(usedTechs.Count);
				foreach (KeyValuePair<string, ulong> c in usedTechs) {
					_stream.Write(c.Key);
					_stream.Write(c.Value);
				}
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					int count = _stream.ReadInt();
					usedTechs.Clear();
					for (int i = 0; i < count; i++) {
						string techId = _stream.ReadString();
						ulong techCount = _stream.ReadULong();
						usedTechs.Add(techId, techCount);
					}
				}
			}

			public void FromJson(StatisticsJson.Tech _json) {
				usedTechs = new Dictionary<string, ulong>(_json.used.Counts);
			}
		}

		/// <summary>
		/// Chest stats: how many chests were opened, when the last one was taken, the chest
		/// currently on offer, and when each chest id was last taken.
		/// </summary>
		public class Chests {
			public ulong OpenedChests = 0;
			public DateTime LastChest = new DateTime();
			/// <summary>
			/// Holds the literal "&lt;EMPTY&gt;" as the marker for no current chest.
			/// </summary>
			public string CurrentChestId;

			Dictionary<string, DateTime> timestamps = new Dictionary<string, DateTime>();

			/// <summary>
			/// Stores _time for the current chest id, unless it is null or the "&lt;EMPTY&gt;"
			/// marker, then clears the current id to the marker and updates LastChest. OpenedChests
			/// is not changed here.
			/// </summary>
			public void MarkChestTaken(DateTime _time) {
				if (this.CurrentChestId != null && this.CurrentChestId != "<EMPTY>") {
					if (timestamps.ContainsKey(this.CurrentChestId))
						timestamps[CurrentChestId] = _time;
					else
						timestamps.Add(CurrentChestId, _time);
				}

				this.CurrentChestId = "<EMPTY>";
				this.LastChest = _time;
			}

			/// <summary>
			/// Returns the default DateTime (year 1) for a chest id that has no timestamp, so any
			/// real time compares as later.
			/// </summary>
			public DateTime GetChestTimestamp(string _id) {
				if (timestamps.ContainsKey(_id))
					return timestamps[_id];
				return new DateTime();
			}

			/// <summary>
			/// Layout: opened count, last chest time, current id, then the number of id/timestamp
			/// pairs followed by those pairs.
			/// </summary>
			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(OpenedChests);
				_stream.Write(LastChest);
				_stream.Write(CurrentChestId);
				_stream.Write(timestamps.Count);
				foreach (KeyValuePair<string, DateTime> c in timestamps) {
					_stream.Write(c.Key);
					_stream.Write(c.Value);
				}
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					OpenedChests = _stream.ReadULong();
					LastChest = _stream.ReadDateTime();
					CurrentChestId = _stream.ReadString();
					int count = _stream.ReadInt();
					timestamps.Clear();
					// Inside each Add call, the key string is read before its timestamp, matching
					// the order Serialize writes them.
					for (int i = 0; i < count; i++)
						timestamps.Add(_stream.ReadString(), _stream.ReadDateTime());
				}
			}

			public void FromJson(StatisticsJson.Chests _json) {
				OpenedChests = _json.chestsOpened.ULongValue;
				LastChest = new DateTime(1970, 1, 1).AddSeconds(_json.lastChest);
				CurrentChestId = _json.currentChestId;

				// Copies the JSON timestamp map into a new dictionary instead of filling the
				// existing one.
				timestamps = new Dictionary<string, DateTime>(_json.Timestamps);
			}
		}

		/// <summary>
		/// List of ids that have been marked as migrated; SetMigrated keeps it free of duplicates.
		/// </summary>
		public class Migration {
			List<string> migrated = new List<string>();

			/// <summary>
			/// Linear search with string equality. It returns false for an empty list.
			/// </summary>
			public bool IsMigrated(string _id) {
				for (int i = 0; i < migrated.Count; i++) {
					if (migrated[i] == _id)
						return true;
				}
				return false;
			}

			/// <summary>
			/// Safe to call more than once for the same id: a second call adds nothing.
			/// </summary>
			public void SetMigrated(string _id) {
				if (!IsMigrated(_id))
					migrated.Add(_id);
			}

			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(migrated.Count);
				for (int i = 0; i < migrated.Count; i++)
					_stream.Write(migrated[i]);
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					int count = _stream.ReadInt();
					migrated.Clear();
					for (int i = 0; i < count; i++)
						migrated.Add(_stream.ReadString());
				}
			}

			public void FromJson(StatisticsJson.Migration _json) {
				migrated = new List<string>(_json.migrated);
			}
		}

		/// <summary>
		/// Rating prompt state: when it was last shown, how often, and the last answer given.
		/// </summary>
		public class Rating {
			public DateTime Timestamp = new DateTime();
			public int Count = 0;
			public RatingPopupScreen.RatingResult Answer;

			public void Serialize(DataStream _stream) {
				_stream.Write(1);

				_stream.Write(Timestamp);
				_stream.Write(Count);
				// The answer enum is stored as its int value, and Deserialize casts it back the
				// same way.
				_stream.Write((int)Answer);
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					Timestamp = _stream.ReadDateTime();
					Count = _stream.ReadInt();
					Answer = (RatingPopupScreen.RatingResult)_stream.ReadInt();
				}
			}

			public void FromJson(StatisticsJson.Rating _json) {
				this.Timestamp = new DateTime(1970, 1, 1).AddSeconds(_json.timestamp);
				this.Count = _json.count;
				this.Answer = (RatingPopupScreen.RatingResult)_json.answer;
			}
		}

		/// <summary>
		/// Install and player metadata: install version, A/B group, name and DSVGO consent.
		/// </summary>
		public class Meta {
			public string InstallVersion = String.Empty;
			public string ABGroup = String.Empty;
			public string Name = String.Empty;
			public bool DSVGOAccepted;
			public int DSVGOTimestamp;

			public void Serialize(DataStream _stream) {
				// Version 2 adds the DSVGO flag and timestamp after the three strings.
				_stream.Write(2);

				_stream.Write(InstallVersion);
				_stream.Write(ABGroup);
				_stream.Write(Name);
				_stream.Write(DSVGOAccepted);
				_stream.Write(DSVGOTimestamp);
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				// Version 1 data has no consent fields, so DSVGOAccepted and DSVGOTimestamp keep
				// their previous values.
				if (version == 1) {
					InstallVersion = _stream.ReadString();
					ABGroup = _stream.ReadString();
					Name = _stream.ReadString();
				}

				if (version == 2) {
					InstallVersion = _stream.ReadString();
					ABGroup = _stream.ReadString();
					Name = _stream.ReadString();
					DSVGOAccepted=_stream.ReadBool();
					DSVGOTimestamp=_stream.ReadInt();
				}
			}

			public void FromJson(StatisticsJson.Meta _json) {
				this.InstallVersion = _json.installVersion;
				this.ABGroup = _json.abGroup;
				this.Name = _json.name;
				this.DSVGOAccepted = _json.dsvgoAccepted;
				this.DSVGOTimestamp = _json.dsvgoClientTimestamp;
			}
		}

		/// <summary>
		/// Achievement ranks per id: taken counts rewards that were claimed, seen holds the rank
		/// last shown to the player.
		/// </summary>
		public class Achievements {
			public Dictionary<string, int> taken = new Dictionary<string, int>();
			public Dictionary<string, int> seen = new Dictionary<string, int>();

			/// <summary>
			/// Unknown ids report rank 0.
			/// </summary>
			public int GetTakenRank(string _id) {
				if (taken.ContainsKey(_id))
					return taken[_id];
				return 0;
			}

			/// <summary>
			/// Raises the taken rank by one, so a new id goes from 0 to 1.
			/// </summary>
			public void IncTakenRank(string _id) {
				if (taken.ContainsKey(_id))
					taken[_id]++;
				else
					taken.Add(_id, 1);
			}

			public int GetSeenRank(string _id) {
				if (seen.ContainsKey(_id))
					return seen[_id];
				return 0;
			}

			/// <summary>
			/// Overwrites the seen rank with _rank. Unlike IncTakenRank, it can move the rank down.
			/// </summary>
			public void SetSeenRank(string _id, int _rank) {
				if (seen.ContainsKey(_id))
					seen[_id] = _rank;
				else
					seen.Add(_id, _rank);
			}

			public void Serialize(DataStream _stream) {
				_stream.Write(1);

				// Writes the taken map and then the seen map, each as a count followed by id/rank
				// pairs.
				_stream.Write(taken.Count);
				foreach (KeyValuePair<string, int> c in taken) {
					_stream.Write(c.Key);
					_stream.Write(c.Value);
				}

				_stream.Write(seen.Count);
				foreach (KeyValuePair<string, int> c in seen) {
					_stream.Write(c.Key);
					_stream.Write(c.Value);
				}
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					int count = _stream.ReadInt();
					taken.Clear();
					for (int i = 0; i < count; i++)
						taken.Add(_stream.ReadString(), _stream.ReadInt());

					count = _stream.ReadInt();
					seen.Clear();
					for (int i = 0; i < count; i++)
						seen.Add(_stream.ReadString(), _stream.ReadInt());
				}
			}

			public void FromJson(StatisticsJson.Achievements _json) {
				taken = new Dictionary<string, int>(_json.Taken);
				seen = new Dictionary<string, int>(_json.Seen);
			}
		}

		/// <summary>
		/// Per-event records of token drops by sector and how many event rewards were taken.
		/// </summary>
		public class Events {
			/// <summary>
			/// Data for one event: tokenDrops maps a sector number to the tokens dropped there.
			/// </summary>
			public class EventEntry {
				public Dictionary<int, int> tokenDrops = new Dictionary<int, int>();
				public int takenReward = 0;

				public void Serialize(DataStream _stream) {
					_stream.Write(1);
					_stream.Write(tokenDrops.Count);
					foreach (KeyValuePair<int, int> c in tokenDrops) {
						_stream.Write(c.Key);
						_stream.Write(c.Value);
					}

					_stream.Write(takenReward);
				}

				/// <summary>
				/// Clears tokenDrops, then reads pairs, so a reused entry does not keep stale
				/// sectors. Within each Add, the sector is read before the amount.
				/// </summary>
				public void Deserialize(DataStream _stream) {
					int version = _stream.ReadInt();
					if (version == 1) {
						tokenDrops.Clear();
						int numTokens = _stream.ReadInt();
						for (int i = 0; i < numTokens; i++) {
							tokenDrops.Add(_stream.ReadInt(), _stream.ReadInt());
						}
						takenReward = _stream.ReadInt();
					}
				}
			}

			Dictionary<string, EventEntry> eventData = new Dictionary<string, EventEntry>();

			/// <summary>
			/// Despite its name, this adds _amount to the stored drop for that sector, creating the
			/// event entry and the sector entry on first use.
			/// </summary>
			public void SetEventBossDrop(string _eventId, int _sector, int _amount) {
				if (!eventData.ContainsKey(_eventId))
					eventData.Add(_eventId, new EventEntry());

				if (eventData[_eventId].tokenDrops.ContainsKey(_sector))
					eventData[_eventId].tokenDrops[_sector] += _amount;
				else
					eventData[_eventId].tokenDrops.Add(_sector, _amount);
			}

			/// <summary>
			/// Drop amount for one sector. It is 0 if the event or the sector is unknown.
			/// </summary>
			public int GetEventBossDrop(string _eventId, int _sector) {
				if (eventData.ContainsKey(_eventId) && eventData[_eventId].tokenDrops.ContainsKey(_sector))
					return eventData[_eventId].tokenDrops[_sector];
				return 0;
			}

			/// <summary>
			/// Total drops for the event across all sectors. For example, drops {3: 2, 5: 4} give
			/// 6, while the per-sector overload for sector 5 gives 4.
			/// </summary>
			public int GetEventBossDrop(string _eventId) {
				int count = 0;
				if (eventData.ContainsKey(_eventId)) {
					foreach (KeyValuePair<int, int> c in eventData[_eventId].tokenDrops)
						count += c.Value;
				}
				return count;
			}

			/// <summary>
			/// Creates the event entry on first use, so the first call sets takenReward to 1.
			/// </summary>
			public void IncTakenReward(string _eventId) {
				if (!eventData.ContainsKey(_eventId))
					eventData.Add(_eventId, new EventEntry());

				eventData[_eventId].takenReward++;
			}

			public int GetTakenReward(string _eventId) {
				if (eventData.ContainsKey(_eventId))
					return eventData[_eventId].takenReward;
				return 0;
			}

			/// <summary>
			/// The entry count goes first, then each event id followed by that entry's own
			/// versioned block.
			/// </summary>
			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(eventData.Count);
				foreach (KeyValuePair<string, EventEntry> c in eventData) {
					_stream.Write(c.Key);
					c.Value.Serialize(_stream);
				}
			}

			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					eventData.Clear();
					int count = _stream.ReadInt();
					for (int i = 0; i < count; i++) {
						string eventId = _stream.ReadString();
						EventEntry entry = new EventEntry();
						entry.Deserialize(_stream);
						eventData.Add(eventId, entry);
					}
				}
			}

			public void FromJson(StatisticsJson.Events _json) {
				eventData = new Dictionary<string, EventEntry>(_json.EventData);
			}
		}

		/// <summary>
		/// Wheel-of-fortune state per wheel id.
		/// </summary>
		public class WheelOfFortune {
			Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

			/// <summary>
			/// Creates an empty entry for an unknown id, so even a read adds that id to what
			/// Serialize writes. The returned Entry is the stored object, so changes a caller makes
			/// to it persist.
			/// </summary>
			public Entry Get(string _id) {
				if (!entries.ContainsKey(_id)) {
					entries.Add(_id, new Entry());
				}

				return entries[_id];
			}

			public void Serialize(DataStream _stream) {
				_stream.Write(1);
				_stream.Write(entries.Count);

				foreach (KeyValuePair<string, Statistics.WheelOfFortune.Entry> entry in entries) {
					_stream.Write(entry.Key);
					entry.Value.Serialize(_stream);
				}
			}

			/// <summary>
			/// Entries are read through Entry.Deseriaize, the spelling that Entry declares.
			/// </summary>
			public void Deserialize(DataStream _stream) {
				int version = _stream.ReadInt();
				if (version == 1) {
					int entryCount = _stream.ReadInt();
					entries.Clear();
					for (int i = 0; i < entryCount; i++) {
						string id = _stream.ReadString();
						Entry entry = new Entry();
						entry.Deseriaize(_stream);
						entries.Add(id, entry);
					}
				}
			}

			/// <summary>
			/// Reads from the top-level StatisticsJson. Each item is a key/value pair with a
			/// Unix-second lastUsed and a draw count. entries.Add throws if the same key appears
			/// twice.
			/// </summary>
			public void FromJson(StatisticsJson _json) {
				entries.Clear();
				foreach (StatisticsJson.WheelOfFortune.EntryList kv in _json.wheelOfFortune) {
					String key = kv.k;
					Entry value = new Entry();
					value.lastUsed = new DateTime(1970, 1, 1).AddSeconds(kv.v.lastUsed);
					value.draws = kv.v.draws;

					entries.Add(key, value);
				}
			}

			/// <summary>
			/// One wheel's state: when it was last used and how many draws were made.
			/// </summary>
			[Serializable]
			public class Entry {
				public DateTime lastUsed = new DateTime();
				public int draws = 0;

				/// <summary>
				/// Versioned like the other sections, so Entry can add fields later without
				/// breaking old saves.
				/// </summary>
				public void Serialize(DataStream _stream) {
					_stream.Write(1);

					_stream.Write(this.lastUsed);
					_stream.Write(this.draws);
				}

				public void Deseriaize(DataStream _stream) {
					int version = _stream.ReadInt();
					if (version == 1) {
						this.lastUsed = _stream.ReadDateTime();
						this.draws = _stream.ReadInt();
					}
				}
			}
		}
	}
}
