/*
 * Mineral converter screen: the user picks a source mineral tile, and the combine buttons trade
 * ConvertFactor units of it for one unit of the next tier through an ItemConverterTransaction.
 * Selecting a source goes through SetSourceMineral, which updates the animation view and enables
 * the buttons only when at least ConvertFactor units are held. Combine One converts one batch
 * directly, while Combine All first pushes the confirmation overlay with the totals. After a
 * transaction is applied, blockButtons stays set until the animation ends, and then counts and
 * buttons are refreshed. Init subscribes tile and button clicks, Reset registers the back button
 * and click catcher and shows the tiles, and onObjectReleased undoes both.
 */
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ResourceConverterScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		
		public TutorialAwareButton CombineAllButton;
		public TutorialAwareButton CombineOneButton;
		
		public ResourceConverterAnimUI AnimationUI;

		public IScreen ConfirmOverlay;
		
		[Header("Minerals")]
		public ResourceConverterMineralUI RadogenDust;
		public ResourceConverterMineralUI RadogenShard;
		public ResourceConverterMineralUI RadogenCore;
		public ResourceConverterMineralUI GradonDust;
		public ResourceConverterMineralUI GradonShard;
		public ResourceConverterMineralUI GradonCore;
		public ResourceConverterMineralUI BeriumDust;
		public ResourceConverterMineralUI BeriumShard;
		public ResourceConverterMineralUI BeriumCore;

		public class Config
		{
			public System.Action ClosedCallback;
		}

		private Config config;
		/// <summary>
		/// Source units used up per destination unit; it drives both the interactable check and the
		/// transaction amounts.
		/// </summary>
		private int ConvertFactor = 15;
		/// <summary>
		/// Set while a conversion animation runs, so repeated clicks cannot start another
		/// transaction before the counts are refreshed.
		/// </summary>
		private bool blockButtons = false;

		public void onObjectReleased(GameObject _releasedObject)
		{
			CombineOneButton.Clicked -= onCombineOneButton;
			CombineAllButton.Clicked -= onCombineAllButton;

			RadogenDust.Clicked -= onRadogenDust;
			RadogenShard.Clicked -= onRadogenShard;
			GradonDust.Clicked -= onGradonDust;
			GradonShard.Clicked -= onGradonShard;
			BeriumDust.Clicked -= onBeriumDust;
			BeriumShard.Clicked -= onBeriumShard;

			// Core tiles are wired to the shard handlers, so clicking a core selects the shard
			// that converts into it; removal must name those same handlers.
			RadogenCore.Clicked -= onRadogenShard;
			GradonCore.Clicked -= onGradonShard;
			BeriumCore.Clicked -= onBeriumShard;
			
			RadogenDust.onHide();
			RadogenShard.onHide();
			RadogenCore.onHide();
			GradonDust.onHide();
			GradonShard.onHide();
			GradonCore.onHide();
			BeriumDust.onHide();
			BeriumShard.onHide();
			BeriumCore.onHide();

			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			RadogenDust.onShow();
			RadogenShard.onShow();
			RadogenCore.onShow();
			GradonDust.onShow();
			GradonShard.onShow();
			GradonCore.onShow();
			BeriumDust.onShow();
			BeriumShard.onShow();
			BeriumCore.onShow();
			
			// Cleared on reuse, since otherwise only the animation callback clears it.
			blockButtons = false;
		}
		
		private void onClickCatcher()
		{
			CallClosedCallback();
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		void CallClosedCallback()
		{
			if (config != null && config.ClosedCallback != null)
			{
				var action = config.ClosedCallback;
				config.ClosedCallback = null;
				action();
			}
		}


		void SetSourceMineral(WalletManager.ConsumableItemType _type)
		{
			AnimationUI.SetSourceMineral(_type);
			// With no source both buttons are disabled; otherwise both need at least ConvertFactor
			// units, e.g. 14 dust disables them and 15 enables them.
			if (_type == WalletManager.ConsumableItemType.None)
			{
				CombineAllButton.Button.interactable = false;
				CombineOneButton.Button.interactable = false;
			}
			else
			{
				var i = WalletManager.Instance.GetItemCount(_type);
				CombineAllButton.Button.interactable = i >= ConvertFactor;
				CombineOneButton.Button.interactable = i >= ConvertFactor;
			}
		}
		
		public override void Init(object _data)
		{
			config = _data as Config;

			RadogenDust.Clicked += onRadogenDust;
			RadogenShard.Clicked += onRadogenShard;
			GradonDust.Clicked += onGradonDust;
			GradonShard.Clicked += onGradonShard;
			BeriumDust.Clicked += onBeriumDust;
			BeriumShard.Clicked += onBeriumShard;
			
			RadogenCore.Clicked += onRadogenShard;
			GradonCore.Clicked += onGradonShard;
			BeriumCore.Clicked += onBeriumShard;

			CombineOneButton.Clicked += onCombineOneButton;
			CombineAllButton.Clicked += onCombineAllButton;
		}

		private void onCombineAllButton(TutorialAwareButton _obj)
		{
			if (blockButtons)
			{
				return;
			}
			
			// Whole batches only: with 47 units and a factor of 15, integer division gives
			// destCount 3 and sourceCount 45, leaving 2 units unconverted.
			var destCount = Mathf.FloorToInt(WalletManager.Instance.GetItemCount(AnimationUI.SourceType) / ConvertFactor);
			var sourceCount = destCount * ConvertFactor;
			
			var c = new ResourceConverterConfirmOverlay.Config();
			c.SourceType = AnimationUI.SourceType;
			c.SourceCount = sourceCount;
			c.DestinationType = AnimationUI.DestinationType;
			c.DestinationCount = destCount;
			// The overlay is popped whatever the answer; the transaction is built and applied only
			// on yes and only if CanApply accepts it, otherwise nothing changes.
			c.ClosedCallback = _convert =>
			{
				ScreenController.PopOverlay();
				if (_convert)
				{
					var transaction = new ItemConverterTransaction("MineralConverter", AnimationUI.SourceType, sourceCount, AnimationUI.DestinationType, destCount);
					if (TransactionDBManager.Instance.CanApply(transaction))
					{
						TransactionDBManager.Instance.ApplyTransaction(transaction);
						blockButtons = true;
						// The animation callback unblocks the buttons and refreshes every tile
						// count and both button states.
						AnimationUI.StartAnim(() =>
						{
							blockButtons = false;
							updateCounts();
						});
						
					}
				}
			};
			
			ScreenController.PushOverlay(ConfirmOverlay, c);
			
		}

		private void onCombineOneButton(TutorialAwareButton _obj)
		{
			if (blockButtons)
			{
				return;
			}
			
			// One batch is ConvertFactor source units for one destination unit; if CanApply
			// rejects it, nothing is applied and the buttons stay unblocked.
			var transaction = new ItemConverterTransaction("MineralConverter", AnimationUI.SourceType, ConvertFactor, AnimationUI.DestinationType, 1);
			if (TransactionDBManager.Instance.CanApply(transaction))
			{
				TransactionDBManager.Instance.ApplyTransaction(transaction);
				blockButtons = true;
				AnimationUI.StartAnim(() =>
				{
					blockButtons = false;
					updateCounts();
				});
			
			}
		}

		void updateCounts()
		{
			RadogenDust.onUpdate();
			RadogenShard.onUpdate();
			RadogenCore.onUpdate();
			GradonDust.onUpdate();
			GradonShard.onUpdate();
			GradonCore.onUpdate();
			BeriumDust.onUpdate();
			BeriumShard.onUpdate();
			BeriumCore.onUpdate();

			// Same enable rule as SetSourceMineral, checked again against the count after
			// conversion.
			if (AnimationUI.SourceType == WalletManager.ConsumableItemType.None)
			{
				CombineAllButton.Button.interactable = false;
				CombineOneButton.Button.interactable = false;
			}
			else
			{
				var i = WalletManager.Instance.GetItemCount(AnimationUI.SourceType);
				CombineAllButton.Button.interactable = i >= ConvertFactor;
				CombineOneButton.Button.interactable = i >= ConvertFactor;
			}
		}

		private void onBeriumShard()
		{
			SetSourceMineral(WalletManager.ConsumableItemType.Berium_Shard);

		}

		private void onBeriumDust()
		{
			SetSourceMineral(WalletManager.ConsumableItemType.Berium_Dust);

		}

		private void onGradonShard()
		{
			SetSourceMineral(WalletManager.ConsumableItemType.Gradon_Shard);
		}

		private void onGradonDust()
		{
			SetSourceMineral(WalletManager.ConsumableItemType.Gradon_Dust);
		}

		private void onRadogenShard()
		{
			SetSourceMineral(WalletManager.ConsumableItemType.Radogen_Shard);
		}

		private void onRadogenDust()
		{
			SetSourceMineral(WalletManager.ConsumableItemType.Radogen_Dust);
		}

		public override void Show(bool _firstTime)
		{
			// Every show starts with no source, so the animation view is empty and both combine
			// buttons stay disabled until a tile is picked.
			SetSourceMineral(WalletManager.ConsumableItemType.None);
		}
		
		public override void FadeIn(System.Action _callback)
		{
			_callback();
		}

		public override void FadeOut(System.Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			var result = new SerializableData(1);
			return result;
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
