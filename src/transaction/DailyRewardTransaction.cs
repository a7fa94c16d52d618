/*
 * Grants a daily raffle reward, either crystals or a consumable item, stamped with the local
 * calendar date on which it was set up. CheckPreConditions lets it through only when that date is
 * later than the last recorded raffle day. Apply stores the date, keeps a per-month count of
 * rewards taken, and credits the reward. One of the two setters chooses the reward type and takes
 * the date.
 */
using System;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class DailyRewardTransaction : TransactionV1
	{
		public enum DailyRewardType
		{
            Crystals = 1,
            ConsumableItem = 2,
        }
		DailyRewardType type;
        WalletManager.ConsumableItemType itemType;
		double amount;
		/// <summary>
		/// Local date at midnight, set by getToday. The time of day is dropped, so two rewards set
		/// up on the same day compare equal.
		/// </summary>
		DateTime localTime;
        bool withEvent = false;

		// <<<< PRIVATE METHODS >>>>
		public DailyRewardTransaction()
		{
		}

		// <<<< PUBLIC METHODS >>>>
		public void SetCrystalReward(double _amount, bool _withEvent = false)
		{
			this.type = DailyRewardType.Crystals;
			this.amount = _amount;
			this.localTime = getToday();
            this.withEvent = _withEvent;
        }
        public void SetConsumableItem(WalletManager.ConsumableItemType _type, double _amount, bool _withEvent = false)
        {
            this.type = DailyRewardType.ConsumableItem;
            this.itemType = _type;
            this.amount = _amount;
            this.localTime = getToday();
            this.withEvent = _withEvent;
        }
        private DateTime getToday()
		{
			DateTime today = DateTime.Now;
			// Rebuilding from year, month and day drops the time: 18:42 on a given day becomes
			// 00:00 of that day.
			return(new DateTime(today.Year, today.Month, today.Day));
		}
		
		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write((int)type);
            // itemType is also written for crystal rewards, where it holds the enum default, so
            // the layout stays the same for both reward types.
            _stream.Write((int)itemType);
            _stream.Write(amount);
			_stream.Write(localTime);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			type = (DailyRewardType)_stream.ReadInt();
            itemType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            amount = _stream.ReadDouble();
			localTime = _stream.ReadDateTime();
		}

		
		public class json : TransactionV1Json
		{
			public int		t;
            public int      it;
            public double	co;
			public int		lt;			
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new DailyRewardTransaction.json(this);
			j.t = (int)type;
            j.it = (int)itemType;
            j.co = amount;
			// JSON stores the date as whole seconds since 1970-01-01. Because localTime is already
			// midnight, no fraction is lost; for example, 1970-01-02 becomes 86400.
			j.lt = (int)localTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			fromJson(d);
			type = (DailyRewardType)d.t;
            itemType = (WalletManager.ConsumableItemType)d.it;
            amount = d.co;
			localTime = new DateTime(1970, 1, 1).AddSeconds(d.lt);
		}
		
		public override bool CanBeMerged(TransactionV1 _other)
		{
			return(false);
		}
		public override void Merge(TransactionV1 _other)
		{
		}
		
		// TransactionV1 Logic:
		public override bool CheckPreConditions(TransactionDB _db)
		{
			// The comparison is strictly later: if LastDay already equals localTime, Compare
			// returns 0 and the reward is refused. As a result, only one reward per calendar day
			// passes.
			return(DateTime.Compare(localTime, _db.Statistics.dailyRaffle.LastDay) > 0);
		}
		
		public override void Apply(TransactionDB _db, bool _reApply)
		{
			// Update raffle data
			_db.Statistics.dailyRaffle.LastDay = localTime;
			// With localTime on 3 March and CurrentMonth on 1 February, newMonthStart (1 March) is
			// later. The count resets to 0, and the increment below makes it 1.
			DateTime newMonthStart = new DateTime(localTime.Year, localTime.Month, 1);
			if(DateTime.Compare(newMonthStart, _db.Statistics.dailyRaffle.CurrentMonth) > 0)
			{
				_db.Statistics.dailyRaffle.CurrentMonth = newMonthStart;
				_db.Statistics.dailyRaffle.RewardsTaken = 0;
			}
			_db.Statistics.dailyRaffle.RewardsTaken++;
			
			if(type == DailyRewardType.Crystals)
			{				
				_db.Inventory.Currencies.Crystals += amount;

				// Tracking is skipped on re-application and for amounts of zero or less.
				if(!_reApply && amount > 0)
				{
					tracking.TrackingUtility.TrackCrystalsGiven("Daily_Raffle", amount);
					
				}
                if(withEvent)
                {
                    WalletManager.Instance.NotifyCrystalsIncreased(amount);
                }
            }
            else if (type == DailyRewardType.ConsumableItem)
            {
                // The inventory takes an int, so a fractional amount is truncated; for example,
                // 2.7 adds 2.
                _db.Inventory.Consumables.AddItemToInventory(itemType, (int)amount);
                if (itemType == WalletManager.ConsumableItemType.Scrap)
                {
                    _db.Statistics.ship.Scrap += (ulong)amount;
                }
                if (withEvent)
                {
                    WalletManager.Instance.NotifyInventoryChanged();                    
                }

				if(!_reApply)
				{
					tracking.TrackingUtility.TrackItemGiven("Daily_Raffle", itemType, amount);				
				}
            }
		}

		public override void Draw()
		{
		}
	}
}
