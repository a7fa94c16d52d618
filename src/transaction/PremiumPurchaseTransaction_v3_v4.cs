/*
 * Records an in-app premium purchase as a transaction that can be written to a binary DataStream
 * and to JSON, checked against the store receipt, and applied to a TransactionDB by granting its
 * rewards. Two classes are defined. The v3 form grants crystals, dark matter, consumable items and
 * a permanent premium boost. The v4 form adds energy amounts, a local time and extra tracking. A
 * caller builds an instance with store, product and receipt data, fills the rewards through the
 * Add and Set methods, and then CheckPreConditions and Apply each validate the receipt again
 * through Unity IAP's CrossPlatformValidator. For each version, Serialize and Deserialize must
 * keep the same fields in the same order, and so must ToJson and fromJson.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing.Security;
using aldetor.transaction.db;
using aldetor.config;
using aldetor.util;
using static aldetor.WalletManager;

namespace aldetor.transaction {

	// ************************************************************
	// ************************************************************
	// v3 ************************************************************
	// ************************************************************

	public class PremiumPurchaseTransaction_v3 : TransactionV1 {

		// ************************************************************
		// ***** Local classes
		// ************************************************************

		/// <summary>The AppStore ID to track which store the purchase took place.</summary>
		public enum AppStoreId {
			/// <summary>
			/// Values are cast to int when stored, so the member order fixes the stored numbers
			/// (Editor 0, iTunes 1, GooglePlay 2), and reordering changes how saved transactions
			/// read back.
			/// </summary>
			Editor,
			iTunes,
			GooglePlay
		}


		/// <summary>
		/// Returned by the receipt validators. Only OK lets Apply grant rewards, while
		/// CheckPreConditions treats Duplicate like OK and rejects only Failed.
		/// </summary>
		public enum ValidationResult {
			OK,
			Failed,
			Duplicate
		}



		// ************************************************************
		// ***** Local classes
		// ************************************************************

		public class Receipt {
			/// <summary>
			/// trackPurchase parses the receipt string into this shape with JsonUtility, and
			/// Payload holds a nested JSON string that is parsed a second time.
			/// </summary>
			public string Store;
			public string TransactionID;
			public string Payload;

			public Receipt() {
				Store = TransactionID = Payload = string.Empty;
			}

			public Receipt(string store, string transactionID, string payload) {
				Store = store;
				TransactionID = transactionID;
				Payload = payload;
			}
		}


		/// <summary>
		/// Parse target for the Payload field of Receipt, holding the store's purchase JSON and its
		/// signature as separate strings.
		/// </summary>
		public class PayloadAndroid {
			public string json;
			public string signature;

			public PayloadAndroid() {
				json = signature = string.Empty;
			}

			public PayloadAndroid(string _json, string _signature) {
				json = _json;
				signature = _signature;
			}
		}


		// ************************************************************
		// ***** Local variables
		// ************************************************************

		private AppStoreId storeId;								
		/// <summary>
		/// pid is the product ID used in shop statistics and tracking. storePid may be replaced in
		/// CheckPreConditions by the product ID read from a validated Google receipt.
		/// </summary>
		private string pid;
		private string storePid;
		private string transactionId;
		/// <summary>
		/// Raw receipt string, handed both to CrossPlatformValidator and to trackPurchase.
		/// </summary>
		private string receipt;
		private double crystals;
		private double darkMatter;
		/// <summary>
		/// Consumable rewards keyed by type. AddItenm sums repeated calls, so adding 2 and then 3
		/// of one type stores 5.
		/// </summary>
		private Dictionary<ConsumableItemType, int> items = new Dictionary<ConsumableItemType, int>();
		private PermanentPremiumBoostType premiumBoost;
		/// <summary>
		/// Set only from JSON in fromJson; neither Serialize nor ToJson writes it.
		/// </summary>
		private string serverState;
		private string trackingCurrency;
		/// <summary>
		/// Price in hundredths of the currency unit, divided by 100 when tracked, so 499 is
		/// reported as 4.99.
		/// </summary>
		private int trackingPrice;


		// ************************************************************
		// ***** Constructor
		// ************************************************************

		/// <summary>For deserialization.</summary>
		public PremiumPurchaseTransaction_v3() {
		}


		/// <summary>
		/// Rewards start at zero, empty and the default boost value, and are filled afterwards
		/// through the Add and Set methods.
		/// </summary>
		public PremiumPurchaseTransaction_v3(AppStoreId _storeId, string _pid, string _storePid, string _transactionId, string _receipt) {
			storeId = _storeId;
			pid = _pid;
			storePid = _storePid;
			transactionId = _transactionId;
			receipt = _receipt;
		}


		// ************************************************************
		// ***** Info methods
		// ************************************************************

		public void AddCrystals( double _crystals ) {
			crystals += _crystals;
		}


		public void AddDarkMatter( double _darkMatter ) {
			darkMatter += _darkMatter;
		}


		public void AddItenm( ConsumableItemType _type, int _count ) {
			if (items.ContainsKey(_type)) {
				items[_type] += _count;
			} else {
				items.Add(_type, _count);
			}
		}


		public void SetPremiumBoost( PermanentPremiumBoostType _type ) {
			premiumBoost = _type;
		}


		public void SetCurrency( string _currency, int _amount ) {
			trackingCurrency = _currency;
			trackingPrice = _amount;
		}
		

		// ************************************************************
		// ***** Properties
		// ************************************************************

		public override int DBIncrement {
			get { return 1; }
		}


		// ************************************************************
		// ***** Methods
		// ************************************************************

		public override void Serialize( DataStream _stream ) {
			// Base fields go first, and the order below must mirror Deserialize exactly, because
			// the stream carries no field names.
			base.Serialize(_stream);

			// Store data
			_stream.Write((int)storeId);
			_stream.Write(pid);
			_stream.Write(storePid);
			_stream.Write(transactionId);
			_stream.Write(crystals);
			_stream.Write(darkMatter);
			// Items are written as a count followed by key and value pairs, both as ints.
			_stream.Write(items.Count);
			foreach (KeyValuePair<ConsumableItemType, int> kvp in items) {
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}
			_stream.Write((int)premiumBoost);
			_stream.Write(receipt);
			_stream.Write(trackingCurrency);
			_stream.Write(trackingPrice);
		}


		public override void Deserialize( DataStream _stream ) {
			base.Deserialize(_stream);

			// Load data
			storeId = (AppStoreId)_stream.ReadInt();
			pid = _stream.ReadString();
			storePid = _stream.ReadString();
			transactionId = _stream.ReadString();
			crystals = _stream.ReadDouble();
			darkMatter = _stream.ReadDouble();
			int carriersAmount = _stream.ReadInt();
			items.Clear();
			for (int i = 0; i < carriersAmount; ++i) {
				// C# evaluates arguments left to right, so the key int is read before the value
				// int. A repeated key in the stream makes Dictionary.Add throw.
				items.Add((ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
			}
			premiumBoost = (PermanentPremiumBoostType)_stream.ReadInt();
			receipt = _stream.ReadString();
			trackingCurrency = _stream.ReadString();
			trackingPrice = _stream.ReadInt();
		}


		public override string ToJson() {
			// Builds a flat object with short field names. Items become a list of jsonData pairs
			// because JsonUtility cannot serialize a Dictionary.
			json jsonObj = new json(this);
			jsonObj.sid = (int)this.storeId;
			jsonObj.pid = this.pid;
			jsonObj.spid = 	this.storePid;
			jsonObj.tid = this.transactionId;
			jsonObj.cr = this.crystals;
			jsonObj.dm = this.darkMatter;
			foreach (KeyValuePair<ConsumableItemType, int> item in items) {
				jsonData d = new jsonData();
				d.it = (int)item.Key;
				d.co = item.Value;
				jsonObj.it.Add(d);
			}
			jsonObj.pb = (int)premiumBoost;
			jsonObj.re = this.receipt;
			// new DateTime(long) reads Timestamp as ticks, and the difference to 1970-01-01 gives
			// Unix seconds; a timestamp at 1970-01-02 00:00 gives 86400. The int cast drops
			// fractional seconds.
			jsonObj.time = (int)(new DateTime(Timestamp) - new DateTime(1970,1,1)).TotalSeconds;
			jsonObj.tc = trackingCurrency;
			jsonObj.tp = trackingPrice;

			return JsonUtility.ToJson(jsonObj);
		}


		public override void fromJson(string _json) {
			json jsonObj = JsonUtility.FromJson<json>(_json);
			// Hands the parsed object to the fromJson overload that takes it, then sets this
			// class's own fields. The time value written by ToJson is not read back.
			fromJson(jsonObj);
			storeId = (AppStoreId)jsonObj.sid;
			pid = jsonObj.pid;
			storePid = jsonObj.spid;
			transactionId = jsonObj.tid;
			crystals = jsonObj.cr;
			darkMatter = jsonObj.dm;
			// Clearing first keeps a reused instance from mixing old and new items. A repeated
			// item type in the JSON list makes Add throw.
			items.Clear();
			foreach (jsonData d in jsonObj.it) {
				items.Add((ConsumableItemType)d.it, d.co);
			}
			premiumBoost = (PermanentPremiumBoostType)jsonObj.pb;
			receipt = jsonObj.re;
			trackingCurrency = jsonObj.tc;
			trackingPrice = jsonObj.tp;
			serverState = jsonObj.serverState;
		}


		/// <summary>
		/// Purchases are never combined, so each stays a transaction of its own and Merge has
		/// nothing to do.
		/// </summary>
		public override bool CanBeMerged( TransactionV1 _other ) {
			return false;
		}


		public override void Merge( TransactionV1 _other ) {
			
		}



		/// <summary>
		/// Validates the receipt with both store tangles and the app identifier. An
		/// IAPSecurityException is swallowed and leaves result null, which ends as Failed.
		/// </summary>
		private ValidationResult validateGoogleReceipt(out string _pid) {
			_pid = null;

			CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			IPurchaseReceipt[] result = null;
			try {
				result = validator.Validate(receipt);
			} catch (IAPSecurityException) {
			}
			if (result != null) {
				foreach (IPurchaseReceipt productReceipt in result) {
					// Determine the store-specific properties for each kind of receipt.
					if(Application.platform == RuntimePlatform.Android) {
						GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
						if(null != google) {
							// The product ID is set before the package check, so a caller can get
							// a non-null _pid together with Failed.
							_pid = google.productID;
							if (google.packageName != Application.identifier) {
								Debug.Log("IAP Receipt with wrong package: " + google.packageName);
								return ValidationResult.Failed;
							}
							// The duplicate check looks at the shop statistics of
							// TransactionDBManager.Instance, not at a database passed in by the
							// caller.
							if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(google.transactionID)) {
								Debug.Log("IAP Receipt is duplicate");
								return ValidationResult.Duplicate;
							}
							// The first Google Play receipt in the result decides the outcome, and
							// later receipts are not examined.
							return ValidationResult.OK;
						}
					}
				}
			}

			return ValidationResult.Failed;
		}
		
		
		/// <summary>
		/// Apple counterpart of the Google check. It only runs on iPhone, has no package-name
		/// check, and otherwise uses the same duplicate lookup and the same three results.
		/// </summary>
		private ValidationResult validateAppleReceipt(out string _pid) {
			_pid = null;

			CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			IPurchaseReceipt[] result = null;
			try {
				result = validator.Validate(receipt);
			} catch (IAPSecurityException) {
			}
			if (result != null) {
				foreach (IPurchaseReceipt productReceipt in result) {
					// Determine the store-specific properties for each kind of receipt.
                    if(Application.platform == RuntimePlatform.IPhonePlayer) {
                        AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
						if(null != apple) {
                            _pid = apple.productID;
							if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(apple.transactionID)) {
								Debug.Log("IAP Receipt is duplicate");
								return ValidationResult.Duplicate;
							}
							return ValidationResult.OK;
						}
					}
				}
			}

			return ValidationResult.Failed;
		}		


		public override bool CheckPreConditions(TransactionDB _db) {
			string pidFromStore = null;
			// Only the Google validator is used here. Failed rejects the transaction, while
			// Duplicate and OK both pass.
			ValidationResult result = validateGoogleReceipt(out pidFromStore);
			if (result == ValidationResult.Failed) {
				return false;
			} else {
				// null only if PID is the same
				if (pidFromStore != null) {
					// When the receipt yields a product ID, it replaces storePid, so the stored
					// store product ID matches the receipt.
					storePid = pidFromStore;
				}
				return true;
			}
		}


		/// <summary>
		/// Parses the receipt envelope and then its Payload into PayloadAndroid. It reports the
		/// price, converted from hundredths, together with the currency and pid to FacebookManager.
		/// </summary>
		private void trackPurchase(string _receipt, string _currency, int _amount) {

			Receipt parsedReceipt = JsonUtility.FromJson<Receipt>(_receipt);
			PayloadAndroid android = JsonUtility.FromJson<PayloadAndroid>(parsedReceipt.Payload);

			FacebookManager.Instance.TrackPurchase(_amount / 100.0f, _currency, pid, false);
		}


		public override void Apply(TransactionDB _db, bool _reApply) {

			// Validation runs again when the transaction is applied, so rewards are granted only
			// for OK, and a Duplicate or Failed result grants nothing.
			bool ok = true;
			string pidFromStore = null;
			ok = validateGoogleReceipt(out pidFromStore) == ValidationResult.OK;

			if (ok) {
				// Stores the purchase time, the product ID and the transaction ID given at
				// construction in the shop statistics.
				_db.Statistics.shop.AddPremiumPackage(new DateTime(Timestamp), pid, transactionId);

				// Crystals and dark matter are added only when positive, while every item entry is
				// passed on whatever its count.
				if (crystals > 0) {
					_db.Inventory.Currencies.Crystals += crystals;
				}
				foreach (KeyValuePair<ConsumableItemType, int> kvp in items) {
					_db.Inventory.Consumables.AddItemToInventory(kvp.Key, kvp.Value);
				}
				if (darkMatter > 0) {
					_db.Inventory.Currencies.DarkMatter += darkMatter;
				}
				// The boost is set, not added, so one transaction applies at most one permanent
				// premium boost.
				if (premiumBoost != PermanentPremiumBoostType.None) {
					_db.ShipData.boosts.SetPremiumBoost(premiumBoost);
				}

				// Purchase tracking runs whether or not this is a re-apply.
				trackPurchase(receipt, trackingCurrency, trackingPrice);
			}
		}


		public override void Draw() {

		}
		

		// ************************************************************
		// ***** subclasses
		// ************************************************************

		[Serializable]
		public class jsonData {
			/// <summary>
			/// it holds an enum value cast to int, and co holds its count.
			/// </summary>
			public int it;
			public int co;
		}


		[Serializable]
		public new class json : TransactionV1Json {
			public int sid;
			public string pid;
			public string spid;
			public string tid;
			public string re;
			public double cr;
			public double dm;
			public List<jsonData> it = new List<jsonData>();
			public int pb;
			/// <summary>
			/// Unix seconds derived from the base Timestamp; only ToJson writes it.
			/// </summary>
			public int time;
			public string serverState = "<UNKNOWN>";
			public string tc;
			public int tp;

			public json(TransactionV1 _transaction) : base(_transaction) {
			}

		}		

	}	// class







	// ************************************************************
	// ************************************************************
	// v4 ************************************************************
	// ************************************************************

	public class PremiumPurchaseTransaction_v4 : TransactionV1 {

		// ************************************************************
		// ***** Local classes
		// ************************************************************

		/// <summary>The AppStore ID to track which store the purchase took place.</summary>
		public enum AppStoreId {
			/// <summary>
			/// Same numeric mapping as the v3 enum, stored as ints.
			/// </summary>
			Editor,
			iTunes,
			GooglePlay
		}


		public enum ValidationResult {
			OK,
			Failed,
			Duplicate
		}



		// ************************************************************
		// ***** Local classes
		// ************************************************************

		public class Receipt {
			public string Store;
			public string TransactionID;
			public string Payload;

			public Receipt() {
				Store = TransactionID = Payload = string.Empty;
			}

			public Receipt(string store, string transactionID, string payload) {
				Store = store;
				TransactionID = transactionID;
				Payload = payload;
			}
		}


		public class PayloadAndroid {
			public string json;
			public string signature;

			public PayloadAndroid() {
				json = signature = string.Empty;
			}

			public PayloadAndroid(string _json, string _signature) {
				json = _json;
				signature = _signature;
			}
		}


		// ************************************************************
		// ***** Local variables
		// ************************************************************

		private AppStoreId storeId;								
		private string pid;
		private string storePid;
		private string transactionId;
		private string receipt;
		private double crystals;
		private double darkMatter;
		private Dictionary<ConsumableItemType, int> items = new Dictionary<ConsumableItemType, int>();
		/// <summary>
		/// Energy rewards keyed by type. Unlike items, AddEnergy overwrites an existing amount, so
		/// setting 5 and then 3 for one type stores 3.
		/// </summary>
		private Dictionary<InventoryEnergy.EnergyTypes, int> energy = new Dictionary<InventoryEnergy.EnergyTypes, int>();
		/// <summary>
		/// Client time given to the constructor. It is stored in both the binary and JSON forms and
		/// passed to each energy grant in Apply.
		/// </summary>
		private DateTime localTime;
		private PermanentPremiumBoostType premiumBoost;
		private string serverState;
		private string trackingCurrency;
		private int trackingPrice;


		// ************************************************************
		// ***** Constructor
		// ************************************************************

		/// <summary>For deserialization.</summary>
		public PremiumPurchaseTransaction_v4() {
		}


		public PremiumPurchaseTransaction_v4(AppStoreId _storeId, string _pid, string _storePid, string _transactionId, string _receipt, DateTime _localTime) {
			storeId = _storeId;
			pid = _pid;
			storePid = _storePid;
			transactionId = _transactionId;
			receipt = _receipt;
			localTime = _localTime;
		}


		// ************************************************************
		// ***** Info methods
		// ************************************************************

		public void AddCrystals( double _crystals ) {
			crystals += _crystals;
		}


		public void AddDarkMatter( double _darkMatter ) {
			darkMatter += _darkMatter;
		}


		public void AddItenm( ConsumableItemType _type, int _count ) {
			if (items.ContainsKey(_type)) {
				items[_type] += _count;
			} else {
				items.Add(_type, _count);
			}
		}


		public void AddEnergy( InventoryEnergy.EnergyTypes _type, int _amount ) {
			if( energy.ContainsKey( _type ) ) {
				energy[_type] = _amount;
			} else {
				energy.Add( _type, _amount );
			}
		}


		public void SetPremiumBoost( PermanentPremiumBoostType _type ) {
			premiumBoost = _type;
		}


		public void SetCurrency( string _currency, int _amount ) {
			trackingCurrency = _currency;
			trackingPrice = _amount;
		}
		

		// ************************************************************
		// ***** Properties
		// ************************************************************

		public override int DBIncrement {
			get { return 1; }
		}


		// ************************************************************
		// ***** Methods
		// ************************************************************

		public override void Serialize( DataStream _stream ) {
			base.Serialize(_stream);

			// Store data
			_stream.Write((int)storeId);
			_stream.Write(pid);
			_stream.Write(storePid);
			_stream.Write(transactionId);
			_stream.Write(crystals);
			_stream.Write(darkMatter);
			_stream.Write(items.Count);
			foreach (KeyValuePair<ConsumableItemType, int> kvp in items) {
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}
			// Energy follows the items as another count plus int pairs, then the local time. This
			// layout differs from v3, so neither version can read the other's streams.
			_stream.Write(energy.Count);
			foreach (KeyValuePair<InventoryEnergy.EnergyTypes, int> kvp in energy) {
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}
			_stream.Write(localTime);
			_stream.Write((int)premiumBoost);
			_stream.Write(receipt);
			_stream.Write(trackingCurrency);
			_stream.Write(trackingPrice);
		}


		public override void Deserialize( DataStream _stream ) {
			base.Deserialize(_stream);

			// Load data
			storeId = (AppStoreId)_stream.ReadInt();
			pid = _stream.ReadString();
			storePid = _stream.ReadString();
			transactionId = _stream.ReadString();
			crystals = _stream.ReadDouble();
			darkMatter = _stream.ReadDouble();
			int itemsAmount = _stream.ReadInt();
			items.Clear();
			for (int i = 0; i < itemsAmount; ++i) {
				items.Add((ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
			}
			int energyAmount = _stream.ReadInt();
			energy.Clear();
			for( int i = 0; i < energyAmount; i++ ) {
				// Key is read before value, as for items; a repeated energy type in the stream
				// makes Add throw.
				energy.Add( (InventoryEnergy.EnergyTypes)_stream.ReadInt(), _stream.ReadInt() );
			}
			localTime = _stream.ReadDateTime();
			premiumBoost = (PermanentPremiumBoostType)_stream.ReadInt();
			receipt = _stream.ReadString();
			trackingCurrency = _stream.ReadString();
			trackingPrice = _stream.ReadInt();
		}


		public override string ToJson() {
			json jsonObj = new json(this);
			jsonObj.sid = (int)this.storeId;
			jsonObj.pid = this.pid;
			jsonObj.spid = 	this.storePid;
			jsonObj.tid = this.transactionId;
			jsonObj.cr = this.crystals;
			jsonObj.dm = this.darkMatter;
			foreach (KeyValuePair<ConsumableItemType, int> item in items) {
				jsonData d = new jsonData();
				d.it = (int)item.Key;
				d.co = item.Value;
				jsonObj.it.Add(d);
			}
			// Energy reuses jsonData in a separate en list, with it holding the energy type and co
			// the amount.
			foreach( KeyValuePair< InventoryEnergy.EnergyTypes, int> ener in energy ) {
				jsonData e = new jsonData();
				e.it = (int)ener.Key;
				e.co = ener.Value;
				jsonObj.en.Add( e );
			}
			// etime and time both go through the ToUnixtime extension. fromJson turns etime back
			// with FromUnixtime but does not read time.
			jsonObj.etime = localTime.ToUnixtime();
			jsonObj.pb = (int)premiumBoost;
			jsonObj.re = this.receipt;
			jsonObj.time = new DateTime(Timestamp).ToUnixtime();
			jsonObj.tc = trackingCurrency;
			jsonObj.tp = trackingPrice;

			return JsonUtility.ToJson(jsonObj);
		}


		public override void fromJson(string _json) {
			json jsonObj = JsonUtility.FromJson<json>(_json);
			fromJson(jsonObj);
			storeId = (AppStoreId)jsonObj.sid;
			pid = jsonObj.pid;
			storePid = jsonObj.spid;
			transactionId = jsonObj.tid;
			crystals = jsonObj.cr;
			darkMatter = jsonObj.dm;
			items.Clear();
			foreach (jsonData d in jsonObj.it) {
				items.Add((ConsumableItemType)d.it, d.co);
			}
			energy.Clear();
			// Cleared and refilled like items, so a reused instance keeps no stale energy entries.
			foreach( jsonData d in jsonObj.en ) {
				energy.Add( (InventoryEnergy.EnergyTypes)d.it, d.co );
			}
			localTime = jsonObj.etime.FromUnixtime();
			premiumBoost = (PermanentPremiumBoostType)jsonObj.pb;
			receipt = jsonObj.re;
			trackingCurrency = jsonObj.tc;
			trackingPrice = jsonObj.tp;
			serverState = jsonObj.serverState;
		}


		public override bool CanBeMerged( TransactionV1 _other ) {
			return false;
		}


		public override void Merge( TransactionV1 _other ) {
			
		}



		private ValidationResult validateGoogleReceipt(out string _pid) {
			_pid = null;

			// Same validation as in v3: Android only, the first Google Play receipt decides, a
			// wrong package name gives Failed, and a transaction ID already in the shop statistics
			// gives Duplicate.
			CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			IPurchaseReceipt[] result = null;
			try {
				result = validator.Validate(receipt);
			} catch (IAPSecurityException) {
			}
			if (result != null) {
				foreach (IPurchaseReceipt productReceipt in result) {
					// Determine the store-specific properties for each kind of receipt.
					if(Application.platform == RuntimePlatform.Android) {
						GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
						if(null != google) {
							_pid = google.productID;
							if (google.packageName != Application.identifier) {
								Debug.Log("IAP Receipt with wrong package: " + google.packageName);
								return ValidationResult.Failed;
							}
							if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(google.transactionID)) {
								Debug.Log("IAP Receipt is duplicate");
								return ValidationResult.Duplicate;
							}
							return ValidationResult.OK;
						}
					}
				}
			}

			return ValidationResult.Failed;
		}
		
		
		private ValidationResult validateAppleReceipt(out string _pid) {
			_pid = null;

			// Same iPhone-only Apple check as in v3, with no package-name test.
			CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			IPurchaseReceipt[] result = null;
			try {
				result = validator.Validate(receipt);
			} catch (IAPSecurityException) {
			}
			if (result != null) {
				foreach (IPurchaseReceipt productReceipt in result) {
					// Determine the store-specific properties for each kind of receipt.
                    if(Application.platform == RuntimePlatform.IPhonePlayer) {
                        AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
						if(null != apple) {
                            _pid = apple.productID;
							if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(apple.transactionID)) {
								Debug.Log("IAP Receipt is duplicate");
								return ValidationResult.Duplicate;
							}
							return ValidationResult.OK;
						}
					}
				}
			}

			return ValidationResult.Failed;
		}		


		public override bool CheckPreConditions(TransactionDB _db) {
			string idFromStore = null;
			// Same rule as in v3: only Failed rejects, and a product ID from the receipt
			// overwrites storePid.
			ValidationResult result = validateGoogleReceipt(out idFromStore);
			if (result == ValidationResult.Failed) {
				return false;
			} else {
				// null only if PID is the same
				if (idFromStore != null) {
					storePid = idFromStore;
				}
				return true;
			}
		}


		private void trackPurchase(string _receipt, string _currency, int _amount) {

			Receipt parsedReceipt = JsonUtility.FromJson<Receipt>(_receipt);
			PayloadAndroid android = JsonUtility.FromJson<PayloadAndroid>(parsedReceipt.Payload);
			// Calls a static Java method through AndroidJavaClass, which needs the Android
			// runtime. The invariant culture formats 499 as "4.99" with a dot in every locale, and
			// the payload's json and signature are passed along with it.
			AndroidJavaClass xC = new AndroidJavaClass("com.aldetorgames.branchsupport.AppLovinTracking");
			xC.CallStatic("TrackPurchase", (_amount / 100.0f).ToString(System.Globalization.CultureInfo.InvariantCulture), _currency, android.json, android.signature);

			FacebookManager.Instance.TrackPurchase(_amount / 100.0f, _currency, pid, false);
		}


		public override void Apply(TransactionDB _db, bool _reApply) {

			bool ok = true;
			string pidFromStore = null;
			// Rewards are granted only when the Google receipt validates as OK at this moment.
			ok = validateGoogleReceipt(out pidFromStore) == ValidationResult.OK;

			if (ok) {
				_db.Statistics.shop.AddPremiumPackage(new DateTime(Timestamp), pid, transactionId);

				if (crystals > 0) {
					_db.Inventory.Currencies.Crystals += crystals;
					// Reward tracking is skipped on re-apply, so replaying stored transactions
					// does not report the same crystals or items twice.
					if (!_reApply) {
						aldetor.tracking.TrackingUtility.TrackCrystalsGiven("IAP", crystals);
					}
				}
				foreach (KeyValuePair<ConsumableItemType, int> kvp in items) {
					_db.Inventory.Consumables.AddItemToInventory(kvp.Key, kvp.Value);
					if (!_reApply) {
						aldetor.tracking.TrackingUtility.TrackItemGiven("IAP", kvp.Key, kvp.Value);
					}
				}
				// fill energy amount
				foreach( KeyValuePair< InventoryEnergy.EnergyTypes, int> kvp in energy ) {
					// Each energy amount is added with the stored localTime rather than the
					// current time.
					_db.Inventory.energy.AddEnergy( kvp.Key, kvp.Value, localTime );
				}
				if (darkMatter > 0) {
					_db.Inventory.Currencies.DarkMatter += darkMatter;
				}
				if (premiumBoost != PermanentPremiumBoostType.None) {
					_db.ShipData.boosts.SetPremiumBoost(premiumBoost);
				}

				// Purchase tracking, including the Java call, also runs on re-apply.
				trackPurchase(receipt, trackingCurrency, trackingPrice);
			}
		}


		public override void Draw() {

		}
		

		// ************************************************************
		// ***** subclasses
		// ************************************************************

		[Serializable]
		public class jsonData {
			public int it;
			public int co;
		}


		[Serializable]
		public new class json : TransactionV1Json {
			public int sid;
			public string pid;
			public string spid;
			public string tid;
			public string re;
			public double cr;
			public double dm;
			public List<jsonData> it = new List<jsonData>();
			/// <summary>
			/// en holds the energy entries, and etime holds the local time in the form ToUnixtime
			/// produces.
			/// </summary>
			public List<jsonData> en = new List<jsonData>();
			public int pb;
			public int time;
			public int etime;
			public string serverState = "<UNKNOWN>";
			public string tc;
			public int tp;

			public json(TransactionV1 _transaction) : base(_transaction) {
			}

		}		

	}	// class
}
