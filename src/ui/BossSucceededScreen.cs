/*
 * Shows the boss-defeated backdrop FX and then one reward FX, and drives their order through
 * state-change events. Show takes the backdrop from the pool and starts it. When the backdrop
 * reaches Loop, a reward FX is chosen from config.Reward and started. A tap, the back button or
 * the one-shot 10-second auto-click fades out whichever FX is looping. When the reward FX ends,
 * the dark matter transaction runs and the backdrop fades out. When the backdrop ends, it is
 * released and EndedCallback runs. Reset must run before Show so the timer and back-button hook
 * are fresh.
 */
using System;
using aldetor.balancing;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class BossSucceededScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher; //set in editor
		public Transform Content; //set in editor
		public Prefetchable BossDefeated;
		public Prefetchable RewardAbility;
		public Prefetchable RewardCredits;
		public Prefetchable RewardMedKit;
		public Prefetchable RewardDarkMatter;

		/// <summary>
		/// Backdrop FX taken from the pool in Show. It lives until its own Ended state, when it is
		/// released and set to null.
		/// </summary>
		private BossDefeatedFX bossDefeatedFx;

		/// <summary>
		/// Reward FX spawned once the backdrop loops. Taps fade it out, and its Ended state starts
		/// the backdrop fade-out.
		/// </summary>
		private LoopingFX currentRewardFx;
		/// <summary>
		/// Faded out by taps only when the reward FX is not looping, and cleared in
		/// darkMatterFxStateChanged.
		/// </summary>
		private LoopingFX darkMatterFx;

		private Config config;

		/// <summary>
		/// Seconds since Reset, used for the 10-second auto-click. It stops counting once
		/// autoTriggered is set.
		/// </summary>
		private float elapsedTime;
		private bool autoTriggered;
		
		/// <summary>
		/// Data passed to Init: the reward to show, RewardTransaction (handed to the reward FX),
		/// DarkMatterTransaction (run when the reward FX ends) and the callback for the end of the
		/// whole sequence.
		/// </summary>
		public class Config
		{
			public SectorBossConfig.BossReward Reward;
			public Action RewardTransaction;
			public double DarkMatter;
			public Action DarkMatterTransaction;
			public Action EndedCallback;
		}
		
		public override void Init(object _data)
		{
			// A non-Config argument leaves config null. The backdrop still plays, but no reward FX
			// is spawned and EndedCallback is skipped.
			config = _data as Config;
		}
		
		//IPoolingAware	
		public void onObjectReleased(GameObject _releasedObject)
		{
			// Removing listeners here pairs with the AddListener in Show, so a reused pooled
			// instance does not run onClickCatcher twice per tap.
			ClickCatcher.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		//IPoolingAware		
		public void Reset()
		{
			// Runs when the object is fetched from the pool. The auto-click timer restarts, and
			// the back button is hooked again after onObjectReleased unhooked it.
			elapsedTime = 0.0f;
			autoTriggered = false;
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		private void onBackButton()
		{
			// Back acts exactly like a tap on the screen.
			onClickCatcher();			
		}
		
		public override void Show(bool _firstTime)
		{
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			var _bossDefeatedFX_go = PooledObjectManager.Instance.GetObject(BossDefeated);
			bossDefeatedFx = _bossDefeatedFX_go.GetComponent<BossDefeatedFX>();
			bossDefeatedFx.transform.SetParent(null, false);
			// With worldPositionStays false, the FX keeps its local transform values under Content
			// and is then centred.
			bossDefeatedFx.transform.SetParent(Content, false);
			bossDefeatedFx.transform.localPosition = Vector3.zero;
			
			bossDefeatedFx.StateChanged += defeatedFxStateChanged;
			bossDefeatedFx.StartFx();
		}

		private void onClickCatcher()
		{
			// The reward FX takes priority. Dark matter is faded only when the reward FX is not in
			// Loop, and taps during intro or fade-out states do nothing.
			if (currentRewardFx != null && currentRewardFx.State == LoopingFXState.Loop)
			{
				currentRewardFx.TriggerFadeOut();
			}
			else
			{
				if (darkMatterFx != null && darkMatterFx.State == LoopingFXState.Loop)
				{
					darkMatterFx.TriggerFadeOut();
				}
			}
		}

		private void Update()
		{
			//Autoclick after 10 seconds
			if (autoTriggered == false)
			{
				elapsedTime += Time.deltaTime;
				// Fires once. If nothing is looping at the 10-second mark, the tap has no effect
				// and is not retried.
				if (elapsedTime > 10.0f)
				{
					autoTriggered = true;
					onClickCatcher();
				}
			}
		}

		private void defeatedFxStateChanged(LoopingFX _fx)
		{
			// Reward FX are spawned only when the backdrop enters its looping state.
			if (_fx.State == LoopingFXState.Loop)
			{
				if(config != null)
				{
					if (config.Reward.RewardType == SectorBossConfig.BossRewardType.UnlockAbility)
					{
						var _bossRewardUnlockAbilityFxGO = PooledObjectManager.Instance.GetObject(RewardAbility);
						var _bossRewardUnlockAbilityFx = _bossRewardUnlockAbilityFxGO.GetComponent<BossRewardUnlockAbilityFX>();
						_bossRewardUnlockAbilityFx.SetAbility(config.Reward.Ability, config.RewardTransaction);
						_bossRewardUnlockAbilityFx.transform.SetParent(null, false);
						_bossRewardUnlockAbilityFx.transform.SetParent(Content, false);
						_bossRewardUnlockAbilityFx.transform.localPosition = Vector3.zero;
						
						_bossRewardUnlockAbilityFx.StateChanged += rewardFxStateChanged;
						_bossRewardUnlockAbilityFx.StartFx();
						
						currentRewardFx = _bossRewardUnlockAbilityFx;
					}
					
					if (config.Reward.RewardType == SectorBossConfig.BossRewardType.Credits)
					{
						var _creditFxGO = PooledObjectManager.Instance.GetObject(RewardCredits);
						var _bossRewardCreditsFx = _creditFxGO.GetComponent<BossRewardCreditsFX>();
						// Example: enemy credits of 50 for the current sector, Amount 3 and a
						// boost multiplier of 1.5 give 50 × 3 × 1.5 = 225 credits.
						double _reward = SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector) * config.Reward.Amount;
						_reward *= BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel, false);
						_bossRewardCreditsFx.SetCredits(_reward, config.RewardTransaction);
						_bossRewardCreditsFx.transform.SetParent(null, false);
						_bossRewardCreditsFx.transform.SetParent(Content, false);
						_bossRewardCreditsFx.transform.localPosition = Vector3.zero;
						
						_bossRewardCreditsFx.StateChanged += rewardFxStateChanged;
						_bossRewardCreditsFx.StartFx();
						
						currentRewardFx = _bossRewardCreditsFx;
					}
					
					// Only the MedKit item has an FX here; other item types spawn no reward FX.
					if (config.Reward.RewardType == SectorBossConfig.BossRewardType.Item && config.Reward.Item == items.ItemType.MedKit)
					{
						var _medKitFxGO = PooledObjectManager.Instance.GetObject(RewardMedKit);
						var _bossRewardMedKitFx = _medKitFxGO.GetComponent<BossRewardMedKitFX>();
						// A MedKit reward is displayed with the RepairKit consumable config.
						ItemConfig _config = ItemManager.Instance.GetConfigByType(WalletManager.ConsumableItemType.RepairKit);
						_bossRewardMedKitFx.SetItem(_config, config.Reward.Amount, config.RewardTransaction);
						_bossRewardMedKitFx.transform.SetParent(null, false);
						_bossRewardMedKitFx.transform.SetParent(Content, false);
						_bossRewardMedKitFx.transform.localPosition = Vector3.zero;
						
						_bossRewardMedKitFx.StateChanged += rewardFxStateChanged;
						_bossRewardMedKitFx.StartFx();
						
						currentRewardFx = _bossRewardMedKitFx;
					}
				}
			}

			if (_fx.State == LoopingFXState.Ended)
			{
				// Unsubscribing before release keeps the pooled FX, once reused, from calling back
				// into this screen.
				bossDefeatedFx.StateChanged -= defeatedFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(bossDefeatedFx.gameObject);
				bossDefeatedFx = null;
				
				if(config != null && config.EndedCallback != null)
				{
					config.EndedCallback();					
				}
			}
		}
		
		private void rewardFxStateChanged(LoopingFX _loopingFx)
		{
			if (_loopingFx.State == LoopingFXState.Ended)
			{
				// Releases the reward FX, then runs the dark matter transaction and fades the
				// backdrop. The backdrop's own Ended state finishes the screen.
				currentRewardFx.StateChanged -= rewardFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(currentRewardFx.gameObject);
				currentRewardFx = null;
				
				config.DarkMatterTransaction();
				
				bossDefeatedFx.TriggerFadeOut();				
			}
		}
	
		private void darkMatterFxStateChanged(LoopingFX _loopingFx)
		{
			if (_loopingFx.State == LoopingFXState.Ended)
			{
				darkMatterFx.StateChanged -= darkMatterFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(darkMatterFx.gameObject);
				darkMatterFx = null;							
				bossDefeatedFx.TriggerFadeOut();
			}
		}

		public override void FadeIn(Action _callback)
		{
			// There is no screen-level transition; the callback runs at once.
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}
		
		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
