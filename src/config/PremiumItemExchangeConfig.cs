/*
 * Serializable pair naming a premium shop item and the item that replaces it.
 */
using System;

namespace aldetor.config
{
	[Serializable]
	public class PremiumItemExchangeConfig
	{
		public PremiumShopItemConfig Original;

		public PremiumShopItemConfig Replacement;
	}
}
