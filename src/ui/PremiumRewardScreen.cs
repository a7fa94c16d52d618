/*
 * Plays a queued sequence of reward animations on a UI screen, driven by a Config that callers
 * fill with amounts, extra data and transaction callbacks. Show picks and starts an intro effect;
 * when that intro reaches its loop state, rewards play one at a time in AnimOrder order, each
 * pulled from the pool and started by triggerNextReward. Each finished effect moves to a wait list
 * until it reports Destroy, and Update then returns it to the pool. Once every reward is done and
 * all effects are released, the extra transactions run and the intro fades out, which finally
 * fires EndedCallback. Taps and the back button either fast-forward the current effect or end its
 * loop.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using aldetor.config;
using aldetor.eventbus;

namespace aldetor.ui
{
	public class PremiumRewardScreen : IScreen, IPoolingAware
	{
		/// <summary>
		/// Playback order of reward kinds: triggerNextReward walks these values as integers from 0
		/// upward, so reordering members changes the order rewards appear in. Done ends the
		/// sequence; Config has no setter for Opening, so playback always skips it.
		/// </summary>
		public enum AnimOrder
		{
			Crystals = 0,
			DarkMatter,
			TimeWarp,
			HyperDrive,
			BountyRush,
			ReapirKit,
			Creditsx2Item,
			MGDamagex2Item,
			Ability,
			ShipPart,
			AdvancedToken,
			EliteToken,
			Scrap,
			PermanentCreditsx2,
			PermanentDamagex2,
			PermanentChristmasXP,
			Credits,
			EventToken,
			EventEnergy,
			DailyEnergy,
			EP,
			EPCircle,
			Speedup,
			Opening,
			Done
		};

		/// <summary>
		/// Selects which pooled intro effect Show spawns; BossDefeated also turns on the timed
		/// auto-close in Update.
		/// </summary>
		public enum IntroType
		{
			Purchase = 0,
			DailyRaffle = 1,
			BossDefeated = 2,
			IdleLoot = 3,
			DimensionJump = 4,
			GenericReward = 5
		};

		/// <summary>
		/// One queued reward: the amount shown, an optional payload read back through GetExtra, and
		/// the callback handed to the effect.
		/// </summary>
		public class ConfigEntry
		{
			public double Amount;
			public Action Transaction;
			public object Extra;
		}

		public class EventTokenExtraData
		{
			public Sprite Icon;
			public Prefetchable Particle;
			public int Count;
			public HudPositionHelper.Type Target;
		};

		public class EPExtraData
		{
			public float From;
			public float Increment;
			public float Needed;
			public bool WithReward;
			public Sprite RewardImage;
			public Prefetchable Particle;
			public HudPositionHelper.Type Target;
			public WalletManager.ConsumableItemType EPItemType;
			public WalletManager.ConsumableItemType EPDoublerType;
			public bool EPDoublerUsed;
		}

		/// <summary>
		/// Builder for a reward run, filled by the Set methods before the Config is passed to Init.
		/// A kind may hold several entries; they play in the order they were added.
		/// </summary>
		public class Config
		{
			/// <summary>
			/// Keyed by reward kind; each list holds that kind's entries in insertion order, and
			/// subIdx in the screen indexes into it.
			/// </summary>
			private Dictionary<AnimOrder, List<ConfigEntry>> entries = new Dictionary<AnimOrder, List<ConfigEntry>>();
			/// <summary>
			/// Callbacks with no animation of their own; checkScreenFadeOut runs them in order once
			/// every reward has finished.
			/// </summary>
			private List<Action> otherTransactions = new List<Action>();

			/// <summary>
			/// Invoked after the intro effect ends and has been returned to the pool.
			/// </summary>
			public Action EndedCallback;
			public bool fastMode;
			public IntroType Intro;

			/// <summary>
			/// Appends rather than replaces, so calling the same setter twice queues two separate
			/// animations of that kind.
			/// </summary>
			private void setData(AnimOrder _order, double _amount, object _extra, Action _transaction)
			{
				ConfigEntry newEntry = new ConfigEntry();
				newEntry.Amount = _amount;
				newEntry.Transaction = _transaction;
				newEntry.Extra = _extra;

				if(!entries.ContainsKey(_order))
				{
					entries.Add(_order, new List<ConfigEntry>());
				}
				entries[_order].Add(newEntry);
			}

			public void SetCrystals(double _amount, Action _transaction)
			{
				setData(AnimOrder.Crystals, _amount, null, _transaction);
			}

			public void SetCredits(double _amount, Action _transaction)
			{
				setData(AnimOrder.Credits, _amount, null, _transaction);
			}

			public void SetDarkMatter(double _amount, Action _transaction)
			{
				setData(AnimOrder.DarkMatter, _amount, null, _transaction);
			}

			public void SetHyperDrive(double _amount, Action _transaction)
			{
				setData(AnimOrder.HyperDrive, _amount, null, _transaction);
			}

			public void SetReapirKits(double _amount, Action _transaction)
			{
				setData(AnimOrder.ReapirKit, _amount, null, _transaction);
			}

			/// <summary>
			/// Ability rewards always count as one; the ability config travels as the extra
			/// payload.
			/// </summary>
			public void SetAbility(PlayerShipAbilityConfig _ability, Action _transaction)
			{
				setData(AnimOrder.Ability, 1, _ability, _transaction);
			}

			public void SetShipPart(ShipPartConfig _part, double _amount, Action _transaction)
			{
				setData(AnimOrder.ShipPart, _amount, _part, _transaction);
			}

			/// <summary>
			/// The count is stored twice, as the entry amount and inside the extra data, and
			/// GetEffect reads the copy in the extra data for the token image and particles.
			/// </summary>
			public void SetEventToken(Sprite _icon, int _amount, Prefetchable _particle, HudPositionHelper.Type _target, Action _transaction)
			{
				EventTokenExtraData eData = new EventTokenExtraData();
				eData.Icon = _icon;
				eData.Particle = _particle;
				eData.Count = _amount;
				eData.Target = _target;
				setData(AnimOrder.EventToken, _amount, eData, _transaction);
			}

			public void SetScrap(double _amount, Action _transaction)
			{
				setData(AnimOrder.Scrap, _amount, null, _transaction);
			}

			public void SetDoubleCredits(double _amount, Action _transaction)
			{
				setData(AnimOrder.Creditsx2Item, _amount, null, _transaction);
			}

			public void SetDoubleMGDamage(double _amount, Action _transaction)
			{
				setData(AnimOrder.MGDamagex2Item, _amount, null, _transaction);
			}

			public void SetBountyRush(double _amount, Action _transaction)
			{
				setData(AnimOrder.BountyRush, _amount, null, _transaction);
			}

			public void SetTimeWarp(double _amount, Action _transaction)
			{
				setData(AnimOrder.TimeWarp, _amount, null, _transaction);
			}

			public void SetAdvancedToken(double _amount, Action _transaction)
			{
				setData(AnimOrder.AdvancedToken, _amount, null, _transaction);
			}

			public void SetEliteToken(double _amount, Action _transaction)
			{
				setData(AnimOrder.EliteToken, _amount, null, _transaction);
			}

			public void SetPermanentCredits2x(Action _transaction)
			{
				setData(AnimOrder.PermanentCreditsx2, 1, null, _transaction);
			}

			public void SetPermanentDamage2x(Action _transaction)
			{
				setData(AnimOrder.PermanentDamagex2, 1, null, _transaction);
			}

			/// <summary>
			/// Only the image and particle are set here; the amount is fixed at one, and GetEffect
			/// applies the image and particle only when they are present.
			/// </summary>
			public void SetPermanenChristmasEP2x(Sprite _image, Prefetchable _particle, Action _transaction)
			{
				EPExtraData eData = new EPExtraData();
				eData.RewardImage = _image;
				eData.Particle = _particle;
				setData(AnimOrder.PermanentChristmasXP, 1, eData, _transaction);
			}

			/// <summary>
			/// Looks up the item config for the EP type at queue time to take its HUD particle, so
			/// that type needs an entry in ItemManager.
			/// </summary>
			public void SetEP(double _amount, WalletManager.ConsumableItemType _epType, Action _tranaction)
			{
				EPExtraData eData = new EPExtraData();
				ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(_epType);
				eData.EPItemType = _epType;
				eData.Particle = itemConfig.HudParticle;
				setData(AnimOrder.EP, _amount, eData, _tranaction);
			}

			/// <summary>
			/// Queues the progress-circle animation. The entry amount is the item reward count, not
			/// the EP increment; the EP values and the reward item's image, particle and HUD target
			/// all travel in the extra data.
			/// </summary>
			public void SetEPReward(float _epCurrent, float _epInc, float _epNeeded, WalletManager.ConsumableItemType _epType, WalletManager.ConsumableItemType _epDoublerType, bool _epDoublerUsed, WalletManager.ConsumableItemType _itemType, int _itemAmount, Action _transaction)
			{
				EPExtraData eData = new EPExtraData();
				eData.From = _epCurrent;
				eData.Increment = _epInc;
				eData.Needed = _epNeeded;
				eData.EPItemType = _epType;
				eData.EPDoublerType = _epDoublerType;
				// Example: from 80 with +30 toward 100 gives 110 >= 100, so the circle also shows
				// the reward; from 50 with +30 it does not.
				eData.WithReward = _epCurrent + _epInc >= _epNeeded;
				eData.EPDoublerUsed = _epDoublerUsed;

				ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(_itemType);
				eData.RewardImage = itemConfig.Image;
				eData.Particle = itemConfig.HudParticle;
                eData.Target = itemConfig.HudParticleTarget;

				setData(AnimOrder.EPCircle, _itemAmount, eData, _transaction);
			}

			public void SetDailyEnergy(double _amount, Action _transaction)
			{
				setData(AnimOrder.DailyEnergy, _amount, null, _transaction);
			}

			public void SetEventEnergy(double _amount, Action _transaction)
			{
				setData(AnimOrder.EventEnergy, _amount, null, _transaction);
			}

			public void SetSpeedup(double _amount, Action _transaction)
			{
				setData(AnimOrder.Speedup, _amount, null, _transaction);
			}

			/// <summary>
			/// Maps a consumable type to its reward kind, folding the timed variants of one item
			/// into a single kind. Any other type with an ItemManager config is shown as an event
			/// token; a type with no config adds no entry.
			/// </summary>
			public void SetItem(WalletManager.ConsumableItemType _type, double _amount, Action _transaction)
			{
				if(_type == WalletManager.ConsumableItemType.Scrap)
				{
					SetScrap(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.BountyRush_x5)
				{
					SetBountyRush(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.ShipToken_Advanced)
				{
					SetAdvancedToken(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.ShipToken_Ultimate)
				{
					SetEliteToken(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.Credits_x2_20min || _type == WalletManager.ConsumableItemType.Credits_x2_4h || _type == WalletManager.ConsumableItemType.Credits_x2_12h)
				{
					SetDoubleCredits(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.MG_Damage_x2_20min || _type == WalletManager.ConsumableItemType.MG_Damage_x2_4h || _type == WalletManager.ConsumableItemType.MG_Damage_x2_12h)
				{
					SetDoubleMGDamage(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.HyperDrive_30sec || _type == WalletManager.ConsumableItemType.HyperDrive_120sec || _type == WalletManager.ConsumableItemType.HyperDrive_4min)
				{
					SetHyperDrive(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.TimeWarp_4h || _type == WalletManager.ConsumableItemType.TimeWarp_12h || _type == WalletManager.ConsumableItemType.TimeWarp_24h)
				{
					SetTimeWarp(_amount, _transaction);
				}
				else if(_type == WalletManager.ConsumableItemType.RepairKit)
				{
					SetReapirKits(_amount, _transaction);
				}
				else if(ItemManager.Instance.GetConfigByType(_type) != null)
				{	
					// The amount is cast to int here, so any fractional part is dropped for token
					// rewards.
					ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(_type);
					SetEventToken(itemConfig.Image, (int)_amount, itemConfig.HudParticle, itemConfig.HudParticleTarget, _transaction);
				}
			}

			/// <summary>
			/// These callbacks get no animation and no amount, and run only at the end of the
			/// sequence.
			/// </summary>
			public void AddTransaction(Action _transaction)
			{
				otherTransactions.Add(_transaction);
			}

			/// <summary>
			/// True only when the kind has at least one entry; triggerNextReward uses it to skip
			/// kinds with no entries.
			/// </summary>
			public bool HasType(AnimOrder _order)
			{
				return entries.ContainsKey(_order) && entries[_order].Count > 0;
			}

			/// <summary>
			/// Falls back to 0 when the kind or index is missing, so an effect can still be built
			/// for an out-of-range index.
			/// </summary>
			public double GetAmount(AnimOrder _order, int _idx = 0)
			{
				if(entries.ContainsKey(_order) && entries[_order].Count > _idx)
				{
					return entries[_order][_idx].Amount;
				}
				return 0;
			}

			public T GetExtra<T>(AnimOrder _order, int _idx = 0) where T : class
			{
				if(entries.ContainsKey(_order) && entries[_order].Count > _idx)
				{
					return entries[_order][_idx].Extra as T;
				}
				return null;
			}

			/// <summary>
			/// Returns an empty delegate instead of null when nothing matches, so effects can
			/// invoke the result without checking it.
			/// </summary>
			public Action GetTransaction(AnimOrder _order, int _idx = 0)
			{
				if(entries.ContainsKey(_order) && entries[_order].Count > _idx)
				{
					return entries[_order][_idx].Transaction;
				}
				return delegate() {} ;
			}

            /// <summary>
            /// Used by triggerNextReward to decide when to move from one kind to the next.
            /// </summary>
            public int GetEntryCount(AnimOrder _order)
            {
            	if(entries.ContainsKey(_order))
				{
					return entries[_order].Count;
				}
				return 0;
            }

            /// <summary>
            /// Returns the live list, not a copy.
            /// </summary>
            public List<Action> GetOtherTransactions()
            {
            	return otherTransactions;
            }
		}

		/// <summary>
		/// Tap target for the whole screen; its listener is added in Show and removed when the
		/// object is released to the pool.
		/// </summary>
		public Button ClickCatcher;

		/// <summary>
		/// Intro effects, one per IntroType; PurchaseSucceeded is also the fallback when no other
		/// intro matches.
		/// </summary>
		[Header("Intro")]
		public Prefetchable PurchaseSucceeded;
		public Prefetchable DailyRaffle;
		public Prefetchable BossDefeated;
		public Prefetchable IdleLoot;
		public Prefetchable DimensionJump;
		public Prefetchable GenericReward;

		/// <summary>
		/// Pooled effect prefabs, one per reward kind, matched to AnimOrder values inside
		/// GetEffect.
		/// </summary>
		[Header("Rewards")]
		public Prefetchable Crystals;

		public Prefetchable Credits;
		public Prefetchable DarkMatter;
		public Prefetchable HyperDrive;
		public Prefetchable RepairKit;

		public Prefetchable Ability;
		public Prefetchable ShipPart;

		public Prefetchable Scrap;

		public Prefetchable Creditsx2Items;
		public Prefetchable MGDamagex2Items;
		public Prefetchable BountyRush;
		public Prefetchable TimeWarp;
		public Prefetchable AdvancedToken;
		public Prefetchable EliteToken;

		public Prefetchable PermanentCredits2x;
		public Prefetchable PermanentDamage2x;
		public Prefetchable PermanentChristmasEP2x;

		public Prefetchable EventToken;

		public Prefetchable EP;
		public Prefetchable EPCircle;

		public Prefetchable EventEnergy;
		public Prefetchable DailyEnergy;

		public Prefetchable Speedup;

		/// <summary>
		/// Parent that every intro and reward effect is attached to.
		/// </summary>
		public Transform Content;

		/// <summary>
		/// The intro effect; it stays alive across the whole reward run and its fade-out ends the
		/// screen.
		/// </summary>
		private PurchaseSucceededFX purchaseSucceededFx;
		private Config config;
		/// <summary>
		/// Reward effects that have ended but have not yet reported Destroy; the screen cannot
		/// finish while any remain.
		/// </summary>
		private List<LoopingFX> waitForDestroyList = new List<LoopingFX>();

		/// <summary>
		/// Integer form of the AnimOrder currently being played or next to play.
		/// </summary>
		private int idx;
		/// <summary>
		/// Which entry within the current kind plays next; triggerNextReward resets it to 0 when it
		/// moves to the next kind.
		/// </summary>
		private int subIdx;

		/// <summary>
		/// Time the current effect has spent in its loop state, used only for the BossDefeated
		/// auto-close.
		/// </summary>
		private float elapsedTime;
		/// <summary>
		/// The reward effect now on screen, or null between effects; taps act on it.
		/// </summary>
		private LoopingFX currentFx;

		/// <summary>
		/// Pool release hook: drops tap listeners and the back-button registration so a reused
		/// instance does not act on them twice.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners();

			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		/// <summary>
		/// Pool reuse hook: restarts the sequence at the first kind and registers the back button,
		/// which stays registered until release or destroy.
		/// </summary>
		public void Reset()
		{
			idx = 0;

			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}

		/// <summary>
		/// Back button behaves exactly like a tap on the click catcher.
		/// </summary>
		private void onBackButton()
		{
			onClickCatcher();
		}


		/// <summary>
		/// Anything other than a Config leaves config null.
		/// </summary>
		public override void Init(object _data)
		{
			config = _data as Config;
		}

		/// <summary>
		/// Spawns the intro chosen by config.Intro; rewards do not start here but when the intro
		/// reports its loop state to purchaseSucceededFxStateChanged.
		/// </summary>
		public override void Show(bool _firstTime)
		{
			ClickCatcher.onClick.AddListener(onClickCatcher);

			GameObject pObj = null;

			if(config != null && config.Intro == IntroType.Purchase)
			{
				pObj = PooledObjectManager.Instance.GetObject(PurchaseSucceeded);
			}
			else if(config != null && config.Intro == IntroType.DailyRaffle)
			{
				pObj = PooledObjectManager.Instance.GetObject(DailyRaffle);
			}
			else if(config != null && config.Intro == IntroType.BossDefeated)
			{
				pObj = PooledObjectManager.Instance.GetObject(BossDefeated);
			}
			else if(config != null && config.Intro == IntroType.IdleLoot)
			{
				pObj = PooledObjectManager.Instance.GetObject(IdleLoot);
			}
			else if(config != null && config.Intro == IntroType.DimensionJump)
			{
				pObj = PooledObjectManager.Instance.GetObject(DimensionJump);
			}
			else if(config != null && config.Intro == IntroType.GenericReward)
			{
				pObj = PooledObjectManager.Instance.GetObject(GenericReward);
			}
			else
			{
				// Reached when config is null or Intro holds none of the listed values.
				pObj = PooledObjectManager.Instance.GetObject(PurchaseSucceeded);
			}

			// The spawned intro prefab must carry a PurchaseSucceededFX component.
			purchaseSucceededFx = pObj.GetComponent<PurchaseSucceededFX>();
			// Detaching first and then attaching to Content, with world position not kept, places
			// it as Content's last child at the local origin.
			purchaseSucceededFx.transform.SetParent(null, false);
			purchaseSucceededFx.transform.SetParent(Content, false);
			purchaseSucceededFx.transform.localPosition = Vector3.zero;

			// Subscribing before StartFx means the handler can already see the state changes that
			// StartFx causes.
			purchaseSucceededFx.StateChanged += purchaseSucceededFxStateChanged;
			purchaseSucceededFx.StartFx(config.fastMode);
		}

        /// <summary>
        /// While the current reward loops, a tap ends the loop; in any other state it speeds the
        /// effect up. With no current effect, or while the tutorial blocks this button, a tap does
        /// nothing.
        /// </summary>
        private void onClickCatcher()
        {
        	if(currentFx != null && TutorialManager.Instance.IsButtonAllowed("CLICK_CATCHER"))
			{
        		if(currentFx.State == LoopingFXState.Loop)
				{
					currentFx.TriggerFadeOut();
				}
				else
				{
					currentFx.SetFastForwardMode();
				}
			}
        }

        /// <summary>
        /// Runs the BossDefeated auto-close timer and returns finished reward effects to the pool.
        /// </summary>
        private void Update()
        {
        	// The timer counts only while the current reward is in its loop state;
        	// triggerNextReward sets it back to zero for each new effect.
        	if(config != null && config.Intro == IntroType.BossDefeated && currentFx != null && currentFx.State == LoopingFXState.Loop)
        	{
        		elapsedTime += Time.deltaTime;
        		// Example: a looping reward closes itself after 5 seconds, or after 0.5 seconds in
        		// fast mode.
        		float tDuration = 5;
        		if(config.fastMode)
        		{
        			tDuration = 0.5f;
        		}
        		if(elapsedTime > tDuration)
        		{
        			bool dontClose = false;

        			LevelContext context = LevelContext.Instance;
			        
			        if (context != null)
			        {
						dontClose = !context.AutoCloseRewards;
			        }

			        // With no LevelContext the reward closes automatically; otherwise
			        // AutoCloseRewards decides. Past the limit this calls onClickCatcher on every
			        // frame while the effect is still looping.
			        if(dontClose == false)
			        {
						onClickCatcher();
					}
				}
			}

        	// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        	for(int i = waitForDestroyList.Count - 1; i >= 0; i--)
        	{
        		bool checkFadeOut = false;
				if(waitForDestroyList[i].State == LoopingFXState.Destroy)
				{
					PooledObjectManager.Instance.ReleaseObject(waitForDestroyList[i].gameObject);
					waitForDestroyList.RemoveAt(i);

					checkFadeOut = true;
				}

				if(checkFadeOut)
				{
					checkScreenFadeOut();
				}
			}
		}

        /// <summary>
        /// Pulls the pooled prefab for reward kind _idx and fills it with entry _subIdx from
        /// config. The checks are separate ifs on distinct values, so at most one matches; a kind
        /// with no branch returns null.
        /// </summary>
        private LoopingFX GetEffect(int _idx, int _subIdx)
		{
			LoopingFX fx = null;

			// Crystals is the first AnimOrder value, so this literal 0 is the same as comparing
			// with AnimOrder.Crystals.
			if(_idx == 0)
        	{
        		GameObject obj = PooledObjectManager.Instance.GetObject(Crystals);
        		BossRewardCrystalsFX FX = obj.GetComponent<BossRewardCrystalsFX>();
    			if(config != null)
				{
					FX.SetCrystals(config.GetAmount(AnimOrder.Crystals, _subIdx), config.GetTransaction(AnimOrder.Crystals, _subIdx));
				}
				fx = FX;
			}

			if(_idx == (int)AnimOrder.Credits)
        	{
        		GameObject obj = PooledObjectManager.Instance.GetObject(Credits);
        		BossRewardCreditsFX FX = obj.GetComponent<BossRewardCreditsFX>();
    			if(config != null)
				{
					FX.SetCredits(config.GetAmount(AnimOrder.Credits, _subIdx), config.GetTransaction(AnimOrder.Credits, _subIdx));
				}
				fx = FX;
			}
			
			if(_idx == (int)AnimOrder.DarkMatter)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(DarkMatter);
				BossRewardDarkMatterFX FX = obj.GetComponent<BossRewardDarkMatterFX>();

				if(config != null)
				{
	    			FX.SetDarkMatter(config.GetAmount(AnimOrder.DarkMatter, _subIdx), config.GetTransaction(AnimOrder.DarkMatter, _subIdx));
				}

				fx = FX;
			}
			
			if(_idx == (int)AnimOrder.HyperDrive)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(HyperDrive);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();

				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.HyperDrive, _subIdx), config.GetTransaction(AnimOrder.HyperDrive, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.ReapirKit)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(RepairKit);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.ReapirKit, _subIdx), config.GetTransaction(AnimOrder.ReapirKit, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.Ability)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(Ability);
				BossRewardUnlockAbilityFX FX = obj.GetComponent<BossRewardUnlockAbilityFX>();
				
				if(config != null)
				{
	    			FX.SetAbility(config.GetExtra<PlayerShipAbilityConfig>(AnimOrder.Ability, _subIdx), config.GetTransaction(AnimOrder.Ability, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.ShipPart)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(ShipPart);
				BossRewardShipPartFX FX = obj.GetComponent<BossRewardShipPartFX>();
				
				if(config != null)
				{
	    			FX.SetShipPart(config.GetExtra<ShipPartConfig>(AnimOrder.ShipPart, _subIdx), config.GetAmount(AnimOrder.ShipPart, _subIdx), config.GetTransaction(AnimOrder.ShipPart, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.EventToken)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(EventToken);
				BossRewardGenericTokenFX FX = obj.GetComponent<BossRewardGenericTokenFX>();
				
				if(config != null)
				{
					EventTokenExtraData tokenData = config.GetExtra<EventTokenExtraData>(AnimOrder.EventToken, _subIdx);
	    			// Image and particles take the count from the extra data, not from the entry
	    			// amount.
	    			FX.SetTokenImage(tokenData.Icon, tokenData.Count);
		    		FX.SetParticle(tokenData.Particle, tokenData.Count, tokenData.Target);
		    		FX.SetTransaction(config.GetTransaction(AnimOrder.EventToken, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.Scrap)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(Scrap);
				BossRewardScrapFX FX = obj.GetComponent<BossRewardScrapFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.Scrap, _subIdx), config.GetTransaction(AnimOrder.Scrap, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.Creditsx2Item)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(Creditsx2Items);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.Creditsx2Item, _subIdx), config.GetTransaction(AnimOrder.Creditsx2Item, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.MGDamagex2Item)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(MGDamagex2Items);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.MGDamagex2Item, _subIdx), config.GetTransaction(AnimOrder.MGDamagex2Item, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.BountyRush)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(BountyRush);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.BountyRush, _subIdx), config.GetTransaction(AnimOrder.BountyRush, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.TimeWarp)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(TimeWarp);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.TimeWarp, _subIdx), config.GetTransaction(AnimOrder.TimeWarp, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.AdvancedToken)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(AdvancedToken);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.AdvancedToken, _subIdx), config.GetTransaction(AnimOrder.AdvancedToken, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.EliteToken)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(EliteToken);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.EliteToken, _subIdx), config.GetTransaction(AnimOrder.EliteToken, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.PermanentCreditsx2)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(PermanentCredits2x);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.PermanentCreditsx2, _subIdx), config.GetTransaction(AnimOrder.PermanentCreditsx2, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.PermanentDamagex2)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(PermanentDamage2x);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.PermanentDamagex2, _subIdx), config.GetTransaction(AnimOrder.PermanentDamagex2, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.PermanentChristmasXP)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(PermanentChristmasEP2x);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
					EPExtraData epData = config.GetExtra<EPExtraData>(AnimOrder.PermanentChristmasXP, _subIdx);

					// The generic item effect keeps its own particle and image unless the entry
					// supplies replacements.
					if(epData.Particle)
					{
						FX.SetHudParticle(epData.Particle);
					}

					if(epData.RewardImage)
					{
						FX.SetItemImage(epData.RewardImage);
					}

	    			FX.SetCount(config.GetAmount(AnimOrder.PermanentChristmasXP, _subIdx), config.GetTransaction(AnimOrder.PermanentChristmasXP, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.EP)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(EP);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
					EPExtraData epData = config.GetExtra<EPExtraData>(AnimOrder.EP, _subIdx);
					FX.SetItemType(epData.EPItemType);
					FX.SetHudParticle(epData.Particle);
	    			FX.SetCount(config.GetAmount(AnimOrder.EP, _subIdx), config.GetTransaction(AnimOrder.EP, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.EPCircle)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(EPCircle);
				BossRewardEPCircleFX FX = obj.GetComponent<BossRewardEPCircleFX>();
				
				if(config != null)
				{
					// The doubler icon is looked up only when a doubler type is set and
					// ItemManager knows it; otherwise a null sprite is passed on.
					EPExtraData epData = config.GetExtra<EPExtraData>(AnimOrder.EPCircle, _subIdx);
					Sprite doublerSprite = null;
					if(epData.EPDoublerType != WalletManager.ConsumableItemType.None)
					{
						ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(epData.EPDoublerType);
						if(itemConfig != null)
						{
							doublerSprite = itemConfig.SmallImage;
						}
					}
					FX.SetEP(epData.From, epData.Needed, epData.Increment, epData.EPItemType, doublerSprite);
					bool epDoublerUsed = epData.EPDoublerUsed;
    				FX.SetEPDoubler(epDoublerUsed);
					FX.SetTokenImage(epData.RewardImage, (int)config.GetAmount(AnimOrder.EPCircle, _subIdx));
		    		FX.SetParticle(epData.Particle, epData.Target);
		    		FX.SetTransaction(config.GetTransaction(AnimOrder.EPCircle, _subIdx));
					// The reward is added only when the EP gain reaches the threshold worked out
					// in SetEPReward.
					if(epData.WithReward)
					{
	    				FX.SetReward((int)config.GetAmount(AnimOrder.EPCircle, _subIdx));
	    			}
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.EventEnergy)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(EventEnergy);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.EventEnergy, _subIdx), config.GetTransaction(AnimOrder.EventEnergy, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.DailyEnergy)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(DailyEnergy);
				BossRewardGenericItemFX FX = obj.GetComponent<BossRewardGenericItemFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.DailyEnergy, _subIdx), config.GetTransaction(AnimOrder.DailyEnergy, _subIdx));
				}

				fx = FX;
			}

			if(_idx == (int)AnimOrder.Speedup)
			{
				GameObject obj = PooledObjectManager.Instance.GetObject(Speedup);
				BossRewardGenericSpeedupFX FX = obj.GetComponent<BossRewardGenericSpeedupFX>();
				
				if(config != null)
				{
	    			FX.SetCount(config.GetAmount(AnimOrder.Speedup, _subIdx), config.GetTransaction(AnimOrder.Speedup, _subIdx));
				}

				fx = FX;
			}

			// Placed under Content the same way as the intro effect; a null result from an
			// unmatched kind is returned unchanged.
			if(fx)
			{
				fx.transform.SetParent(null, false);
				fx.transform.SetParent(Content, false);
				fx.transform.localPosition = Vector3.zero;
			}

			return fx;
		}

		/// <summary>
		/// Advances to the next queued reward and plays it, or moves on toward closing once none
		/// remain. Each call first skips kinds with no entries, broadcasts the kind reached, then
		/// plays one entry and moves the indices forward.
		/// </summary>
		private void triggerNextReward()
		{
			// Stops at Done, so when the queue is empty idx ends on Done and no effect is built.
			if(!config.HasType((AnimOrder)idx))
        	{
				while(idx != (int)AnimOrder.Done && !config.HasType((AnimOrder)idx))
				{
					idx++;
				}
			}

			// Sent for every step, including Done, so listeners see the final state.
			RewardStateEvent newEvent = new RewardStateEvent();
			newEvent.State = (AnimOrder)idx;
			EventBus.Instance.Send(newEvent);

        	if(idx != (int)AnimOrder.Done)
        	{
				LoopingFX fx = GetEffect(idx, subIdx);

				fx.StateChanged += onFxStateChanged;
				currentFx = fx;
				elapsedTime = 0f;

				fx.StartFx(config.fastMode);

				// Example: with two Credits entries, the first call plays entry 0 and leaves
				// subIdx at 1; the second plays entry 1, finds 2 <= 2, and moves to the next kind
				// with subIdx 0.
				subIdx++;

				if(config.GetEntryCount((AnimOrder)idx) <= subIdx)
				{
					idx++;
					subIdx = 0;
				}
			}
			else
			{
				checkScreenFadeOut();
			}
		}

		/// <summary>
		/// Finishes the screen when no effect is playing, the sequence has reached Done and every
		/// ended effect has been released. Both triggerNextReward and Update call it, because
		/// either the last effect ending or the last release can be the final step.
		/// </summary>
		private void checkScreenFadeOut()
		{
			if(currentFx == null && idx == (int)AnimOrder.Done && waitForDestroyList.Count == 0)
			{
				// The extra transactions run here, before the intro starts fading out.
				List<Action> otherTransactions = config.GetOtherTransactions();
				for(int i = 0; i < otherTransactions.Count; ++i)
				{
					otherTransactions[i]();
				}

				// The intro's Ended state, handled in purchaseSucceededFxStateChanged, releases it
				// and fires EndedCallback.
				purchaseSucceededFx.TriggerFadeOut();
			}
		}

		/// <summary>
		/// Only Ended matters: the effect is unsubscribed, held for release until Update sees it
		/// reach Destroy, and the next reward starts at once.
		/// </summary>
		private void onFxStateChanged(LoopingFX _loopingFx)
		{
			if(_loopingFx.State == LoopingFXState.Ended)
			{
				_loopingFx.StateChanged -= onFxStateChanged;

				waitForDestroyList.Add(_loopingFx);

				currentFx = null;

				triggerNextReward();
			}
		}

		/// <summary>
		/// The intro drives the run: reaching its loop state starts the reward chain, and ending
		/// returns it to the pool and notifies the caller.
		/// </summary>
		private void purchaseSucceededFxStateChanged(LoopingFX _fx)
		{
			if(_fx.State == LoopingFXState.Loop)
			{
				triggerNextReward();
			}

			// Unsubscribing before release keeps the pooled intro from calling this screen again
			// after it is reused elsewhere.
			if(_fx.State == LoopingFXState.Ended)
			{
				purchaseSucceededFx.StateChanged -= purchaseSucceededFxStateChanged;

				PooledObjectManager.Instance.ReleaseObject(purchaseSucceededFx.gameObject);
				purchaseSucceededFx = null;

				if(config != null && config.EndedCallback != null)
				{
					config.EndedCallback();
				}
			}
		}

		/// <summary>
		/// No screen transition; both fades complete at once by invoking the callback directly.
		/// </summary>
		public override void FadeIn(Action _callback)
		{
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}


		/// <summary>
		/// No run state is saved; Deserialize restores nothing, so a restored screen starts empty.
		/// </summary>
		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
