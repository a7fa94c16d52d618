/*
 * Asset describing a selectable ship color style with a default flag, an order, an unlock sector,
 * an image and a localized name. DoSanityCheck loads every ShipColorStyleConfig under Resources
 * and fails when any config lacks an image, when two share a Style, or when the number of defaults
 * is not exactly one.
 */
using aldetor.debug;
using UnityEngine;

namespace aldetor.config
{
	[CreateAssetMenu( menuName = "AldeTor/Ship Color Style" )]
	public class ShipColorStyleConfig : ScriptableObject, ISanityCheck
	{
		public ShipColorStyle Style;

		public bool IsDefault;

		public int Order;
		public int UnlockSector;

		public Sprite Image;

		public LocalizableTextProperty Name;

		public bool DoSanityCheck()
		{
			var result = true;
			var configs = Resources.LoadAll<ShipColorStyleConfig>( string.Empty );

			// Check for no icon
			// Check for Doubles
			// Check for no default

			var defaultCount = 0;
			// The first config for each Style is kept in the dictionary; a later one with the same
			// Style is logged together with the kept one, and each warning carries its asset as
			// context.
			var dic = new System.Collections.Generic.Dictionary<ShipColorStyle, ShipColorStyleConfig>();
			for (var i = 0; i < configs.Length; i++)
			{
				if (configs[i].IsDefault)
				{
					defaultCount++;
				}

				if (configs[i].Image == null)
				{
					Debug.LogWarning("Ship Color Style has no Icon.", this);
					result = false;
				}

				if (!dic.ContainsKey(configs[i].Style))
				{
					dic.Add(configs[i].Style, configs[i]);
					continue;
				}

				Debug.LogWarning("Found Duplicate Ship Color Style: " + configs[i].Style);
				Debug.LogWarning("First Instance: " + configs[i].name, configs[i]);
				var other = dic[configs[i].Style];
				Debug.LogWarning("Second Instance: " + other.name, other);
				result = false;
			}

			// Zero defaults and several defaults both fail; the count covers every loaded config,
			// not only this one.
			if (defaultCount != 1)
			{
				Debug.LogWarning("Ship Color Style has Default-Count of: " + defaultCount + ". It should have only one default!", this);
				result = false;
			}

			return result;
		}
	}
}
