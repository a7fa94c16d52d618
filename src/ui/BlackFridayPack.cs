/*
 * Promotion banner whose button opens the premium shop with the banner's source string. Reset
 * subscribes the click, and onObjectReleased, which OnDestroy also calls, removes it.
 */
using aldetor.config;
using aldetor.util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class BlackFridayPack : MonoBehaviour, IPoolingAware, IPromotionBannerUI
	{
		public TutorialAwareButton Button = null;
		public event Action Closed = null;

		void OnDestroy()
		{
			onObjectReleased(null);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Button.Clicked -= onButton;
		}

		public void Reset()
		{
			Button.Clicked += onButton;
		}

		void onButton(TutorialAwareButton _tutorialAwareButton)
		{
			ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Premium, "BlackFridayBanner");
		}

		/// <summary>
		/// The promotion state is ignored, so the banner looks the same for any promotion.
		/// </summary>
		public void SetPromotionState(PromotionManager.PromotionState _state)
		{
		}
	}
}
