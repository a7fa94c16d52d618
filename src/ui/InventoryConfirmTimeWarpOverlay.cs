/*
 * Overlay for choosing between the TimeWarp_4h and TimeWarp_12h items. Init runs two
 * OfflineSimulator passes, over 14400 and 43200 seconds, from the current progress. It fills each
 * description with sectors gained, boss fights and boosted credits, then shows wallet counts and
 * sprite state. Pressing a button with stock reports that item as used through
 * InventoryConfirmOverlayConfig, and without stock it pushes a shop warning. The click catcher and
 * back key report false with None, and onObjectReleased removes what Init and Reset added.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using aldetor.balancing;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class InventoryConfirmTimeWarpOverlay : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		
		public Sprite EnabledButtonSprite;
		public Sprite DisabledButtonSprite;

		public LocalizableText Description4h;
		public LocalizableText Amount4h;
		public TutorialAwareButton Button4h;

		public LocalizableText Description12h;
		public LocalizableText Amount12h;
		public TutorialAwareButton Button12h;

		public IScreen ShopWarning;

		private InventoryConfirmOverlayConfig config;
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();

			Button4h.Clicked -= on4hButton;
			Button12h.Clicked -= on12hButton;
		}
		
		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		public override void Init(object _data)
		{
			config = _data as InventoryConfirmOverlayConfig;
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			
			// Set up like the time-warp branch of IdleRewardScreen. New bosses are fought, ship
			// stats carry only permanent boosts, and temporary boosts go in with their remaining
			// times. The spans match the ones that screen assigns for each item.
			OfflineSimulator sm = new OfflineSimulator();
			sm.SetSectorData(GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.HighestSector, GameProgressManager.Instance.LeftEnemiesInSector);
			sm.FightNewBosses = true;

			double mgDmgBase = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.MachineGun);
			double mgDmg = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(mgDmgBase, BoostQueryType.MachineGunDamage);
			double hullBase = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Hull);
			double hull = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(hullBase, BoostQueryType.Hull);
			sm.SetShipData(mgDmg, hull);

			sm.SetTemporaryBoostData(BoostManager.TemporaryBoostType.Credits_x2,  BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.Credits_x2));
			sm.SetTemporaryBoostData(BoostManager.TemporaryBoostType.MGDamage_x2, BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.MGDamage_x2));
			sm.SetTemporaryBoostData(BoostManager.TemporaryBoostType.HyperDrive,  BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.HyperDrive));
			
			sm.Simulate(14400d);

			// Only credits receive the drop boost for the preview. Dark matter is not shown.
			double idleMoney = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(sm.CollectedCredits, BoostQueryType.CreditsDrop);
			
			// Arguments fill the localized text in order: sectors gained as the raw difference
			// from the current sector, boss fights, then credits.
			Description4h.SetText( (sm.CurrentSector - GameProgressManager.Instance.CurrentSector).ToString(), sm.BossFights.Count.ToString(), GameUtil.DoubleToFormatedString(idleMoney) );

			// A second simulator with the same inputs runs the 43200-second span, reusing the ship
			// values computed for the first pass.
			OfflineSimulator sm12 = new OfflineSimulator();
			sm12.SetSectorData(GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.HighestSector, GameProgressManager.Instance.LeftEnemiesInSector);
			sm12.FightNewBosses = true;			
			sm12.SetShipData(mgDmg, hull);
			
			sm12.SetTemporaryBoostData(BoostManager.TemporaryBoostType.Credits_x2,  BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.Credits_x2));
			sm12.SetTemporaryBoostData(BoostManager.TemporaryBoostType.MGDamage_x2, BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.MGDamage_x2));
			sm12.SetTemporaryBoostData(BoostManager.TemporaryBoostType.HyperDrive,  BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.HyperDrive));
			
			sm12.Simulate(43200d);
			
			double idleMoney12 = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(sm12.CollectedCredits, BoostQueryType.CreditsDrop);
			
			Description12h.SetText( (sm12.CurrentSector - GameProgressManager.Instance.CurrentSector).ToString(), sm12.BossFights.Count.ToString(), GameUtil.DoubleToFormatedString(idleMoney12) );

			// Counts are read once per Init. An empty button stays clickable, and its handler
			// routes to the shop warning.
			int cnt = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_4h);
			Amount4h.SetText ( cnt );

			Button4h.Clicked += on4hButton;
			
			if (cnt > 0)
			{
				Button4h.Button.image.sprite = EnabledButtonSprite;
			}
			else 
			{
				Button4h.Button.image.sprite = DisabledButtonSprite;
			}

			int cnt12 = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_12h);
			Amount12h.SetText ( cnt12 );
			
			Button12h.Clicked += on12hButton;
			
			if (cnt12 > 0)
			{
				Button12h.Button.image.sprite = EnabledButtonSprite;
			}
			else 
			{
				Button12h.Button.image.sprite = DisabledButtonSprite;
			}			
		}

		/// <summary>
		/// The warning is popped when closed. Only the Shop result opens the booster shop, tagged
		/// with the Inventory source.
		/// </summary>
		private void showShopWarning()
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
		
		private void on12hButton(TutorialAwareButton _tutorialAwareButton)
		{
			// Stock is checked again at click time rather than taken from Init's count.
			if (WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_12h) > 0)
			{
				callCallback(true , WalletManager.ConsumableItemType.TimeWarp_12h);
			}
			else
			{
				showShopWarning();
			}
		}

		private void on4hButton(TutorialAwareButton _tutorialAwareButton)
		{
			if (WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.TimeWarp_4h) > 0)
			{
				callCallback(true , WalletManager.ConsumableItemType.TimeWarp_4h);
			}
			else
			{
				showShopWarning();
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
		
		/// <summary>
		/// Unlike the temporary boost overlay, this dismissal has no tutorial gate.
		/// </summary>
		private void onClickCatcher()
		{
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
