/*
 * Event chest screen showing a 3D box rendered into a texture. Reset wires the back button, the
 * click catcher and the button handlers, and creates the render texture. Init then takes a pooled
 * box, points its camera at that texture and listens to its state. Tapping Take with enough tokens
 * applies a reward transaction and opens the box. When the box reports Opened, the cached rewards
 * are pushed as a payout overlay, and closing it closes the box. Back at Closed, the price is
 * refreshed for the next tier. onObjectReleased undoes Reset and Init and returns the box to the
 * pool.
 */
using System.Collections.Generic;
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
	public class RegularEventChestScreen : IScreen, IPoolingAware
	{
		[Header("UI")]
		public Button ClickCatcher;

		public TutorialAwareButton TakeButton;

		public TutorialAwareButton ShopButton;

		public ItemCountUI BalanceUI;

		public Highlight NotEnoughKeys;

		[Header("3D UI")]
		public RawImage RenderImage;

		[Header("Screens")]
		public IScreen MultiRewardFX;

		private EventScreenConfig config;

		/// <summary>
		/// Created only on the first Reset and kept across pool reuse, so its size comes from the
		/// screen at that moment.
		/// </summary>
		private RenderTexture renderTexture;

		private GameObject boxInstance;

		private List<EventRewardEntry> cachedReward;

		private void OnDestroy()
		{
			// Runs the release cleanup so that destroying the object also drops the back-button
			// and click handlers.
			onObjectReleased(null);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();
			RenderImage.texture = null;
			if(boxInstance != null)
			{
				ChristmasBox3D box3D = boxInstance.GetComponent<ChristmasBox3D>();
				if(box3D != null)
				{
					// The handler is detached before the box goes back to the pool.
					box3D.StateChanged -= onBoxStateChanged;
				}
				PooledObjectManager.Instance.ReleaseObject(boxInstance.gameObject);
				boxInstance = null;
			}

			TakeButton.Clicked -= onTakeButton;
			
			if(ShopButton != null)
			{
				ShopButton.Clicked -= onShopButton;
			}

			cachedReward = null;
		}

		public void Reset()
		{
			// Everything added here is removed again in onObjectReleased, so Reset and release
			// must alternate.
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.AddListener(onClickCatcher);

			if(renderTexture == null)
			{
				Vector2 canvasSize = RenderImage.rectTransform.rect.size;
				Vector2 referenceResolution = CanvasContext.GetCanvas<CanvasScaler>(CanvasContextType.MainMenu).referenceResolution;

				float s1 = Screen.width / referenceResolution.x;
				float s2 = Screen.height / referenceResolution.y;
				// Scale is twice the larger screen-to-reference ratio. For example, a 2160x1080
				// screen with a 1080x1920 reference gives s1 = 2 and s2 = 0.5625, so scale is 4; a
				// 500x400 image then gets a 2000x1600 texture with a 16-bit depth buffer.
				float scale = Mathf.Max(s1, s2) * 2;
				renderTexture = new RenderTexture((int)(canvasSize.x * scale), (int)(canvasSize.y * scale), 16);
			}
			RenderImage.texture = renderTexture;

			TakeButton.Clicked += onTakeButton;
			
			if(ShopButton != null)
			{
				ShopButton.Clicked += onShopButton;
			}
		}

		private void onShopButton(TutorialAwareButton _tutorialAwareButton)
		{
			ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Premium, "Christmas_Chest");
		}

		private void onTakeButton(TutorialAwareButton tutorialAwareButton)
		{
			ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
			// Only a Closed box can be taken, so repeated taps during the open animation
			// cannot claim twice.
			if(box != null && box.State == ChristmasBox3D.BoxState.Closed)
			{
				// The reward tier is picked by the taken-reward index stored in this event's
				// statistics, and its NeededTokens is the price.
				int takenReward = TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.EventConfig.Id);
				EventReward eventReward = config.EventConfig.GetReward(takenReward);
				// The reward list is cached before the token check; onBoxStateChanged reads it
				// once the box is Opened.
				cachedReward = eventReward.GetRewards(TransactionDBManager.Instance.ShipData);
				if (WalletManager.Instance.GetItemCount(config.EventConfig.Token) >= eventReward.NeededTokens)
				{
					TakeEventRewardTransaction_v2 takeEventTransaction = new TakeEventRewardTransaction_v2(config.EventConfig.Id, config.EventConfig.name, takenReward);
					takeEventTransaction.SetUsedTokens(config.EventConfig.Token, eventReward.NeededTokens);

					for (int i = 0; i < eventReward.Rewards.Count; i++)
					{
						// Each entry is exchanged against ship data and added to the transaction
						// by its type; other types are not added.
						EventRewardEntry reward = eventReward.Rewards[i].GetExchangedEntry(TransactionDBManager.Instance.ShipData);
						if(reward.Type == EventRewardType.Currency)
						{
							takeEventTransaction.AddCurrency(reward.Currency, reward.Amount);
						}
						else if(reward.Type == EventRewardType.Items)
						{
							takeEventTransaction.AddItem(reward.ItemType, (int) reward.Amount);
						}
						else if(reward.Type == EventRewardType.ShipParts)
						{
							takeEventTransaction.AddFragments(reward.ShipPart.Id, (int) reward.Amount);
						}
					}
					// The transaction is applied before the open animation starts.
					TransactionDBManager.Instance.ApplyTransaction(takeEventTransaction);
					WalletManager.Instance.NotifyInventoryChanged();

					box.Open();
				}
				else
				{
					// Not enough tokens: the box wobbles and the warning highlight pulses, and
					// nothing is applied.
					box.Wobble();
					NotEnoughKeys.Pulse();
				}
			}
		}

		private void onBoxStateChanged(ChristmasBox3D.BoxState _state)
		{
			// Closed is reached again after the box closes, so the price and lock state are
			// refreshed for the next reward tier.
			if(_state == ChristmasBox3D.BoxState.Closed)
			{
				updateUI();
			}

			if(_state == ChristmasBox3D.BoxState.Opened)
			{
				MultiRewardFX.Config multiConfig = new MultiRewardFX.Config();
				// Each cached reward becomes one overlay entry with image, amount, HUD particle
				// and target, plus a callback that notifies the matching wallet or ship manager.
				foreach(EventRewardEntry reward in cachedReward)
				{
					if(reward.Type == EventRewardType.Currency)
					{
						ItemConfig currencyConfig = ItemManager.Instance.GetConfigByType(reward.Currency);
						multiConfig.AddReward(currencyConfig.Image, reward.Amount, currencyConfig.HudParticle, currencyConfig.HudParticleTarget, false, () =>
						{
							// The foreach variable is fresh on each pass, so each callback sees
							// its own reward. Only the matching currency's increase is announced.
							if (reward.Currency == WalletManager.Currency.Credits)
							{
								WalletManager.Instance.NotifyCreditsIncreased(reward.Amount);
							}
							if (reward.Currency == WalletManager.Currency.Crystals)
							{
								WalletManager.Instance.NotifyCrystalsIncreased(reward.Amount);
							}
							if (reward.Currency == WalletManager.Currency.DarkMatter)
							{
								WalletManager.Instance.NotifyDarkMatterIncreased(reward.Amount);
							}
						});
					}
					else if(reward.Type == EventRewardType.Items)
					{
						ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(reward.ItemType);
						multiConfig.AddReward(itemConfig.Image, reward.Amount, itemConfig.HudParticle, itemConfig.HudParticleTarget, false, () =>
						{
							WalletManager.Instance.NotifyInventoryChanged();
						});
					}
					else if(reward.Type == EventRewardType.ShipParts)
					{
						// Ship part icons are loaded synchronously before the sprite is read, and
						// these entries pass true where the others pass false.
						AssetCache.Instance.EnsureSync(reward.ShipPart.PartIcon);
						Sprite shipPartSprite = AssetCache.Instance.GetObject<Sprite>(reward.ShipPart.PartIcon);
						ItemConfig itemConfig = ItemManager.Instance.ShipPartConfig;
						multiConfig.AddReward(shipPartSprite, reward.Amount, itemConfig.HudParticle, itemConfig.HudParticleTarget, true, () =>
						{
							ShipManager.Instance.NotifyShipFragmentsChanged();
						});
					}
				}

				// Closing the payout overlay pops it and closes the box, which leads back to
				// Closed and a UI refresh.
				multiConfig.ClosedCallback = () =>
				{
					cachedReward = null;
					ScreenController.PopOverlay();
					ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
					// The box is closed only if it is still Opened.
					if(box != null && box.State == ChristmasBox3D.BoxState.Opened)
					{
						box.Close();
					}
				};

				ScreenController.PushOverlay(MultiRewardFX, multiConfig);
			}
		}

		private void onClickCatcher()
		{
			if(config != null && config.ClosedCallback != null)
			{
				// The callback is cleared before it is invoked, so a later click or back press
				// finds it null and does nothing.
				Action<bool> closedCallback = config.ClosedCallback;
				config.ClosedCallback = null;
				closedCallback(false);
			}
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		public override void Init(object _data)
		{
			// Data that is not an EventScreenConfig leaves config null; then no box is taken, and
			// updateUI does nothing.
			config = _data as EventScreenConfig;
			if(config!=null)
			{
				if(BalanceUI != null)
				{
					BalanceUI.SetItemType(config.EventConfig.Token);
				}

				AssetCache.Instance.EnsureSync(config.EventConfig.Box3dObject);
				Prefetchable box3DPrefabRef = AssetCache.Instance.GetObject<Prefetchable>(config.EventConfig.Box3dObject);
				boxInstance = PooledObjectManager.Instance.GetObject(box3DPrefabRef);
				ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
				Camera boxCamera = box.Cam;
				// Uses the texture made in Reset, so Reset has to run before Init.
				boxCamera.targetTexture = renderTexture;

				box.Reset();
				// Subscribed after box.Reset; onObjectReleased removes this handler.
				box.StateChanged += onBoxStateChanged;
			}
			updateUI();
		}

		private void updateUI()
		{
			if(config != null)
			{
				int takenReward = TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.EventConfig.Id);
				EventReward reward = config.EventConfig.GetReward(takenReward);
				ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
				if(box != null)
				{
					box.SetPrice(GameUtil.DoubleToFormatedString(reward.NeededTokens));
				}
				
				// The price shown always matches the current tier, while this step only ever marks
				// the box unlocked.
				if(WalletManager.Instance.GetItemCount(config.EventConfig.Token) >= reward.NeededTokens)
				{
					box.MarkUnlocked();
				}
			}
		}

		public override void Show(bool _firstTime)
		{
		}

		public override void FadeIn(Action _callback)
		{
			// No transition: the callback runs at once, and FadeOut does the same.
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			// Empty data is returned, and Deserialize restores nothing.
			return new SerializableData();
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
