/*
 * Records a real-money store purchase with its store receipt and the rewards it grants: crystals,
 * dark matter, consumables and an optional permanent premium boost. The Add... methods and
 * SetPremiumBoost build up the rewards after construction. CheckPreConditions and Apply each
 * validate the receipt through validateGoogleReceipt and compare its product id with storePid.
 * Only when validation returns OK does Apply add the rewards, record the package in the shop
 * statistics and pass the receipt to trackPurchase. Serialize/Deserialize and ToJson/fromJson
 * carry the same fields, while serverState comes only from JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing.Security;

using aldetor.tracking;
using aldetor.config;

namespace aldetor.transaction
{

public class PremiumPurchaseTransaction_v2 : TransactionV1
{
    /// <summary>
    /// Shape that trackPurchase parses the receipt string into; Payload holds a further JSON
    /// string. The default constructor makes all three fields empty strings rather than null.
    /// </summary>
    public class Receipt
    {
        public string Store;
        public string TransactionID;
        public string Payload;

        public Receipt() { Store = TransactionID = Payload = string.Empty; }

        public Receipt(string store, string transactionID, string payload)
        {
            Store = store;
            TransactionID = transactionID;
            Payload = payload;
        }
    }

    /// <summary>
    /// Shape of a Receipt's Payload string: a json string and its signature, both empty by default.
    /// </summary>
    public class PayloadAndroid
    {
        public string json;
        public string signature;

        public PayloadAndroid() { this.json = signature = string.Empty; }

        public PayloadAndroid(string _json, string _signature)
        {
            this.json = _json;
            signature = _signature;
        }
    }


    
    [Serializable]
    public class jsonData
    {
        public int it;
        public int co;
    }
    

    [Serializable]
    public class json : TransactionV1Json
    {
        public int sid;
        public string pid;
        public string spid;
        public string tid;
        public string re;
        public double cr;
        public double dm;
        /// <summary>
        /// pb holds premiumBoost as an int and time holds Unix seconds; the remaining fields mirror
        /// the serialized ones.
        /// </summary>
        public int pb;
        public int    time;

        public List<jsonData> it = new List<jsonData>();
        
        public string serverState = "<UNKNOWN>";

        public json(TransactionV1 _transaction) : base(_transaction) {}
    }


    public enum AppStoreId
    {
        Editor,
        iTunes,
        GooglePlay
    }

    public enum ValidationResult
    {
        OK,
        Failed,
        Duplicate
    }



    AppStoreId storeId;
    string pid;
    string storePid;
    string transactionId;
    string receipt;
    
    double crystals;
    double darkMatter;

    /// <summary>
    /// PermanentPremiumBoostType.None means no boost, and Apply then leaves the ship boosts
    /// unchanged.
    /// </summary>
    PermanentPremiumBoostType premiumBoost;
    
    string serverState;

    Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();


    public PremiumPurchaseTransaction_v2() {}
    public PremiumPurchaseTransaction_v2(AppStoreId _storeId, string _pid, string _storePid, string _transactionId, string _receipt)
    {
        this.storeId = _storeId;
        this.pid = _pid;
        this.storePid = _storePid;
        this.transactionId = _transactionId;
        this.receipt = _receipt;
    }


    public void AddCrystals(double _crystals)
    {
        this.crystals += _crystals;
    }

    public void AddDarkMatter(double _darkMatter)
    {
        this.darkMatter += _darkMatter;
    }


    /// <summary>
    /// Counts for a repeated type add up: adding 2 and then 3 of one type gives a single entry of
    /// 5.
    /// </summary>
    public void AddItenm(WalletManager.ConsumableItemType _type, int _count)
    {
        if (this.items.ContainsKey(_type) == true)
        {
            this.items[_type] += _count;
        }
        else
        {
            this.items.Add(_type, _count);
        }
    }

    public void SetPremiumBoost(PermanentPremiumBoostType _type) { premiumBoost = _type; }
    
    public override int DBIncrement { get { return 1; } }


    public override void Serialize(DataStream _stream)
    {
        base.Serialize(_stream);
        
        _stream.Write((int)this.storeId);
        _stream.Write(this.pid);
        _stream.Write(this.storePid);
        _stream.Write(this.transactionId);
        _stream.Write(this.crystals);
        _stream.Write(this.darkMatter);
        
        _stream.Write(this.items.Count);
        foreach (var item in this.items)
        {
            _stream.Write((int)item.Key);
            _stream.Write(item.Value);
        }

        // The boost sits between the item pairs and the receipt; Deserialize reads it at exactly
        // this point.
        _stream.Write( (int) this.premiumBoost);
        
        _stream.Write(this.receipt);
    }


    public override void Deserialize(DataStream _stream)
    {
        base.Deserialize(_stream);

        this.storeId = (AppStoreId)_stream.ReadInt();
        this.pid = _stream.ReadString();
        this.storePid = _stream.ReadString();
        this.transactionId = _stream.ReadString();
        this.crystals = _stream.ReadDouble();
        this.darkMatter = _stream.ReadDouble();
        
        int count = _stream.ReadInt();
        this.items.Clear();
        for (int c = 0; c < count; c++)
        {
            // Left-to-right evaluation reads the type before the count. A type repeated in the
            // stream makes Dictionary.Add throw.
            this.items.Add( (WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt() ); 
        }

        this.premiumBoost = (PermanentPremiumBoostType) _stream.ReadInt();
        
        this.receipt = _stream.ReadString();
    }


    public override string ToJson()
    {
        json j = new json(this);
        
        j.sid = (int)this.storeId;
        j.pid = this.pid;
        j.spid = this.storePid;
        j.tid = this.transactionId;
        j.cr = this.crystals;
        j.dm = this.darkMatter;

        foreach (var item in this.items)
        {
            jsonData data = new jsonData();
            data.it = (int)item.Key;
            data.co = item.Value;
            
            j.it.Add(data);
        }

        j.pb = (int)this.premiumBoost;
        
        j.re = this.receipt;

        // Seconds since 1970-01-01, taken from Timestamp ticks and truncated to int. One day past
        // that date gives 86400.
        j.time = (int)new DateTime(this.Timestamp).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        
        return JsonUtility.ToJson(j);
    }


    public override void fromJson(string _json)
    {
        json j = JsonUtility.FromJson<json>(_json);

        fromJson(j);

        this.storeId = (AppStoreId)j.sid;
        this.pid = j.pid;
        this.storePid = j.spid;
        this.transactionId = j.tid;
        this.crystals = j.cr;
        this.darkMatter = j.dm;

        this.items.Clear();
        foreach (var item in j.it)
        {
            this.items.Add((WalletManager.ConsumableItemType) item.it, item.co);
        }

        this.premiumBoost = (PermanentPremiumBoostType)j.pb;
        
        this.receipt = j.re;

        this.serverState = j.serverState;
    }


    public override bool CanBeMerged(TransactionV1 _other) { return false; }

    public override void Merge(TransactionV1 _other) {}
    
    /// <summary>
    /// Validate throws IAPSecurityException when it rejects the receipt. The empty catch leaves
    /// result null, which ends in Failed.
    /// </summary>
    ValidationResult validateGoogleReceipt(out string _pid)
    {
        _pid = null;

        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                                                   AppleTangle.Data(),
                                                   Application.identifier);

        IPurchaseReceipt[] result = null;

        try
        {
            result = validator.Validate(this.receipt);
        }
        catch(UnityEngine.Purchasing.Security.IAPSecurityException) {}


        if (result != null)
        {
            foreach (IPurchaseReceipt r in result)
            {
                // Receipts are examined only on Android, and the first GooglePlayReceipt decides.
                // On other platforms, the Editor included, the result is always Failed.
                if (Application.platform == RuntimePlatform.Android)
                {
                    GooglePlayReceipt g = r as GooglePlayReceipt;

                    if (g != null)
                    {
                        // Set before the package and duplicate checks, so callers get the product
                        // id even for Failed or Duplicate.
                        _pid = g.productID;

                        if (g.packageName != Application.identifier)
                        {
                            Debug.Log($"IAP Receipt with wrong package: {g.packageName}");
                            return ValidationResult.Failed;
                        }

                        // The duplicate check reads TransactionDBManager.Instance, not the db
                        // handed to CheckPreConditions or Apply.
                        if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(g.transactionID) == true)
                        {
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


    /// <summary>
    /// Same steps for iOS receipts, without the package-name check.
    /// </summary>
    ValidationResult validateAppleReceipt(out string _pid)
    {
      	_pid = null;

		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                                                   AppleTangle.Data(),
                                                   Application.identifier);

        IPurchaseReceipt[] result = null;

        try
        {
            result = validator.Validate(this.receipt);
        }
        catch(UnityEngine.Purchasing.Security.IAPSecurityException) {}


        if (result != null)
        {
            foreach (IPurchaseReceipt r in result)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    AppleInAppPurchaseReceipt g = r as AppleInAppPurchaseReceipt;

                    if (g != null)
                    {
                        _pid = g.productID;

                        if (TransactionDBManager.Instance.Statistics.shop.HasTransactionId(g.transactionID) == true)
                        {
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


    /// <summary>
    /// Rejects only Failed; Duplicate passes. storePid is replaced by the receipt's product id only
    /// after the match has succeeded.
    /// </summary>
    public override bool CheckPreConditions(TransactionDB _db)
    {
        string pid;
              ValidationResult v = validateGoogleReceipt(out pid);
              if (v == ValidationResult.Failed) { return false; }
              if (matchesStoreProduct(pid) == false) { return false; }
              if (pid != null)                  { this.storePid = pid;}
              return true;
    }

    /// <summary>
    /// A null receipt id or an empty storePid counts as a match. Otherwise the comparison is
    /// ordinal, so ids that differ only in letter case fail.
    /// </summary>
    bool matchesStoreProduct(string _receiptPid)
    {
        if (_receiptPid == null || string.IsNullOrEmpty(this.storePid)) { return true; }

        return string.Equals(_receiptPid, this.storePid, StringComparison.Ordinal);
    }

    /// <summary>
    /// Parses the receipt JSON into Receipt and its Payload into PayloadAndroid. JsonUtility throws
    /// on malformed JSON, and Apply calls this after the rewards are already added.
    /// </summary>
    private void trackPurchase(string _receipt)
    {
        Receipt receipt     = JsonUtility.FromJson<Receipt>(_receipt);
        PayloadAndroid payload     = JsonUtility.FromJson<PayloadAndroid>(receipt.Payload);
    }


    /// <summary>
    /// Needs OK, so a Duplicate that passed CheckPreConditions grants nothing.
    /// </summary>
    public override void Apply(TransactionDB _db, bool _reApply)
    {
        bool validReceipt = true;
        
        string pid;
        
              ValidationResult v = validateGoogleReceipt(out pid);

              validReceipt = v == ValidationResult.OK && matchesStoreProduct(pid);
        
        if (validReceipt == true)
        {
            // The package is recorded with the product id given at construction and
            // this.transactionId, before any reward is added.
            _db.Statistics.shop.AddPremiumPackage(new DateTime(this.Timestamp),
                                                  this.pid,
                                                  this.transactionId);

            // Zero or negative crystal and dark matter amounts are skipped, while item counts are
            // added as given.
            if (this.crystals > 0.0) { _db.Inventory.Currencies.Crystals += this.crystals; }

            foreach (var item in this.items)
            {
               _db.Inventory.Consumables.AddItemToInventory(item.Key, item.Value); 
            }

            if (this.darkMatter > 0.0) { _db.Inventory.Currencies.DarkMatter += this.darkMatter; }

            if (this.premiumBoost != PermanentPremiumBoostType.None) { _db.ShipData.boosts.SetPremiumBoost(this.premiumBoost); }
          
            trackPurchase(this.receipt);
        }
        
    }

    public override void Draw() {}
}

}
