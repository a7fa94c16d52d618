/*
 * Displays one mineral's image, localized name and count, and spawns HUD particles toward that
 * mineral's configured target. onShow must run before SpawnParticles, because it loads the
 * ItemConfig that SpawnParticles reads.
 */
using System;
using UnityEngine;

using aldetor.config;

namespace aldetor.ui {
	public class ChestRewardMineralUI : MenuSubUI {
		
		public WalletManager.ConsumableItemType Type;
		public UnityEngine.UI.Image Image;
		public LocalizableText NameLabel;
		public LocalizableText CountLabel;
		
		private int count;
		private ItemConfig itemConfig;

		public void SetCount(int _count) {
			count = _count;
			CountLabel.SetText(count);
		}
		
		public void SpawnParticles() {
			// Spawns at most 5 particles: a count of 12 spawns 5, and a count of 3 spawns 3.
			HudParticleManager.Instance.SpawnParticles(itemConfig.HudParticle, Image.transform.position, Mathf.Min(5, count), itemConfig.HudParticleTarget);
		}
		
		public override void onShow() {
			itemConfig = ItemManager.Instance.GetConfigByType(Type);
			Image.sprite = itemConfig.Image;
			NameLabel.SetText(itemConfig.Name.LocalizedText);
		}
		
		public override void onHide() {
			
		}
	}
}
