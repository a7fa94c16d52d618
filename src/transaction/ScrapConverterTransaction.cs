/*
 * Converts scrap into a chosen consumable: the precondition checks the scrap count, and Apply
 * removes the scrap, adds the item, raises the converted-scrap statistic and, if asked, tells the
 * wallet that the inventory changed. Scrap amount, item type and item amount are kept in both the
 * stream and JSON; the event flag is kept in neither.
 */
using System;
using aldetor.tracking;
using aldetor.util;
using UnityEngine;

namespace aldetor.transaction
{
    public class ScrapConverterTransaction : TransactionV1
    {
        public ScrapConverterTransaction()
        {
            
        }
        
        public ScrapConverterTransaction(int _scrapAmount, WalletManager.ConsumableItemType _itemType, int _itemAmount, bool _withEvents = false)
        {
            this.scrapAmount = _scrapAmount;
            this.itemType = _itemType;
            this.itemAmount = _itemAmount;
            this.withEvents = _withEvents;
        }


        int scrapAmount;
        WalletManager.ConsumableItemType itemType;
        int itemAmount;
        /// <summary>
        /// Set only by the constructor and never serialized, so a transaction rebuilt by
        /// Deserialize or fromJson has it false and skips the inventory notice.
        /// </summary>
        bool withEvents;


        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(scrapAmount);
            _stream.Write((int)itemType);
            _stream.Write(itemAmount);
        }
		
		
        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            scrapAmount = _stream.ReadInt();
            itemType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            itemAmount = _stream.ReadInt();
        }
		
		public override int DBIncrement { get { return 1; } }

        public override string ToJson()
        {
            json _json = new json(this);

            _json.sc = scrapAmount;
            // The item type goes into JSON as its int value and is cast back to the enum in
            // fromJson.
            _json.it = (int)itemType;
            _json.co = itemAmount;

            return JsonUtility.ToJson(_json);
        }
        
        public override void fromJson(string _json)
        {
            json _data = JsonUtility.FromJson<json>(_json);
            fromJson (_data);

            scrapAmount = _data.sc;
            itemType = (WalletManager.ConsumableItemType)_data.it;
            itemAmount = _data.co;
        }
        
        
        public override bool CanBeMerged(TransactionV1 _other)
        {
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
            
        }
        
        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Example: with 30 scrap, converting 25 passes and Apply leaves 5; converting 40 is
            // refused.
            return _db.Inventory.Consumables.GetItemCount(WalletManager.ConsumableItemType.Scrap) >= scrapAmount;
        }
        
        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Inventory.Consumables.ReduceItemCount(WalletManager.ConsumableItemType.Scrap, scrapAmount);
            _db.Inventory.Consumables.AddItemToInventory(itemType, itemAmount);
            // The lifetime total grows by the scrap spent, cast to ulong for the statistic.
            _db.Statistics.ship.ConvertedScrap += (ulong)scrapAmount;

            if (withEvents)
            {
                // Raised after both inventory changes so listeners see the final counts.
                WalletManager.Instance.NotifyInventoryChanged();
            }

            if( !_reApply )
            {
                // Both tracking calls run only on the first apply, so re-applying does not count
                // the conversion twice.
                TrackingUtility.TrackItemGiven("Converter", itemType, itemAmount);
                TrackingUtility.TrackItemSpent("Converter", WalletManager.ConsumableItemType.Scrap, scrapAmount);
            }
        }
        
        public new class json : TransactionV1Json
        {
            public int sc;
            public int it;
            public int co;
            
            
            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
