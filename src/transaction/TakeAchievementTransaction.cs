/*
 * Grants an achievement's crystal reward as a replayable transaction. The constructor fixes the
 * achievement id and amount, Serialize/Deserialize and ToJson/fromJson carry them, and Apply adds
 * the crystals and raises the achievement's taken rank in the TransactionDB.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
	public class TakeAchievementTransaction : TransactionV1
	{
		private string	achievementId;
		private int		crystals;
		private bool	withEvents;

		public TakeAchievementTransaction() {}
		public TakeAchievementTransaction(
			string _achievementId,
			int _crystals,
			bool _withEvents = false)
		{
			this.achievementId	= _achievementId;
			this.crystals		= _crystals;
			this.withEvents		= _withEvents;
		}

		public override int DBIncrement
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes the id and then the crystal count after the base fields, and Deserialize must
		/// read them in that same order. withEvents is not written, so an instance rebuilt from a
		/// stream or from JSON has it false.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(this.achievementId);
			_stream.Write(this.crystals);
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			this.achievementId	= _stream.ReadString();
			this.crystals		= _stream.ReadInt();
		}

		public override string ToJson()
		{
			json jdata = new json(this){
				id	= this.achievementId,
				cr	= this.crystals,
			};
			return JsonUtility.ToJson(jdata);
		}
		public override void fromJson(string _json)
		{
			json jdata	= JsonUtility.FromJson<json>(_json);
			base.fromJson(jdata);
			this.achievementId	= jdata.id;
			this.crystals		= jdata.cr;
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
			return true;
		}

		public override void Apply(TransactionDB _db, bool _reApply)
		{
			_db.Inventory.Currencies.Crystals += this.crystals;
			_db.Statistics.achievements.IncTakenRank(this.achievementId);

			// The db changes above run on every call. Tracking runs only when _reApply is false
			// and the amount is positive, so a replay or a zero grant sends nothing.
			if (!_reApply && this.crystals > 0)
				tracking.TrackingUtility.TrackCrystalsGiven("Achievements", this.crystals);

			if (this.withEvents)
				 WalletManager.Instance.NotifyCrystalsIncreased(this.crystals);
		}

		public override void Draw()
		{
		}



		[Serializable]
		public class json : TransactionV1Json
		{
			public string id;
			public int cr;

			public json(TransactionV1 _transaction) : base(_transaction) {}
		}
	}
}
