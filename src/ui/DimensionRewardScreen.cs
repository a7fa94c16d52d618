/*
 * Plays a dimension-reward sequence: a backdrop FX, then three reward FX in a fixed chain. When
 * the backdrop loops, the dark matter FX starts. When it ends, the missile storm FX starts, and
 * when that ends, the credits FX starts. Each reward FX receives its amount and grant action from
 * config. Taps and back fade out the looping reward, and the credits FX ending fades the backdrop.
 * The backdrop's Ended state releases it and calls EndedCallback.
 */
using System;
using aldetor.config;
using aldetor.items;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class DimensionRewardScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;//set in editor
		public Transform Content;//set in editor
		public Prefetchable BossDefeated;
		public Prefetchable RewardMissileStorm;
		public Prefetchable RewardCredits;
		public Prefetchable RewardDarkMatter;
		
		/// <summary>
		/// Backdrop FX; its Ended state ends the screen.
		/// </summary>
		private BossDefeatedFX dimensionFx;
		
		/// <summary>
		/// At most one of these three FX is alive at a time, since each is created only after the
		/// previous one ends.
		/// </summary>
		private LoopingFX darkMatterFx;
		private LoopingFX missileStormFx;
		private LoopingFX creditFx;

		private Config config;
		
		/// <summary>
		/// Amounts and grant actions for the three rewards, each passed into its FX, plus the
		/// callback run after the backdrop ends.
		/// </summary>
		public class Config
		{
			public double DarkMatter;
			public Action DarkMatterTransaction;
			public double MissileStorms;
			public Action MissileStormTransaction;
			public double Credits;
			public Action CreditsTransaction;
			public Action EndedCallback;
		}
		
		public override void Init(object _data)
		{
			config = _data as Config;
		}
		
		//IPoolingAware	
		public void onObjectReleased(GameObject _releasedObject)
		{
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
			// Unlike the boss screen there is no timer, so only taps and back advance the
			// sequence.
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		private void onBackButton()
		{
			onClickCatcher();			
		}
		
		public override void Show(bool _firstTime)
		{
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			var _bossDefeatedFX_go = PooledObjectManager.Instance.GetObject(BossDefeated);
			dimensionFx = _bossDefeatedFX_go.GetComponent<BossDefeatedFX>();
			dimensionFx.transform.SetParent(null, false);
			dimensionFx.transform.SetParent(Content, false);
			
			dimensionFx.StateChanged += dimmensionFxStateChanged;
			dimensionFx.StartFx();
		}

		private void onClickCatcher()
		{
			// Credits is checked on its own, while missile storm and dark matter share an if/else.
			// Because only one reward FX exists at a time, one tap fades at most one.
			if (creditFx != null && creditFx.State == LoopingFXState.Loop)
			{
				creditFx.TriggerFadeOut();
			}
			if (missileStormFx != null && missileStormFx.State == LoopingFXState.Loop)
			{
				missileStormFx.TriggerFadeOut();
			}
			else
			{
				if (darkMatterFx != null && darkMatterFx.State == LoopingFXState.Loop)
				{
					darkMatterFx.TriggerFadeOut();
				}
			}
		}

		private void dimmensionFxStateChanged(LoopingFX _fx)
		{
			if (_fx.State == LoopingFXState.Loop)
			{
				// With config null, no reward chain starts, and the later handlers, which read
				// config without a check, are never reached.
				if(config != null)
				{
					//Custom Darkmatter Reward FX
					var _darkMatterFxGO = PooledObjectManager.Instance.GetObject(RewardDarkMatter);
					var _bossRewardDarkMatterFX = _darkMatterFxGO.GetComponent<BossRewardDarkMatterFX>();
					_bossRewardDarkMatterFX.SetDarkMatter(config.DarkMatter, config.DarkMatterTransaction);
					_bossRewardDarkMatterFX.transform.SetParent(null, false);
					_bossRewardDarkMatterFX.transform.SetParent(Content, false);
					_bossRewardDarkMatterFX.StateChanged += darkMatterFxStateChanged;
					_bossRewardDarkMatterFX.StartFx();
					
					darkMatterFx = _bossRewardDarkMatterFX;
				}
			}

			if (_fx.State == LoopingFXState.Ended)
			{
				// Unsubscribe before release so the reused pooled FX does not call back here.
				dimensionFx.StateChanged -= dimmensionFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(dimensionFx.gameObject);
				dimensionFx = null;
				
				if(config != null && config.EndedCallback != null)
				{
					config.EndedCallback();					
				}
			}
		}

		private void darkMatterFxStateChanged(LoopingFX _loopingFx)
		{
			if (_loopingFx.State == LoopingFXState.Ended)
			{
				darkMatterFx.StateChanged -= darkMatterFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(darkMatterFx.gameObject);
				darkMatterFx = null;
				
				//Custom Missile Storm Reward FX
				var _missileStormGO = PooledObjectManager.Instance.GetObject(RewardMissileStorm);
				var _bossRewardMissileStorm = _missileStormGO.GetComponent<BossRewardMissileStormFX>();
				// The missile storm reward is displayed with the HyperDrive_120sec item config.
				_bossRewardMissileStorm.SetItem(ItemManager.Instance.GetConfigByType(WalletManager.ConsumableItemType.HyperDrive_120sec), config.MissileStorms, config.MissileStormTransaction);
				_bossRewardMissileStorm.transform.SetParent(null, false);
				_bossRewardMissileStorm.transform.SetParent(Content, false);
				_bossRewardMissileStorm.StateChanged += missileStormFxStateChanged;
				_bossRewardMissileStorm.StartFx();
				
				missileStormFx = _bossRewardMissileStorm;
			}
		}
		
		private void missileStormFxStateChanged(LoopingFX _loopingFx)
		{
			if (_loopingFx.State == LoopingFXState.Ended)
			{
				missileStormFx.StateChanged -= missileStormFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(missileStormFx.gameObject);
				missileStormFx = null;
             
				//Custom Credits Reward FX
				var _creditsGO = PooledObjectManager.Instance.GetObject(RewardCredits);
				var _bossRewardCreditsFx = _creditsGO.GetComponent<BossRewardCreditsFX>();
				_bossRewardCreditsFx.SetCredits(config.Credits, config.CreditsTransaction);
				_bossRewardCreditsFx.transform.SetParent(null, false);
				_bossRewardCreditsFx.transform.SetParent(Content, false);
				_bossRewardCreditsFx.StateChanged += creditsFxStateChanged;
				_bossRewardCreditsFx.StartFx();
				
				creditFx = _bossRewardCreditsFx;
			}
		}
        
		private void creditsFxStateChanged(LoopingFX _loopingFx)
		{
			if (_loopingFx.State == LoopingFXState.Ended) 
			{
				creditFx.StateChanged -= creditsFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(creditFx.gameObject);
				creditFx = null;
             
				// The last reward ending fades out the backdrop, whose Ended state then releases
				// it and calls EndedCallback.
				dimensionFx.TriggerFadeOut();
			}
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
			return new SerializableData(1);
		}
		
		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
