/*
 * One selectable mineral tile. onShow loads the item config for Type, fills in sprite, name and
 * count and subscribes the button; onHide unsubscribes it; onUpdate refreshes only the count.
 * Button clicks are passed on as Clicked with no arguments, so a listener knows the mineral only
 * by which tile it subscribed to.
 */
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ResourceConverterMineralUI : MenuSubUI
	{
		public WalletManager.ConsumableItemType Type;
		public Image Image;
		public LocalizableText NameLabel;
		public LocalizableText CountLabel;

		public TutorialAwareButton MineralButton;
		
		public event System.Action Clicked;
		
		ItemConfig itemConfig;
		
		public override void onShow()
		{
			itemConfig = ItemManager.Instance.GetConfigByType(Type);
			Image.sprite = itemConfig.Image;
			NameLabel.SetText(itemConfig.Name.LocalizedText);
			CountLabel.SetText(WalletManager.Instance.GetItemCount(Type));
			MineralButton.Clicked += OnMineralButton;
			MineralButton.Button.interactable = true;
		}

		public override void onHide()
		{
			MineralButton.Clicked -= OnMineralButton;
		}

		public void onUpdate()
		{
			CountLabel.SetText(WalletManager.Instance.GetItemCount(Type));
		}

		private void OnMineralButton(TutorialAwareButton _obj)
		{
			if (Clicked != null)
			{
				Clicked();
			}
		}
	}
}
