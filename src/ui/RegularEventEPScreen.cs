/*
 * Shows progress toward the current event boss reward. A fill circle and a text compare the
 * player's XP item count with the tokens that reward needs, alongside the reward amount, the token
 * and XP icons, and whether the EP doubler boost is owned. Init stores the config, sets doubler
 * visibility and hooks the EP button, which opens the promo shop. Show refreshes every value
 * through updateUI. The click catcher and the back button, wired in Reset, call the config's
 * closed callback once.
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
	public class RegularEventEPScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;

		[Header("XPCirecle")]
		public Image XPCircle;

		public float MinXPCircle;

		public float MaxXPCircle;

		public LocalizableText XPText;

		public Image XPIcon;

		[Header("Reward")]
		public Image TokenImage;

		public LocalizableText RewardAmount;

		private EventScreenConfig config;

		[Header("EP Doubler")]
		public GameObject EPDoublerActive;

		public GameObject EPDoublerInactive;

		public TutorialAwareButton EPButton;

		private void updateUI()
		{
			// Icons are set only when both the config and the target image exist. The token and XP
			// icons are checked the same way.
			ItemConfig epDoublerConfig = ItemManager.Instance.GetConfigByType(config.EventConfig.EPDoubler);
			Image epDoublerInactiveImage = EPDoublerInactive.GetComponent<Image>();
			if(epDoublerInactiveImage != null && epDoublerConfig != null)
			{
				epDoublerInactiveImage.sprite = epDoublerConfig.GreyImage;
			}

			Image epDoublerActiveImage = EPDoublerActive.GetComponent<Image>();
			if(epDoublerActiveImage != null && epDoublerConfig)
			{
				epDoublerActiveImage.sprite = epDoublerConfig.SmallImage;
			}

			ItemConfig tokenItem = ItemManager.Instance.GetConfigByType(config.EventConfig.Token);
			if (tokenItem && TokenImage)
			{
				TokenImage.sprite = tokenItem.Image;
			}

			ItemConfig xpItem = ItemManager.Instance.GetConfigByType(config.EventConfig.XPItem);
			if (xpItem && XPIcon)
			{
				XPIcon.sprite = xpItem.Image;
			}

			// The current boss reward is chosen from the event statistics; its NeededTokens is the
			// XP goal.
			int currentRewardIdx = config.EventConfig.GetEventBossRewardIdx(TransactionDBManager.Instance.Statistics);
			EventReward currentReward = config.EventConfig.GetEventBossReward(currentRewardIdx);

			int currentXP = WalletManager.Instance.GetItemCount(config.EventConfig.XPItem);
			XPText.SetText(currentXP, currentReward.NeededTokens);
			// Only the first reward entry's amount is shown.
			RewardAmount.SetText(GameUtil.DoubleToFormatedString(currentReward.Rewards[0].Amount));

			// The cast to float avoids integer division. For example, 150 XP of 200 gives 0.75,
			// and with Min 0.1 and Max 0.9 the fill is 0.1 + 0.75 * 0.8 = 0.7. Any XP above the
			// goal clamps to 1, which gives Max.
			float xpVal = (float) currentXP / currentReward.NeededTokens;
			xpVal = Mathf.Clamp01(xpVal);

			XPCircle.fillAmount = MinXPCircle + xpVal * (MaxXPCircle - MinXPCircle);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.RemoveAllListeners();

			// Removes the handler added in Init, so each Init needs a matching release.
			EPButton.Clicked -= onEPButton;
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			ClickCatcher.onClick.AddListener(onClickCatcher);
		}

		private void onClickCatcher()
		{
			if(config != null && config.ClosedCallback != null)
			{
				Action<bool> closedCallback = config.ClosedCallback;
				// Cleared before the call, so a repeated click or back press does nothing.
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
			config = _data as EventScreenConfig;

			// Doubler visibility is set once here, and Show does not update it.
			bool hasEPDoubler = BoostManager.Instance.HasPremiumBoost(PermanentPremiumBoostType.ChristmasEPDoubler2017);
			EPDoublerActive.SetActive(hasEPDoubler);
			EPDoublerInactive.SetActive(!hasEPDoubler);

			EPButton.Clicked += onEPButton;
		}

		private void onEPButton(TutorialAwareButton _tutorialAwareButton)
		{
			ShopHelper.Instance.OpenPromoShop(false, true);
		}

		public override void Show(bool _firstTime)
		{
			updateUI();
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
			return new SerializableData();
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
