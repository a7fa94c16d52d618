/*
 * Shows the chest rewards as three tier rows and closes after the player takes them. Reset rewinds
 * the animation, registers the back button and click catcher, and shows the rows. Init fills the
 * rows from config.Rewards, and Show hooks the Take button; onObjectReleased undoes these hooks.
 * Taking the rewards spawns HUD particles and plays the animation, and Update fires ClosedCallback
 * once the animation has stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;

namespace aldetor.ui {
	public class ChestRewardSumaryScreen : IScreen, IPoolingAware {
		
		public class Config {
			public System.Action ClosedCallback;
			
			public Dictionary<WalletManager.ConsumableItemType, int> Rewards = new Dictionary<WalletManager.ConsumableItemType, int>();
		}
		
		public Button ClickCatcher;
		public Animation Animation;
		public AnimationClip AnimationClip;
		public TutorialAwareButton TakeButton;

		public ChestRewardSumaryTierUI Tier1;
		public ChestRewardSumaryTierUI Tier2;
		public ChestRewardSumaryTierUI Tier3;
		
		private Config config;
		private bool closeTimer;
		
		public void onObjectReleased(GameObject _releasedObject) {
			Tier1.onHide();
			Tier2.onHide();
			Tier3.onHide();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			this.ClickCatcher.onClick.RemoveAllListeners();
			TakeButton.Clicked -= this.onTakeButton;
		}

		public void Reset() {
			// Samples the clip at time 0 so that a reused screen starts from the first animation
			// frame.
			AnimationClip.SampleAnimation(Animation.gameObject, 0);
			closeTimer = false;
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			this.ClickCatcher.onClick.AddListener(onClickCatcher);
			
			Tier1.onShow();
			Tier2.onShow();
			Tier3.onShow();
			
			TakeButton.Button.interactable = true;
		}

		private void onClickCatcher() {
		}
		
		private void onBackButton() {
			this.onTakeButton(null);
		}
		
		/// <summary>
		/// Disables the button so that a second take cannot restart the particles and the
		/// animation. The back button reaches this method with a null button.
		/// </summary>
		private void onTakeButton(TutorialAwareButton _tutorialAwareButton) {
			TakeButton.Button.interactable = false;
			Tier1.SpawnParticles();
			Tier2.SpawnParticles();
			Tier3.SpawnParticles();
			Animation.Play();
			closeTimer = true;
		}

		public override void Init(object _data) {
			this.config = _data as Config;
            if (this.config != null) {
				// The tier rows hold dust, shard and core, each as Radogen, Gradon and Berium, and
				// a row is hidden when all three counts are 0. Example: with only Gradon_Shard at
				// 3, Tier2 shows 0, 3, 0 and the other rows are hidden.
				int reward1 = getItem(WalletManager.ConsumableItemType.Radogen_Dust);
				int reward2 = getItem(WalletManager.ConsumableItemType.Radogen_Shard);
				int reward3 = getItem(WalletManager.ConsumableItemType.Radogen_Core);
				int reward4 = getItem(WalletManager.ConsumableItemType.Gradon_Dust);
				int reward5 = getItem(WalletManager.ConsumableItemType.Gradon_Shard);
				int reward6 = getItem(WalletManager.ConsumableItemType.Gradon_Core);
				int reward7 = getItem(WalletManager.ConsumableItemType.Berium_Dust);
				int reward8 = getItem(WalletManager.ConsumableItemType.Berium_Shard);
				int reward9 = getItem(WalletManager.ConsumableItemType.Berium_Core);
				
				Tier1.gameObject.SetActive(reward1+reward4+reward7 > 0);
				Tier1.SetData(reward1, reward4, reward7);
				Tier2.gameObject.SetActive(reward2+reward5+reward8 > 0);
				Tier2.SetData(reward2, reward5, reward8);
				Tier3.gameObject.SetActive(reward3+reward6+reward9 > 0);
				Tier3.SetData(reward3, reward6, reward9);
			}
		}
		
		/// <summary>
		/// A mineral type missing from the rewards counts as 0.
		/// </summary>
		private int getItem(WalletManager.ConsumableItemType _type) {
			if (this.config!=null && this.config.Rewards.ContainsKey(_type)) {
				return this.config.Rewards[_type];
			}
			return 0;
		}
		
		private void Update() {
			// Polls the animation each frame. The callback is cleared before it runs, so it fires
			// at most once per config.
			if (closeTimer) {
				if (!Animation.isPlaying) {
					closeTimer = false;
					if (this.config != null && this.config.ClosedCallback != null) {
						System.Action closeCb = this.config.ClosedCallback;
						this.config.ClosedCallback = null;
						closeCb();
					}
				}
			}
		}

		public override void Show(bool _firstTime) {
			TakeButton.Clicked += this.onTakeButton;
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
