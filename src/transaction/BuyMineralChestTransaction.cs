/*
 * Buys a mineral chest by paying with a consumable item, with crystals or through a timer, then
 * adds the chest's rewards to the consumables inventory. A caller picks the payment with
 * SetItemCost or SetTimeCost, where the last call wins, and adds rewards with AddReward.
 * CheckPreConditions and Apply both branch on PaymentType, and tracking calls are skipped when
 * Apply runs as a re-application. Every field is persisted, including those the chosen payment
 * type does not use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class BuyMineralChestTransaction : TransactionV1
    {
        /// <summary>
        /// Built as "MineralChest_" plus the chest id. It serves as the timer key for timed payment
        /// and as the label for tracking calls.
        /// </summary>
        string TrackingId;

        public enum PaymentTypes
        {
            Timed,
            Item,
            Crystals,
        }
        /// <summary>
        /// Defaults to Timed, the first enum value, when neither cost setter is called.
        /// </summary>
        PaymentTypes PaymentType;
        /// <summary>
        /// Only meaningful for Timed payment; otherwise it is written with its default value.
        /// </summary>
        DateTime Timestamp;

        WalletManager.ConsumableItemType CostItemType;
        double CostAmount;

        Dictionary<WalletManager.ConsumableItemType, int> Rewards = new Dictionary<WalletManager.ConsumableItemType, int>();

        public BuyMineralChestTransaction()
        {
        }

        public BuyMineralChestTransaction(string _id)
        {
            TrackingId = "MineralChest_" + _id;
        }

        public void SetItemCost(WalletManager.ConsumableItemType _type, double _amount)
        {
            PaymentType = PaymentTypes.Item;
            CostItemType = _type;
            CostAmount = _amount;
        }

        public void SetTimeCost(DateTime _timestamp)
        {
            PaymentType = PaymentTypes.Timed;
            Timestamp = _timestamp;
        }

        public void AddReward(WalletManager.ConsumableItemType _type, int _amount)
        {
            // Amounts for a repeated type are summed: AddReward(x, 2) then AddReward(x, 3) stores
            // 5.
            if (Rewards.ContainsKey(_type))
            {
                Rewards[_type] += _amount;
            }
            else
            {
                Rewards.Add(_type, _amount);
            }
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(TrackingId);
            _stream.Write((int)PaymentType);
            _stream.Write(Timestamp);
            _stream.Write((int)CostItemType);
            _stream.Write(CostAmount);

            _stream.Write(Rewards.Count);
            foreach(var kv in Rewards)
            {
                _stream.Write((int)kv.Key);
                _stream.Write(kv.Value);
            }
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            TrackingId = _stream.ReadString();
            PaymentType = (PaymentTypes)_stream.ReadInt();
            Timestamp = _stream.ReadDateTime();
            CostItemType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            CostAmount = _stream.ReadDouble();

            int rewardCount = _stream.ReadInt();
            Rewards.Clear();
            for (var i = 0; i < rewardCount; i++)
            {
                // Arguments are evaluated left to right, so the first int read is the item type
                // and the second its count, matching the order Serialize writes.
                Rewards.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
            }
        }

        public override string ToJson()
        {
            json json = new json(this);

            json.id = TrackingId;
            json.pt = PaymentType;
            // JSON carries the timestamp as a Unix time int from util.DateTimeUtil, whereas the
            // binary stream writes the DateTime directly.
            json.ts = util.DateTimeUtil.ToUnixtime(Timestamp);
            json.cit = CostItemType;
            json.ca = CostAmount;

            foreach(var kv in Rewards)
            {
                json.re.Add(new jsonIntInt((int)kv.Key, kv.Value));
            }

            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);

            TrackingId = json.id;
            PaymentType = json.pt;
            Timestamp = util.DateTimeUtil.FromUnixtime(json.ts);
            CostItemType = json.cit;
            CostAmount = json.ca;

            Rewards.Clear();
            foreach(var i in json.re)
            {
                Rewards.Add((WalletManager.ConsumableItemType)i.k, i.v);
            }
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
            if(PaymentType == PaymentTypes.Item)
            {
                return _db.Inventory.Consumables.GetItemCount(CostItemType) >= CostAmount;
            }
            else if(PaymentType == PaymentTypes.Crystals)
            {
                return _db.Inventory.Currencies.Crystals >= CostAmount;
            }
            else if (PaymentType == PaymentTypes.Timed)
            {
                // Passes when the tracked timer for this chest started at or before Timestamp,
                // comparing raw ticks.
                return _db.Statistics.timers.GetStartTime(TrackingId).Ticks <= Timestamp.Ticks;
            }

            // Any PaymentType value outside the three handled ones fails the check.
            return false;
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {
            // Timed payment deducts nothing here; only the rewards below are granted.
            if (PaymentType == PaymentTypes.Timed)
            {
            }
            else if (PaymentType == PaymentTypes.Item)
            {
                // The double cost is cast to int for the deduction, which drops any fraction; a
                // cost of 3.0 removes 3 items.
                _db.Inventory.Consumables.ReduceItemCount(CostItemType, (int)CostAmount);
                // Tracking is sent only when _reapply is false, so a re-application does not
                // report the spend twice.
                if (_reapply == false)
                {
                    tracking.TrackingUtility.TrackItemSpent(TrackingId, CostItemType, CostAmount);
                }
            }
            else if (PaymentType == PaymentTypes.Crystals)
            {
                _db.Inventory.Currencies.Crystals -= CostAmount;
                if (_reapply == false)
                {
                    tracking.TrackingUtility.TrackCrystalsSpent(TrackingId, CostAmount);
                }
            }

            // Rewards are granted for every payment type and on re-application too; only the
            // tracking call is skipped then.
            foreach (var r in Rewards)
            {
                _db.Inventory.Consumables.AddItemToInventory(r.Key, r.Value);
                if (_reapply == false)
                {
                    tracking.TrackingUtility.TrackItemGiven(TrackingId, r.Key, r.Value);
                }
            }
        }

        public class json : TransactionV1Json
        {
            public string id;
            public PaymentTypes pt;
            public int ts;
            public WalletManager.ConsumableItemType cit;
            public double ca;
            public List<jsonIntInt> re = new List<jsonIntInt>();

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
