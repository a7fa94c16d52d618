/*
 * Reads promotion data from PromotionManager on every evaluation, in one of four ways chosen by
 * Type: how many times promotions ran, the seconds since a promotion ran, whether Promotion is the
 * most recent entry of PromotionList, or whether Promotion has started. Serialize writes version
 * 2. Version 1 data lacks BoolComp and PromotionList, so those keep their current values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;


namespace aldetor.conditions
{		
	/// <summary>
	/// Compares promotion counts, timing or state; Promotion may be null only for PromoCount,
	/// where null means all promotions.
	/// </summary>
	public class PromoCondition : IGameCondition
	{
		public PromoConditionType Type = PromoConditionType.PromoCount;
		public PromotionConfig Promotion = null;
		public GameConditionNumericComparator Comp = GameConditionNumericComparator.equals;
		public double Value = 0;
		public GameConditionBooleanComparator BoolComp = GameConditionBooleanComparator.isTrue;
		public List<PromotionConfig> PromotionList = new List<PromotionConfig>();

		public PromoCondition()
		{
		}

        #region IGameCondition implementation

		public bool Evaluate(statemachine.StateMachineContext _ctx)
        {
			// count is a double so that both manager counts and elapsed seconds go through the
			// same comparator against the double Value.
			double count = 0;

			if (this.Type == PromoConditionType.PromoCount)
			{
				if (this.Promotion != null)
				{
					count = PromotionManager.Instance.GetPromotionCount (this.Promotion);
				}
				else
				{
					count = PromotionManager.Instance.GetPromotionCount ();
				}
				return Comp.eval (count, this.Value);
			}
			if (this.Type == PromoConditionType.SecondsSinceLastPromotion)
			{
				// The elapsed time is now minus the stored promotion time, in seconds. For
				// example, a promotion 90 seconds ago gives 90, which is then compared with Value.
				count = (DateTime.UtcNow.Subtract (PromotionManager.Instance.GetPromotionTime (this.Promotion)).TotalSeconds);
				return Comp.eval(count, this.Value);
			}
			if (this.Type == PromoConditionType.LatestPromotion)
			{
				PromotionConfig latest = null;
				double latestTime = 0;
				// The smallest elapsed time wins, which is the most recent promotion. On a tie,
				// the earlier entry stays because the test is strict. For example, elapsed times
				// of 300, 120 and 500 pick the second entry.
				for (int i = 0; i < this.PromotionList.Count; ++i)
				{
					double seconds = DateTime.UtcNow.Subtract (PromotionManager.Instance.GetPromotionTime (this.PromotionList [i])).TotalSeconds;
					if (latest == null || latestTime > seconds)
					{
						latest = this.PromotionList [i];
						latestTime = seconds;
					}
				}
				// An empty PromotionList gives false without consulting BoolComp.
				if (latest == null)
					return false;

				return this.BoolComp.eval (latest.Id == this.Promotion.Id);
			}
			if (this.Type == PromoConditionType.IsActive)
			{
				bool val = false;
				if (this.Promotion != null)
				{
					PromotionManager.PromotionState promo = PromotionManager.Instance.GetPromotionState (this.Promotion.Id);

					DateTime now = DateTime.UtcNow;
					// A promotion counts as active once its start is not later than now. With no
					// Promotion set, BoolComp receives false.
					if (promo != null && promo.Started.Ticks <= now.Ticks)
						val = true;
				}
				return this.BoolComp.eval(val);

			}

			return false;
        }

        public SerializableData Serialize()
        {
			SerializableData data = new SerializableData(2);

	        data.PushInt((int)StateObjectType.PromoCondition);
			data.PushInt((int)Type);
			data.PushInt((int)Comp);
			data.PushDouble(Value);
			data.PushGameObject(Promotion);
			data.PushInt((int)BoolComp);
			data.PushInt (this.PromotionList.Count);
			for (int i = 0; i < this.PromotionList.Count; i++)
				data.PushGameObject (this.PromotionList [i]);

            return data;
        }

        public void Deserialize(SerializableData _data)
        {
			if (_data.Version == 1)
			{
				Type = (PromoConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				Promotion = _data.ReadGameObject() as PromotionConfig;
			}
			if (_data.Version == 2)
			{
				Type = (PromoConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				Promotion = _data.ReadGameObject() as PromotionConfig;
				BoolComp = (GameConditionBooleanComparator)_data.ReadInt();
				int count = _data.ReadInt ();
				// Clears the list before reading, so repeated deserialization replaces it.
				this.PromotionList.Clear ();
				for (int i = 0; i < count; ++i)
					this.PromotionList.Add (_data.ReadGameObject () as PromotionConfig);
			}
        }

        public void RegisterEvents()
        {
        }

        public void UnregisterEvents()
        {
        }
		#endregion
	}
}
