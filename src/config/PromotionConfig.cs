/*
 * Defines a promotion: its group, a start condition and an optional stop condition, a TrackPIL
 * flag, a duration, an order, four weak prefetchable references and the premium items it
 * exchanges. GetWeakReferences reports only the banner and notification references; the special
 * notification and fullscreen banner references are not in that list.
 */
using System.Collections.Generic;
using aldetor.conditions;
using UnityEngine;

namespace aldetor.config
{
	[CreateAssetMenu( menuName = "AldeTor/Promotion" )]
	public class PromotionConfig : ScriptableObject, HasUUID, IHasWeakReference
	{
		[UUID] public string Id;

		public PromotionGroup Group;

		public GameConditionList Condition = new GameConditionList();

		public bool HasStopCondition;

		public GameConditionList StopCondition = new GameConditionList();

		public bool TrackPIL;
		public float Duration;

		public int Order;

		public WeakPrefetchableReference BannerReference = new WeakPrefetchableReference();
		public WeakPrefetchableReference NotificationReference = new WeakPrefetchableReference();
		public WeakPrefetchableReference SpecialNotificationReference = new WeakPrefetchableReference();
		public WeakPrefetchableReference FullscreenBannerReference = new WeakPrefetchableReference();

		public List<PremiumItemExchangeConfig> ExchangedPremiumItems = new List<PremiumItemExchangeConfig>();

		public string GetUUID()
		{
			return Id;
		}

		public List<IWeakReference> GetWeakReferences()
		{
			return new List<IWeakReference>() { BannerReference, NotificationReference };
		}
	}
}
