/*
 * Converts one consumable into another. It removes sourceAmount of sourceType and adds
 * destinationAmount of destinationType, tagged with a context string. CheckPreConditions accepts
 * it only when the inventory holds at least the source amount, and Apply then reduces before
 * adding. Merging is refused, so each conversion stays a separate transaction.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class ItemConverterTransaction : TransactionV1
    {
        private string context;
        private WalletManager.ConsumableItemType sourceType;
        private WalletManager.ConsumableItemType destinationType;
        private int sourceAmount;
        private int destinationAmount;
        /// <summary>
        /// Kept only in memory. Serialize and ToJson skip it, so an object restored from either
        /// form has it false and applies without notifying WalletManager.
        /// </summary>
        private bool withEvents;

        public ItemConverterTransaction()
        {
        }

        public ItemConverterTransaction(
            string _context,
            WalletManager.ConsumableItemType _sourceType,
            int _sourceAmount,
            WalletManager.ConsumableItemType _destinationType,
            int _destinationAmount,
            bool _withEvents = false)
        {
            context = _context;
            sourceType = _sourceType;
            sourceAmount = _sourceAmount;
            destinationType = _destinationType;
            destinationAmount = _destinationAmount;
            withEvents = _withEvents;
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(context);
            // Item types are stored as their int values, so the enum values must stay stable for
            // saved data to read back as the same items.
            _stream.Write((int)sourceType);
            _stream.Write(sourceAmount);
            _stream.Write((int)destinationType);
            _stream.Write(destinationAmount);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            context = _stream.ReadString();
            sourceType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            sourceAmount = _stream.ReadInt();
            destinationType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            destinationAmount = _stream.ReadInt();
        }
        
        public override int DBIncrement => 1;

        public override string ToJson()
        {
            json tr = new json(this);
            tr.ctx = context;
            tr.st = (int) sourceType;
            tr.sa = sourceAmount;
            tr.dt = (int) destinationType;
            tr.da = destinationAmount;
            return JsonUtility.ToJson(tr);
        }

        public override void fromJson(string _json)
        {
            json tr = JsonUtility.FromJson<json>(_json);
            fromJson(tr);
            context = tr.ctx;
            sourceType = (WalletManager.ConsumableItemType) tr.st;
            sourceAmount = tr.sa;
            destinationType = (WalletManager.ConsumableItemType) tr.dt;
            destinationAmount = tr.da;
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            // direct events
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
            // no mergin
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Example: with 5 of the source item, a sourceAmount of 5 passes and 6 fails. A
            // sourceAmount of 0 always passes.
            return (_db.Inventory.Consumables.GetItemCount(sourceType) >= sourceAmount);
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Reduce runs before add, so when source and destination are the same type, the count
            // first drops by sourceAmount and then rises by destinationAmount.
            _db.Inventory.Consumables.ReduceItemCount(sourceType, sourceAmount);
            _db.Inventory.Consumables.AddItemToInventory(destinationType, destinationAmount);

            if (withEvents)
            {
                // Only conversions created with _withEvents true notify, and the notification
                // comes after both inventory changes.
                WalletManager.Instance.NotifyInventoryChanged();
            }
        }

        public override void Draw()
        {
            // nop
        }

        public class json : TransactionV1Json
        {
            public int st;
            public int sa;
            public int dt;
            public int da;
            public string ctx;
            
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
