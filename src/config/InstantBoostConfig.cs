/*
 * Asset describing one instant boost: its type, rarity, image, amount and duration, draw settings
 * and localized title and description, identified by a UUID.
 */
using UnityEngine;

namespace aldetor.config
{
	[CreateAssetMenu(menuName = "AldeTor/Instant Boost")]
	public class InstantBoostConfig : ScriptableObject, HasUUID
	{
		[UUID]
		public string Id;
		public InstantBoostType Type;
		public InstantBoostRarity Rarity;
		public Sprite Image;

		public float Amount;
		public float Duration;

		public float Probability;
		public float TimeFrame;
		public float DrawsInTimeFrame;

		public LocalizableTextProperty Title;
		public LocalizableTextProperty Description;

		public string GetUUID()
		{
			return Id;
		}
	}
}
