/*
 * Shows a single boss reward card whose flow is driven by the Animation component's clips. Init
 * fills the image, name, description and amount from the reward type. Show plays the start clip,
 * and Update switches to the loop clip once it stops. A tap during the loop plays the end clip,
 * and when that clip finishes Update marks the screen Ended and calls EndedCallback once.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
	public class DefeatedBossScreen : IScreen, IPoolingAware
	{
		[Header("Animations")] 
		public AnimationClip StartClip;
		public AnimationClip LoopClip;
		public AnimationClip EndClip;

		[Header("Item")] 
		public Image Border;
		public Image ItemImage;
		public LocalizableText ItemName;
		public Text ItemDescription;
		public LocalizableText ItemAmount;
		public Button ClickCatcher;		//set in editor
		
		private Config config;		
		
		private Animation animationComp;
		/// <summary>
		/// Drives Update through FadeIn → Loop → FadeOut → Ended. Only a tap moves Loop to FadeOut.
		/// </summary>
		private States state;
		
		public class Config
		{
			public Action EndedCallback;
			public double Amount;			
			public SectorBossConfig.BossReward reward;
		}

		enum States
		{
			FadeIn,
			Loop,
			FadeOut,
			Ended
		}
		
		private void Awake()
		{
			animationComp = GetComponent<Animation>();                                  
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
			// Pooled reuse starts from a clean state. The tap listener added here is removed in
			// onObjectReleased.
			config = null;
			state = States.FadeIn;
			ClickCatcher.onClick.AddListener(onButtonClicked);
			
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		/// <summary>
		/// Back presses reach this empty handler, so unlike a tap they do not advance the screen.
		/// </summary>
		private void onBackButton()
		{
			//Nop
		}
		
		public override void Init(object _data)
		{
			config = _data as Config;
			if (config != null && config.reward != null)
			{
				SectorBossConfig.BossReward _reward = config.reward;

				if (_reward.RewardType == SectorBossConfig.BossRewardType.UnlockAbility)
				{
					ItemImage.sprite = _reward.Ability.Image;
					ItemName.SetText(_reward.Ability.Name.LocalizedText);
					ItemDescription.text = _reward.Ability.Description.LocalizedText;
				}

				if (_reward.RewardType == SectorBossConfig.BossRewardType.Item)
				{
					// Only MedKit maps to RepairKit; any other item type is shown with the
					// HyperDrive_120sec config.
					aldetor.config.ItemConfig _itemConfig = ItemManager.Instance.GetConfigByType(_reward.Item == items.ItemType.MedKit ? WalletManager.ConsumableItemType.RepairKit : WalletManager.ConsumableItemType.HyperDrive_120sec);
					ItemImage.sprite = _itemConfig.Image;
					ItemName.SetText(_itemConfig.Name.LocalizedText);
					ItemDescription.text = _itemConfig.Description.LocalizedText;
					ItemAmount.SetText(_reward.Amount.ToString());
				}
				
				if (_reward.RewardType == SectorBossConfig.BossRewardType.Credits)
				{
					// Credits show config.Amount rather than the reward's own Amount. Ability
					// rewards set no amount text.
					ItemAmount.SetText(GameUtil.DoubleToFormatedString(config.Amount, false));
				}
			}
		}

		public override void Show(bool _firstTime)
		{
			state = States.FadeIn;
			animationComp.Play(StartClip.name);
		}
		
		private void Update()
		{
			if (state == States.FadeIn)
			{
				// StartClip has finished, so switch to the loop clip.
				if (!animationComp.isPlaying)
				{
					animationComp.Play(LoopClip.name);
					state = States.Loop;
				}
			} 
			else if (state == States.FadeOut)
			{
				// Once the end clip stops playing, the state changes so EndedCallback fires only
				// once.
				if (!animationComp.isPlaying)
				{
					state = States.Ended;
					//Callback -- end of this flow
					if (config != null && config.EndedCallback != null)
					{
						config.EndedCallback();
					}				
				}				
			}
		}

		private void onButtonClicked()
		{
			// Taps during the intro, or after the fade-out has started, are ignored.
			if (state == States.Loop)
			{
				animationComp.Play(EndClip.name);
				state = States.FadeOut;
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
