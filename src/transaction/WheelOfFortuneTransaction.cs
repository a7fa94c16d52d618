/*
 * Records a wheel-of-fortune draw for a wheel id and day, charging either nothing for the daily
 * free draw or a number of consumable items, and grants one reward that is either a currency
 * amount or an item count. Callers build it with the id and local time, then set the draw kind and
 * reward through the setters before it is applied. Apply updates the wheel's statistics entry,
 * deducts the cost and credits the reward; tracking is sent only on first apply. The fields
 * round-trip through binary and JSON, with the day stored as unix time in JSON.
 */
using System;
using aldetor.data;
using aldetor.transaction.db;
using aldetor.tracking;
using aldetor.util;

namespace aldetor.transaction
{
    public class WheelOfFortuneTransaction : TransactionV1
    {
        public enum WheelOfFortuneDrawType
        {
            DailyFree,
            Item
        }

        private String id;
        private DateTime localDay;
        /// <summary>
        /// Defaults to DailyFree, the enum's first member, unless SetItemDraw is called.
        /// </summary>
        private WheelOfFortuneDrawType drawType;
        private WalletManager.ConsumableItemType costItemType;
        private int costItemAmount;

        private GenericRewardType rewardType;
        private WalletManager.Currency rewardCurrency;
        private WalletManager.ConsumableItemType rewardItemType;
        private double rewardAmount;

        public WheelOfFortuneTransaction()
        {
        }

        /// <summary>
        /// The time is reduced by GetDayDateTime before being stored, so it is what ends up in
        /// lastUsed.
        /// </summary>
        public WheelOfFortuneTransaction(String _id, DateTime _localTime)
        {
            id = _id;
            localDay = _localTime.GetDayDateTime();
        }

        public void SetCurrencyReward(WalletManager.Currency _currency, double _amount)
        {
            rewardType = GenericRewardType.Currency;
            rewardCurrency = _currency;
            rewardAmount = _amount;
        }

        /// <summary>
        /// The int amount is stored in the double rewardAmount and cast back to int in Apply.
        /// </summary>
        public void SetItemReward(WalletManager.ConsumableItemType _type, int _amount)
        {
            rewardType = GenericRewardType.Items;
            rewardItemType = _type;
            rewardAmount = _amount;
        }

        public void SetFreeDraw()
        {
            drawType = WheelOfFortuneDrawType.DailyFree;
            UnityEngine.Debug.Log("Set free");
        }

        public void SetItemDraw(WalletManager.ConsumableItemType _type, int _amount)
        {
            drawType = WheelOfFortuneDrawType.Item;
            costItemType = _type;
            costItemAmount = _amount;
            UnityEngine.Debug.Log("Set item");
        }

        public override int DBIncrement
        {
            get { return 1; }
        }

        /// <summary>
        /// Every enum is written as an int, in this exact order, which Deserialize mirrors.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(id);
            _stream.Write(localDay);
            _stream.Write((int) drawType);
            _stream.Write((int) costItemType);
            _stream.Write(costItemAmount);
            _stream.Write((int) rewardType);
            _stream.Write((int) rewardCurrency);
            _stream.Write((int) rewardItemType);
            _stream.Write(rewardAmount);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            id = _stream.ReadString();
            localDay = _stream.ReadDateTime();
            drawType = (WheelOfFortuneDrawType) _stream.ReadInt();
            costItemType = (WalletManager.ConsumableItemType) _stream.ReadInt();
            costItemAmount = _stream.ReadInt();
            rewardType = (GenericRewardType) _stream.ReadInt();
            rewardCurrency = (WalletManager.Currency) _stream.ReadInt();
            rewardItemType = (WalletManager.ConsumableItemType) _stream.ReadInt();
            rewardAmount = _stream.ReadDouble();
        }

        [Serializable]
        new public class json : TransactionV1Json
        {
            public String id;
            public int ld;
            public WheelOfFortuneDrawType dt;
            public WalletManager.ConsumableItemType cit;
            public int cia;
            public GenericRewardType rt;
            public WalletManager.Currency rc;
            public WalletManager.ConsumableItemType rit;
            public double ra;

            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }

        public override string ToJson()
        {
            return UnityEngine.JsonUtility.ToJson(new json(this)
            {
                id = id,
                ld = localDay.ToUnixtime(),
                dt = drawType,
                cit = costItemType,
                cia = costItemAmount,
                rt = rewardType,
                rc = rewardCurrency,
                rit = rewardItemType,
                ra = rewardAmount
            });
        }

        public override void fromJson(string _json)
        {
            json json = UnityEngine.JsonUtility.FromJson<json>(_json);
            fromJson(json);
            id = json.id;
            localDay = DateTimeUtil.FromUnixtime(json.ld);
            drawType = json.dt;
            costItemType = json.cit;
            costItemAmount = json.cia;
            rewardType = json.rt;
            rewardCurrency = json.rc;
            rewardItemType = json.rit;
            rewardAmount = json.ra;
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
            if (drawType == WheelOfFortuneDrawType.DailyFree)
            {
                return true;
            }
            if (drawType == WheelOfFortuneDrawType.Item)
            {
                // An item draw needs at least costItemAmount of the cost item; having exactly that
                // amount is enough.
                return _db.Inventory.Consumables.GetItemCount(costItemType)>=costItemAmount;
            }

            // Reached only by a draw type value outside the two enum members, for example one cast
            // from serialized data.
            return false;
        }

        public override void Apply(TransactionDB _db, bool _reapply)
        {

            // Fetches the statistics entry for this wheel id; it is changed directly, with no
            // separate store step.
            db.Statistics.WheelOfFortune.Entry entry = _db.Statistics.wheelOfFortune.Get(id);
            if (drawType == WheelOfFortuneDrawType.DailyFree)
            {
                // Only free draws record the day, so item draws leave the daily free state
                // unchanged.
                entry.lastUsed = localDay;
            }

            // Both kinds of draw count toward the draw total.
            entry.draws++;
            if (drawType == WheelOfFortuneDrawType.Item)
            {
                _db.Inventory.Consumables.ReduceItemCount(costItemType, costItemAmount);
                if (!_reapply)
                    TrackingUtility.TrackItemSpent("Wheel_of_Fortune", costItemType, costItemAmount);
            }

            if (rewardType == GenericRewardType.Currency)
            {
                if (rewardCurrency == WalletManager.Currency.Crystals)
                {
                    // Only crystal rewards are tracked; DarkMatter and Credits below are credited
                    // without tracking.
                    _db.Inventory.Currencies.Crystals += rewardAmount;
                    if (!_reapply)
                        TrackingUtility.TrackCrystalsGiven("Wheel_of_Fortune", rewardAmount);
                }

                if (rewardCurrency == WalletManager.Currency.DarkMatter)
                {
                    _db.Inventory.Currencies.DarkMatter += rewardAmount;
                }

                if (rewardCurrency == WalletManager.Currency.Credits)
                {
                    _db.Inventory.Currencies.Credits += rewardAmount;
                }
            }
            else if (rewardType == GenericRewardType.Items)
            {
                // The int cast drops fractions, so an amount of 3.9 would add 3 items; amounts
                // from SetItemReward are whole numbers.
                _db.Inventory.Consumables.AddItemToInventory(rewardItemType, (int) rewardAmount);
                if (!_reapply)
                    TrackingUtility.TrackItemGiven("Wheel_of_Fortune", rewardItemType, rewardAmount);

            }
        }
        public override void Draw()
        {
        }
    }
}
