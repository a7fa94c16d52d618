/*
 * Inventory entry for the BountyRush_x5 item. Its use button opens one of three overlays on the
 * parent screen's ScreenController. Update refreshes the button sprite and the remaining rush
 * count every frame. The click handler is added in OnReset and removed in OnObjectReleased, so a
 * pooled instance starts clean.
 */
using UnityEngine;
using UnityEngine.UI;

using aldetor.transaction;
using aldetor.util;


namespace aldetor.ui
{
	public class InventoryBountyRushUI : InventorySubUI
	{

		public IScreen ConfirmScreen;
		public TutorialAwareButton UseButton;
		public LocalizableText TimeLeft;

		public Sprite ButtonEnabledSprite;
		public Sprite ButtonDisabledSprite;

		public IScreen NotStackableWarning;
	    public IScreen ShopWarning;
	    


		public override void OnReset ()
		{
			UseButton.Clicked += onUseButton;
			updateButtonState();
		}

		public override void OnObjectReleased ()
		{
			UseButton.Clicked -= onUseButton;
		}


		private int getItemCount()
		{

			WalletManager w = WalletManager.Instance;
			return w.GetItemCount(WalletManager.ConsumableItemType.BountyRush_x5);
		}
		
		/// <summary>
		/// An active rush blocks use even when items are in stock. Only after that is stock
		/// checked, routing to either the shop warning or the confirm overlay.
		/// </summary>
		private void onUseButton(TutorialAwareButton _tutorialAwareButton)
		{
			IScreen s = GetComponentInParent<IScreen>();
			ScreenController sc = s.ScreenController;

			//check if item is active 
			if (BountyRushContext.Instance.IsActive == true) {
			
				SimpleWarningOverlay.Config c = new SimpleWarningOverlay.Config();
				c.ClosedCallback = () => {
					sc.PopOverlay();
				};
				sc.PushOverlay(NotStackableWarning, c);
				return;
			}
			
			if (getItemCount() <= 0)
			{
				//show not have item warning
				InventoryShopWarning.Config c = new InventoryShopWarning.Config();
				c.ClosedCallback = (InventoryShopWarning.Result _result) => 
				{
					sc.PopOverlay();
					
					if (_result == InventoryShopWarning.Result.Shop)
					{
						ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "Inventory");
					}
				};
				sc.PushOverlay(ShopWarning, c);
			}
			else
			{
				
				InventoryConfirmOverlayConfig c = new InventoryConfirmOverlayConfig();
				
				c.ClosedCallback = (bool _used, WalletManager.ConsumableItemType _item) => 
				{
					sc.PopOverlay();

					if(_used && _item == WalletManager.ConsumableItemType.BountyRush_x5)
					{
						// A base of 5 rushes, raised by boosts and truncated, e.g. 7.8 becomes 7.
						// It is applied only when the overlay reports this item as used.
						double count = BoostHelper.CalculateBoostedValue(5d, BoostQueryType.BountyRushCount);
						UseBountyRushTransaction tr = new UseBountyRushTransaction(_item, (int)count);
						TransactionDBManager.Instance.ApplyTransaction(tr);
						notifyClosed();
					}
				};

				sc.PushOverlay(ConfirmScreen, c);
			}
			
		}

		private void updateButtonState()
		{
			// Shows the disabled look when out of stock or while a rush runs. The button still
			// takes clicks, and onUseButton then shows the matching warning.
			if (getItemCount() <= 0 || BountyRushContext.Instance.IsActive == true) {
				UseButton.Button.image.sprite = ButtonDisabledSprite;
			} else {
				UseButton.Button.image.sprite = ButtonEnabledSprite;
			}

			// The remaining-count label is hidden at zero.
			int count = BountyRushContext.Instance.RushCount;
			if (count > 0) {
				TimeLeft.SetText( count );
				TimeLeft.gameObject.SetActive (true);
			} else {
				TimeLeft.gameObject.SetActive (false);
			}
		}

		void Update()
		{
			updateButtonState();
		}
	}
}
