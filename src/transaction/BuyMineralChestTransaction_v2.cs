/*
 * Buys a mineral chest with a consumable item or with crystals and adds its rewards to the
 * consumables inventory, sending tracking events only on a first application. It works like
 * BuyMineralChestTransaction without the timestamp: there is no SetTimeCost, and both the binary
 * and JSON layouts lack that field. CheckPreConditions accepts only Item or Crystals as
 * PaymentType, and within this class only SetItemCost sets one of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class BuyMineralChestTransaction_v2 : TransactionV1
    {
        string TrackingId;

        public enum PaymentTypes
        {
            Timed,
            Item,
            Crystals,
        }

        /// <summary>
        /// Defaults to Timed, the first enum value, until SetItemCost changes it. With that
        /// default, CheckPreConditions fails.
        /// </summary>
        PaymentTypes PaymentType;

        WalletManager.ConsumableItemType CostItemType;
        double CostAmount;

        Dictionary<WalletManager.ConsumableItemType, int> Rewards = new Dictionary<WalletManager.ConsumableItemType, int>();

        public BuyMineralChestTransaction_v2()
        {
        }

        public BuyMineralChestTransaction_v2(string _id)
        {
            // This prefixed id is the label passed to every tracking call in Apply.
            TrackingId = "MineralChest_" + _id;
        }

        public void SetItemCost(WalletManager.ConsumableItemType _type, double _amount)
        {
            PaymentType = PaymentTypes.Item;
            CostItemType = _type;
            CostAmount = _amount;
        }

        public void AddReward(WalletManager.ConsumableItemType _type, int _amount)
        {
            if (Rewards.ContainsKey(_type))
            {
                // Repeated types accumulate, so adding 2 and then 3 of the same type stores 5.
                Rewards[_type] += _amount;
            }
            else
            {
                Rewards.Add(_type, _amount);
            }
        }

        public override int DBIncrement => 1;

        /// <summary>
        /// Binary layout: base fields, tracking id, payment type and cost item type as ints, cost
        /// amount, reward count, then type and count pairs. Deserialize reads in the same order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(TrackingId);
            _stream.Write((int)PaymentType);
            _stream.Write((int)CostItemType);
            _stream.Write(CostAmount);

            _stream.Write(Rewards.Count);
            foreach (var kv in Rewards)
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
            CostItemType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            CostAmount = _stream.ReadDouble();

            int rewardCount = _stream.ReadInt();
            Rewards.Clear();
            for (var i = 0; i < rewardCount; i++)
            {
                // C# evaluates arguments left to right, so the key is read before the value,
                // matching Serialize.
                Rewards.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
            }
        }

        public override string ToJson()
        {
            json json = new json(this);

            json.id = TrackingId;
            json.pt = PaymentType;
            json.cit = CostItemType;
            json.ca = CostAmount;

            foreach (var kv in Rewards)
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
            CostItemType = json.cit;
            CostAmount = json.ca;

            Rewards.Clear();
            foreach (var i in json.re)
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
            if (PaymentType == PaymentTypes.Item)
            {
                return _db.Inventory.Consumables.GetItemCount(CostItemType) >= CostAmount;
            }
            else if (PaymentType == PaymentTypes.Crystals)
            {
                return _db.Inventory.Currencies.Crystals >= CostAmount;
            }

            // Timed and any other payment type fall through to false.
            return false;
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {
            // The Timed branch deducts nothing, and CheckPreConditions already refuses that type.
            if (PaymentType == PaymentTypes.Timed)
            {
            }
            else if (PaymentType == PaymentTypes.Item)
            {
                // The double cost is cast to int before removal, which drops any fraction.
                _db.Inventory.Consumables.ReduceItemCount(CostItemType, (int)CostAmount);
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

            // Rewards are added even on re-application; only tracking is suppressed, so each
            // purchase is tracked once.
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
            public WalletManager.ConsumableItemType cit;
            public double ca;
            public List<jsonIntInt> re = new List<jsonIntInt>();

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
