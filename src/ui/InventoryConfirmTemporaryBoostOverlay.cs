/*
 * Overlay listing temporary boost items from the inspector-set Buttons list, each with its wallet
 * count. Pressing an item in stock reports true with that item type through
 * InventoryConfirmOverlayConfig. Pressing one out of stock pushes a shop warning, whose Shop
 * result opens the booster shop. The click catcher and back key report false with None. Listeners
 * added in Init and Reset are removed in onObjectReleased.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.util;
using aldetor.transaction;

namespace aldetor.ui
{
	public class InventoryConfirmTemporaryBoostOverlay : IScreen, IPoolingAware
	{
		[Serializable]
		public class Entry
		{
			public WalletManager.ConsumableItemType Type;
			public LocalizableText Amount;
			public TutorialAwareButton Button;
		}
		
		public Button ClickCatcher;
		
		public List<Entry> Buttons = new List<Entry>();

		public Sprite EnabledButtonSprite;
		public Sprite DisabledButtonSprite;

		public IScreen ShopWarning;

		private InventoryConfirmOverlayConfig config;
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();
			
			for (int i = 0; i < Buttons.Count; i++)
			{
				Buttons[i].Button.Clicked -= onButton;
			}
		}
		
		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		public override void Init(object _data)
		{
			config = _data as InventoryConfirmOverlayConfig;
			
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			for (int i = 0; i < Buttons.Count; i++)
			{
				Entry e = Buttons[i];
				// Counts are read once per Init. The sprite only signals stock, and the button
				// stays clickable.
				int cnt = WalletManager.Instance.GetItemCount(e.Type);
				e.Amount.SetText( cnt );

				if (cnt <= 0)
				{
					e.Button.Button.image.sprite = DisabledButtonSprite;
				}
				else 
				{
					e.Button.Button.image.sprite = EnabledButtonSprite;
				}
				
				e.Button.Clicked += onButton;
			}
		}

		/// <summary>
		/// Finds the entry by its button and rechecks stock at click time, so an item used up after
		/// Init leads to the shop warning.
		/// </summary>
		private void onButton(TutorialAwareButton _tutorialAwareButton)
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				Entry e = Buttons[i];
				if (e.Button == _tutorialAwareButton)
				{
					if (WalletManager.Instance.GetItemCount(e.Type) > 0)
					{
						callCallback(true , e.Type );
					}
					else
					{
						InventoryShopWarning.Config c = new InventoryShopWarning.Config();
						c.ClosedCallback = (InventoryShopWarning.Result _result) => 
						{
							ScreenController.PopOverlay();
							
							if (_result == InventoryShopWarning.Result.Shop)
							{
								ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "Inventory");

							}
						};
						ScreenController.PushOverlay(ShopWarning, c);
					}
				}
			}
		}
		
		public override void Show(bool _firstTime)
		{
		}
		
		private void callCallback(bool _used,WalletManager.ConsumableItemType _item)
		{
			if (config != null)
			{
				config.CallClosedCallback(_used,_item);
			}
		}
		
		private void onBackButton()
		{
			onClickCatcher();
		}
		
		private void onClickCatcher()
		{
			// Dismissal is skipped while the tutorial disallows the CLICKCATCHER button, and this
			// also blocks the back key.
			if (TutorialManager.Instance.IsButtonAllowed ("CLICKCATCHER"))
				callCallback(false , WalletManager.ConsumableItemType.None);
		}
		
		public override void FadeIn(Action _callback)
		{
			_callback();
		}
		
		public override void FadeOut(Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			SerializableData data = new SerializableData(1);
			
			return data;
		}
		
		public override void Deserialize(SerializableData _data)
		{
			
		}	
	}
}
