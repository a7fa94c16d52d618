using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using aldetor.config;
using aldetor.tracking;
using aldetor.debug;
using aldetor.transaction.db;
using aldetor.util;
using UnityEngine.Purchasing.Security;

#if UNITY_EDITOR || UNITY_WEBGL
using UnityEngine.Purchasing.Models;
using Stores;
#endif

#if UNITY_IOS
using UnityEngine.Purchasing.MiniJSON;
#endif

namespace aldetor.transaction
{
	public class PremiumPurchaseTransaction_v5 : TransactionV1
    {
	    public enum AppStoreId
	    {
		    Editor 		= 0,
		    iTunes 		= 1,
		    GooglePlay 	= 2,
	    }
        
        
	    public class Receipt
	    {
		    public string Store;
		    public string TransactionID;
		    public string Payload;
			
		    public Receipt()
		    {
			    this.Store = this.TransactionID = this.Payload = string.Empty;
		    }
			
		    public Receipt(string store, string transactionID, string payload)
		    {
			    this.Store = store;
			    this.TransactionID = transactionID;
			    this.Payload = payload;
		    }
	    }
        
        
	    public class PayloadAndroid
	    {
		    public string json;
		    public string signature;
			
		    public PayloadAndroid()
		    {
			    this.json = this.signature = string.Empty;
		    }
			
		    public PayloadAndroid(string _json, string _signature)
		    {
			    this.json = _json;
			    this.signature = _signature;
		    }
	    }
	    
       
        private AppStoreId storeId;
        private string pid;
        private string storePid;
		private string transactionId;
		private string receipt;
        private double crystals;
        private double darkMatter;
        private DateTime localTime;
        private PermanentPremiumBoostType premiumBoost;

        private Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();
        private Dictionary<InventoryEnergy.EnergyTypes, int> energy = new Dictionary<InventoryEnergy.EnergyTypes, int>();
        private Dictionary<string, int> fragments = new Dictionary<string, int>();

        private string serverState;
        private string trackingCurrency;
        private int trackingPrice;
        
        public enum ValidationResult {
            OK,
            Failed,
            Duplicate
        }
        
        [System.Serializable]
        public class jsonData {
            public int it;
            public int co;
        }

        [System.Serializable]
        public new class json : TransactionV1Json
        {
            public int sid;
            public string pid;
            public string spid;
            public string tid;
            public string re;
            public double cr;
            public double dm;
            public int pb;
            public int time;
            public int etime;
            public string tc;
            public int tp;

            public List<jsonData> it = new List<jsonData>();
            public List<jsonData> en = new List<jsonData>();
            public List<jsonStringInt> fr = new List<jsonStringInt>();

            public string serverState = "<UNKNOWN>";

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }


        public PremiumPurchaseTransaction_v5() { }

        public PremiumPurchaseTransaction_v5(AppStoreId _storeId, string _pid, string _storePid, string _transactionId, string _receipt, DateTime _localTime)
        {
            storeId = _storeId;
            pid = _pid;
            storePid = _storePid;
            transactionId = _transactionId;
            receipt = _receipt;
            localTime = _localTime;
        }

        public void AddCrystals(double _crystals)
        {
            crystals += _crystals;
        }

        public void AddDarkMatter(double _darkMatter)
        {
            darkMatter += _darkMatter;
        }

        public void AddItenm(WalletManager.ConsumableItemType _type, int _count)
        {
            if (items.ContainsKey(_type))
            {
                items[_type] += _count;
            }
            else
            {
                items.Add(_type, _count);
            }
        }

        public void AddEnergy(InventoryEnergy.EnergyTypes _type, int _amount)
        {
            if (energy.ContainsKey(_type))
            {
                energy[_type] += _amount;
            }
            else
            {
                energy.Add(_type, _amount);
            }
        }

        public void AddFragments(string _id, int _amount)
        {
            if (fragments.ContainsKey(_id))
            {
                fragments[_id] += _amount;
            }
            else
            {
                fragments.Add(_id, _amount);
            }
        }

        public void SetPremiumBoost(PermanentPremiumBoostType _type)
        {
            premiumBoost = _type;
        }

        public void SetCurrency(string _currency, int _amount)
        {
            trackingCurrency = _currency;
            trackingPrice = _amount;
        }


        public override int DBIncrement { get { return 1; } }



        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write((int)storeId);
            _stream.Write(pid);
            _stream.Write(storePid);
            _stream.Write(transactionId);
            _stream.Write(crystals);
            _stream.Write(darkMatter);
            _stream.Write(items.Count);
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> kvp in items)
            {
                _stream.Write((int)kvp.Key);
                _stream.Write(kvp.Value);
            }
            _stream.Write(energy.Count);
            foreach(KeyValuePair<InventoryEnergy.EnergyTypes, int> kvp in energy)
            {
                _stream.Write((int)kvp.Key);
                _stream.Write(kvp.Value);
            }
            _stream.Write(fragments.Count);
            foreach(KeyValuePair<string, int> kvp in fragments)
            {
                _stream.Write(kvp.Key);
                _stream.Write(kvp.Value);
            }
            _stream.Write(localTime);
            _stream.Write((int)premiumBoost);
            _stream.Write(receipt);
            
            _stream.Write(trackingCurrency);
            _stream.Write(trackingPrice);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            storeId = (AppStoreId)_stream.ReadInt();
            pid = _stream.ReadString();
            storePid = _stream.ReadString();
            transactionId = _stream.ReadString();
            crystals = _stream.ReadDouble();
            darkMatter = _stream.ReadDouble();
            int _itemCount = _stream.ReadInt();
            items.Clear();
            for(int _itemIdx = 0; _itemIdx < _itemCount; ++_itemIdx)
            {
                items.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
            }
            int _energyCount = _stream.ReadInt();
            energy.Clear();
            for(int _energyIdx = 0; _energyIdx < _energyCount; ++_energyIdx)
            {
                energy.Add((InventoryEnergy.EnergyTypes)_stream.ReadInt(), _stream.ReadInt());
            }
            int _fragmentCount = _stream.ReadInt();
            fragments.Clear();
            for(int _fragmentIdx = 0; _fragmentIdx < _fragmentCount; ++_fragmentIdx)
            {
                fragments.Add(_stream.ReadString(), _stream.ReadInt());
            }
            localTime = _stream.ReadDateTime();
            premiumBoost = (PermanentPremiumBoostType)_stream.ReadInt();
            receipt = _stream.ReadString();

            trackingCurrency = _stream.ReadString();
            trackingPrice = _stream.ReadInt();
        }

        public override string ToJson()
        {
            json _json = new json(this);

            _json.sid = (int)storeId;
            _json.pid = pid;
            _json.spid = storePid;
            _json.tid = transactionId;
            _json.cr = crystals;
            _json.dm = darkMatter;
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in items)
            {
                jsonData _jsonData = new jsonData();
                _jsonData.it = (int)kvp.Key;
                _jsonData.co = kvp.Value;
                _json.it.Add(_jsonData);
            }
            foreach(KeyValuePair<InventoryEnergy.EnergyTypes, int> kvp in energy)
            {
                jsonData _jsonData = new jsonData();
                _jsonData.it = (int)kvp.Key;
                _jsonData.co = kvp.Value;
                _json.en.Add(_jsonData);
            }
            foreach(KeyValuePair<string, int> kvp in fragments)
            {
                jsonStringInt kvpJson = new jsonStringInt(kvp.Key, kvp.Value);
                _json.fr.Add(kvpJson);
            }
            _json.etime = DateTimeUtil.ToUnixtime(localTime);
            _json.pb = (int)premiumBoost;
            _json.re = receipt;
            _json.time = DateTimeUtil.ToUnixtime(new DateTime(Timestamp));

            _json.tc = trackingCurrency;
            _json.tp = trackingPrice;
            
            return JsonUtility.ToJson(_json);
        }

        public override void fromJson(string _json)
        {
            json _data = JsonUtility.FromJson<json>(_json);
            fromJson(_data);

            storeId = (AppStoreId)_data.sid;
            pid = _data.pid;
            storePid = _data.spid;
            transactionId = _data.tid;
            crystals = _data.cr;
            darkMatter = _data.dm;
            items.Clear();
            foreach(jsonData _jsonData in _data.it)
            {
                items.Add((WalletManager.ConsumableItemType)_jsonData.it, _jsonData.co);
            }
            energy.Clear();
            foreach(jsonData _jsonData in _data.en)
            {
                energy.Add((InventoryEnergy.EnergyTypes)_jsonData.it, _jsonData.co);
            }
            fragments.Clear();
            foreach(jsonStringInt kvpJson in _data.fr)
            {
                fragments.Add(kvpJson.k, kvpJson.v);
            }
            localTime = DateTimeUtil.FromUnixtime(_data.etime);
            premiumBoost = (PermanentPremiumBoostType)_data.pb;
            receipt = _data.re;

            trackingCurrency = _data.tc;
            trackingPrice = _data.tp;
            
            serverState = _data.serverState;
        }


        public override bool CanBeMerged(TransactionV1 _other)
        {
            return false;
        }


        public override void Merge(TransactionV1 _other)
        {
        }

        ValidationResult validateGoogleReceipt(out string _pid)
        {
            _pid = null;
            
            CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                AppleTangle.Data(),
                Application.identifier);
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                IPurchaseReceipt[] result = validator.Validate(receipt);
                foreach (var item in result)
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        GooglePlayReceipt gReceipt = item as GooglePlayReceipt;
                        if (gReceipt != null)
                        {
                            _pid = gReceipt.productID;
                            if (gReceipt.packageName != Application.identifier)
                            {
                                Debug.Log("IAP Receipt with wrong package: " + gReceipt.packageName);
                                return ValidationResult.Failed;
                            }

                            if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(gReceipt.transactionID))
                            {
                                Debug.Log("IAP Receipt is duplicate");
                                return ValidationResult.Duplicate;
                            }
                            
                            return ValidationResult.OK;
                        }
                    }
                }
            }
            catch (IAPSecurityException)
            {
            }
            return ValidationResult.Failed;
        }
        
        ValidationResult validateAppleReceipt(out string _pid)
        {
            _pid = null;
            
            CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                AppleTangle.Data(),
                Application.identifier);
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                IPurchaseReceipt[] result = validator.Validate(receipt);
                foreach (var item in result)
                {
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        AppleInAppPurchaseReceipt gReceipt = item as AppleInAppPurchaseReceipt;
                        if (gReceipt != null)
                        {
                            _pid = gReceipt.productID;

                            if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(gReceipt.transactionID))
                            {
                                Debug.Log("IAP Receipt is duplicate");
                                return ValidationResult.Duplicate;
                            }
                            
                            return ValidationResult.OK;
                        }
                    }
                }
            }
            catch (IAPSecurityException)
            {
            }
			
			return ValidationResult.Failed;
        }
        
        
        public override bool CheckPreConditions(TransactionDB _db)
        {
            string _newPid;

            ValidationResult validationResult = validateGoogleReceipt(out _newPid);
            if (validationResult == ValidationResult.Failed)
                return false;

            if (_newPid != null)
            {
                storePid = _newPid;
            }

            return true;
        }


        //-------------------------------------------------------------------------
        /// <summary>
		/// track purchase: AppLovin and Facebook revenue statistics
		/// </summary>
		//------------------------------------------------------------------------- 
		void trackPurchase(string _receipt, string _currency, int _amount)
		{
			// fetch from device receipt
			Receipt receipt = JsonUtility.FromJson<Receipt>(_receipt);
			PayloadAndroid payloadAndroid = JsonUtility.FromJson<PayloadAndroid>(receipt.Payload);
			
			float amount = ((float)(_amount)) / 100.0f;
			
			// AppLovin track purchase
            AndroidJavaClass jc = new AndroidJavaClass("com.aldetorgames.branchsupport.AppLovinTracking");
            jc.CallStatic( "TrackPurchase", amount.ToString(System.Globalization.CultureInfo.InvariantCulture), _currency, payloadAndroid.json, payloadAndroid.signature);


			// Facebook track purchase
			FacebookManager.Instance.TrackPurchase(((float)(_amount))/100, _currency, pid, false);

		}
		
        /// <summary>
		/// Apply
		/// </summary>
        public override void Apply(TransactionDB _db, bool _reApply)
        {
            bool _valid = true;
            string _newPid;
            
            _valid = validateGoogleReceipt(out _newPid) == ValidationResult.OK;

            if (_valid)
            {
                _db.Statistics.shop.AddPremiumPackage(new DateTime(Timestamp), pid, transactionId);

                if (crystals > 0)
                {
                    _db.Inventory.Currencies.Crystals += crystals;
                    if(!_reApply) TrackingUtility.TrackCrystalsGiven("IAP", crystals);
                }
                foreach(KeyValuePair<WalletManager.ConsumableItemType, int> kvp in items)
                {
                    _db.Inventory.Consumables.AddItemToInventory(kvp.Key, kvp.Value);
                    if(!_reApply) TrackingUtility.TrackItemGiven("IAP", kvp.Key, kvp.Value);
                }
                foreach(KeyValuePair<InventoryEnergy.EnergyTypes, int> kvp in energy)
                {
                    _db.Inventory.energy.AddEnergy(kvp.Key, kvp.Value, localTime);
                }
                foreach(KeyValuePair<string, int> kvp in fragments)
                {
                    _db.ShipData.fragments.Add(kvp.Key, kvp.Value);
                }
                if(darkMatter > 0)
                {
                    _db.Inventory.Currencies.DarkMatter += darkMatter;
                }
                if( premiumBoost != PermanentPremiumBoostType.None)
                {
                    _db.ShipData.boosts.SetPremiumBoost(premiumBoost);
                }

                trackPurchase(receipt, trackingCurrency, trackingPrice);
                
                
                if(!_reApply)
                {
                    //Track purchase event in appsflyer
                    Dictionary<string, string> eventValues = new Dictionary<string, string>();
                    eventValues.Add("af_currency", trackingCurrency);
                    string revenue = (trackingPrice / 100.0f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                    eventValues.Add("af_revenue", revenue);
                    eventValues.Add("af_quantity", "1");
                    AppsFlyer.trackRichEvent("af_purchase", eventValues);
                }
            }
        }

        public override void Draw() { }
    }
}
