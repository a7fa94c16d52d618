/*
 * Asset for one temporary boost type, holding its premium price and duration in hours, plus an ad
 * placement id and a watch duration in minutes.
 */
using System;
using UnityEngine;

namespace aldetor.config {
	[CreateAssetMenu(menuName ="AldeTor/Temporary Boost")]
	public class TemporaryBoostConfig : ScriptableObject {

		public BoostManager.TemporaryBoostType Type;

		[Header( "Premium" )]
		public double PremiumCost;
		public double PremiumDurationHours;

		[Header ("Ads" )]
		public string PlacementId;
		public double WatchDurationMinutes;

	}
}
