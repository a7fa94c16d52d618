/*
 * Plays a chest-opening reward sequence. Init takes a pooled 3D box, points the box camera at a
 * RenderTexture that RenderImage shows, and listens for box state changes. A click opens the box,
 * and once it is Opened, one token animation plays for each reward present in config.Rewards, in
 * RewardOrder. The end of each token starts the next one, and Update returns finished tokens to
 * the pool. After the last reward the summary overlay is pushed, and closing that overlay pops it
 * and fires the caller's ClosedCallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;

namespace aldetor.ui {
	public class ChestRewardScreen : IScreen, IPoolingAware {
		
		public class Config {
			public System.Action ClosedCallback;
			
			public Prefetchable Box;
			
			public Dictionary<WalletManager.ConsumableItemType, int> Rewards = new Dictionary<WalletManager.ConsumableItemType, int>();
		}
		
		/// <summary>
		/// Sets the play order of reward tokens: Radogen, Gradon, then Berium within a tier, with
		/// tier 1 first. Init and End are sentinels with no entry in rewardTypeLUT, and
		/// getNextReward relies on the values being consecutive.
		/// </summary>
		public enum RewardOrder {
			Init = 0,
			Radogen_T1 = 1,
			Gradon_T1 = 2,
			Berium_T1 = 3,
			Radogen_T2 = 4,
			Gradon_T2 = 5,
			Berium_T2 = 6,
			Radogen_T3 = 7,
			Gradon_T3 = 8,
			Berium_T3 = 9,
			End
		}
		
		public Button ClickCatcher;
		public RawImage RenderImage;
		public RectTransform Content;

		public Prefetchable ItemAnimation;

		public IScreen SummaryOverlay;

		private Config config;

		private RenderTexture renderTexture;
		private GameObject boxInstance;

		private LoopingFX currentFX;
		private List<LoopingFX> waitForDestroyList = new List<LoopingFX>();

		private RewardOrder rewardIdx;

		/// <summary>
		/// Maps each playable RewardOrder step to the mineral key that is looked up in
		/// config.Rewards.
		/// </summary>
		private static Dictionary<RewardOrder, WalletManager.ConsumableItemType> rewardTypeLUT = new Dictionary<RewardOrder, WalletManager.ConsumableItemType>()  {
			{RewardOrder.Berium_T1, WalletManager.ConsumableItemType.Berium_Dust},
			{RewardOrder.Berium_T2, WalletManager.ConsumableItemType.Berium_Shard},
			{RewardOrder.Berium_T3, WalletManager.ConsumableItemType.Berium_Core},
			{RewardOrder.Radogen_T1, WalletManager.ConsumableItemType.Radogen_Dust},
			{RewardOrder.Radogen_T2, WalletManager.ConsumableItemType.Radogen_Shard},
			{RewardOrder.Radogen_T3, WalletManager.ConsumableItemType.Radogen_Core},
			{RewardOrder.Gradon_T1, WalletManager.ConsumableItemType.Gradon_Dust},
			{RewardOrder.Gradon_T2, WalletManager.ConsumableItemType.Gradon_Shard},
			{RewardOrder.Gradon_T3, WalletManager.ConsumableItemType.Gradon_Core}
		};

		private void OnDestroy() {
			onObjectReleased(null);
		}

		/// <summary>
		/// Clears the displayed texture, detaches onBoxStateChanged and returns the box to the
		/// pool; OnDestroy runs this too. The RenderTexture field is kept, so the next Init reuses
		/// it.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject) {
			this.RenderImage.texture = null;
			if (boxInstance != null) {
				ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
				if (box != null) {
					box.StateChanged -= onBoxStateChanged;
				}
				PooledObjectManager.Instance.ReleaseObject(boxInstance.gameObject);
				boxInstance = null;
			}
		}

		public void Reset() {
			rewardIdx = RewardOrder.Init;
		}

		/// <summary>
		/// Steps down to the next of 2048, 1024, 512, 256 or 128 that is strictly smaller, and caps
		/// anything above 2048 at 2048. Values of 128 or less come back unchanged. Example: 1200
		/// gives 1024, and 1024 gives 512.
		/// </summary>
		private int nextSmallerPow2(int _val) {
			if (_val>2048) {
				return 2048;
			}
			if (_val>1024) {
				return 1024;
			}
			if (_val>512) {
				return 512;
			}
			if (_val>256) {
				return 256;
			}
			if (_val>128) {
				return 128;
			}

			return _val;
		}

		/// <summary>
		/// Tries the default format first, then RGB565 where supported. If both fail, it shrinks
		/// the height one step and rescales the width to keep the aspect ratio. Example: 1500x1200
		/// retries at 1280x1024 and then at 640x512, and returns null once the height would drop to
		/// 256.
		/// </summary>
		private RenderTexture getRenderTexture(int _width, int _height, int _depth) {
			float aspect = (float)_width/(float)_height;
			
			while (true) {
				renderTexture = new RenderTexture(_width, _height, _depth);
				if (renderTexture.Create()) {
					return renderTexture;
				}
				if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565)) {
					renderTexture = new RenderTexture(_width, _height, _depth, RenderTextureFormat.RGB565);
					if (renderTexture.Create()) {
						return renderTexture;
					}
				}
				_height = nextSmallerPow2(_height);
				_width = Mathf.RoundToInt(_height*aspect);
				if (_height<512) {
					return null;
				}
			}
		}

		public override void Init(object _data) {
			this.config = _data as Config;
            if (this.config != null) {
				if (renderTexture==null) {
					// Scales the image rect by the larger of the two screen-to-reference ratios,
					// doubled. Example: a 1920x1080 screen against 1280x720 gives ratio 1.5 and
					// scaler 3, so a 400x300 rect asks for 1200x900.
					Vector2 imageSize = RenderImage.rectTransform.rect.size;
					Vector2 referenceScaling = CanvasContext.GetCanvas<CanvasScaler>(CanvasContextType.MainMenu).referenceResolution;
					float ratioX = Screen.width/referenceScaling.x;
					float ratioY = Screen.height/referenceScaling.y;
					float ratio = Mathf.Max(ratioX, ratioY);

					float scaler = ratio*2f;
					
					renderTexture = getRenderTexture((int)(imageSize.x*scaler), (int)(imageSize.y*scaler), 16);
					Debug.Log("size: "+imageSize+" "+scaler);
				}
				RenderImage.texture = renderTexture;
				boxInstance = PooledObjectManager.Instance.GetObject(config.Box);
				ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
				Camera cam = box.Cam;
				cam.targetTexture = renderTexture;
				box.Reset();
				box.StateChanged += new System.Action<ChristmasBox3D.BoxState>(onBoxStateChanged);
				box.MarkUnlocked();
			}
		}
		
		private void onBoxStateChanged(ChristmasBox3D.BoxState _boxState) {
			if (_boxState == ChristmasBox3D.BoxState.Opened) {
				ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
				box.HideLabel();
				nextRewardAnim();
			}
		}
		
		private void nextRewardAnim() {
			WalletManager.ConsumableItemType type;
			int amount;
			rewardIdx = getNextReward(rewardIdx, out type, out amount);
			if (rewardIdx != RewardOrder.End) {
					GameObject go = PooledObjectManager.Instance.GetObject(ItemAnimation);
					if (go != null) {
						ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(type);
						if (itemConfig != null) {
							// Detaching and then re-parenting with worldPositionStays false puts
							// the pooled token under Content, where it is placed at Content's
							// local origin.
							go.transform.SetParent(null, false);
							go.transform.SetParent(Content, false);
							go.transform.localPosition = Vector3.zero;
							BossRewardGenericTokenFX token = go.GetComponent<BossRewardGenericTokenFX>();
							token.SetTokenImage(itemConfig.Image, amount);
							token.SetParticle(itemConfig.HudParticle, amount, HudPositionHelper.Type.HalloweenUI);
							// When the token's transaction runs, the wallet is notified of an
							// inventory change so that listeners can refresh the counts they show.
							token.SetTransaction(() => {
								WalletManager.Instance.NotifyInventoryChanged();
							});
							currentFX = token;
							currentFX.StateChanged += new Action<LoopingFX>(onFXStateChanged);
							currentFX.StartFx();

							ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
							if (box != null) {
								box.Reopen();
							}
						}
					}
			} else {
				ChestRewardSumaryScreen.Config cfg = new ChestRewardSumaryScreen.Config();
				foreach (var pair in this.config.Rewards) {
					cfg.Rewards.Add(pair.Key, pair.Value);
				}
				// The caller's callback is cleared before it is invoked, so it fires at most once
				// even if the summary closes again.
				cfg.ClosedCallback = () => {
					this.ScreenController.PopOverlay();
					if (this.config!=null && this.config.ClosedCallback!=null) {
						System.Action cb = this.config.ClosedCallback;
						this.config.ClosedCallback = null;
						cb();
					}
				};
				this.ScreenController.PushOverlay(this.SummaryOverlay, cfg);
			}
		}
		
		/// <summary>
		/// Walks forward from _idx and skips every step whose mineral is not in config.Rewards. It
		/// returns the first hit with its type and amount, or End with None and 0. Example: with
		/// only Gradon_Dust and Berium_Core present, Init yields Gradon_T1, then Berium_T3, then
		/// End.
		/// </summary>
		private RewardOrder getNextReward(RewardOrder _idx, out WalletManager.ConsumableItemType _item, out int _amount) {
			_item = WalletManager.ConsumableItemType.None;
			_amount = 0;
			while (true) {
				_idx = _idx+1;
				if (_idx==RewardOrder.End) {
					break;
				} else if (_idx!=RewardOrder.Init && _idx!=RewardOrder.End) {
					WalletManager.ConsumableItemType type = rewardTypeLUT[_idx];
					if (this.config.Rewards.ContainsKey(type)) {
						_item = type;
						_amount = this.config.Rewards[_item];
						break;
					}
				}
			}
			return _idx;
		}
		
		/// <summary>
		/// Once a token ends, it is unsubscribed and queued for release, and the next reward starts
		/// at once.
		/// </summary>
		private void onFXStateChanged(LoopingFX _loopingFx) {
			if (_loopingFx.State == LoopingFXState.Ended) {
				_loopingFx.StateChanged -= onFXStateChanged;
				waitForDestroyList.Add(_loopingFx);
				currentFX = null;
				
				nextRewardAnim();
			}
		}
		
		private void Update() {
			// Walks the list backward so that RemoveAt does not skip entries. A token goes back to
			// the pool only after it reaches Destroy, not when it reaches Ended.
			for (int i = waitForDestroyList.Count-1; i>=0; i--) {
				if (waitForDestroyList[i].State == LoopingFXState.Destroy) {
					PooledObjectManager.Instance.ReleaseObject(waitForDestroyList[i].gameObject);
					waitForDestroyList.RemoveAt(i);
				}
			}
		}
		
		private void checkScreenFadeOut() {
			if (currentFX == null && rewardIdx == RewardOrder.End && waitForDestroyList.Count == 0) {
				if (this.config != null && this.config.ClosedCallback != null) {
					System.Action cb = this.config.ClosedCallback;
					this.config.ClosedCallback = null;
					cb();
				}
			}
		}

		public override void Show(bool _firstTime) {
			this.ClickCatcher.onClick.AddListener(onClickCatcher);
		}
		
		/// <summary>
		/// A click opens a closed box. While the box is open, a click fades out the current token,
		/// and the end of that token advances to the next reward.
		/// </summary>
		private void onClickCatcher() {
			if (boxInstance != null) {
				ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
				if (box != null) {
					if (box.State == ChristmasBox3D.BoxState.Closed) {
						box.Open();
					}
					
					if (box.State == ChristmasBox3D.BoxState.Opened) {
						if (currentFX != null) {
							currentFX.TriggerFadeOut();
						}
					}
				}
			}
		}
		
		public override void FadeIn(Action _callback) {
			_callback();
		}

		public override void FadeOut(Action _callback) {
			_callback();
		}

		public override SerializableData Serialize() {
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data) {

		}
	}
}
