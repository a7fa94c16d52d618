/*
 * Sets the base contract for shop item widgets: show, hide, and report a purchase through
 * ItemBuyed with the bought config.
 */
using System;

using aldetor.config;

namespace aldetor.ui {

	public abstract class IShopItemUI : UnityEngine.MonoBehaviour {

		public abstract event Action<ShopItemConfig> ItemBuyed;
		
		public abstract void Show();
		public abstract void Hide();

	}

}
