/*
 * Rotates promotion banners in Content. updatePromotions creates a pooled banner for each active
 * promotion that has a NotificationReference and releases banners whose promotion is gone. Update
 * then cycles Wait, FadeOut and FadeIn, holding each banner for 10 seconds when at least two
 * exist. Any add or remove fades out all banners and restarts the cycle from FadeOut.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class PromoNotificationsUI : MonoBehaviour
	{
		public enum State
		{
			Wait,
			FadeOut,
			FadeIn
		}

		public RectTransform Content;
		
		private int bannerIdx = 0;
		private float timeElapsed = 0;
		/// <summary>
		/// activeBanners finds a banner by promotion id and bannerList fixes the rotation order;
		/// both gain and lose the same objects together.
		/// </summary>
		private Dictionary<string, GameObject> activeBanners = new Dictionary<string, GameObject>();
		private List<GameObject> bannerList = new List<GameObject>();

		/// <summary>
		/// Starts in FadeOut so the first Update advances bannerIdx and fades a banner in.
		/// </summary>
		private State state = State.FadeOut;

		private void Start()
		{
			PromotionManager.Instance.PromotionsUpdated += updatePromotions;
			
			updatePromotions();
		}

		private void OnDestroy()
		{
			PromotionManager.Instance.PromotionsUpdated -= updatePromotions;
		}

		private PromoNotification getFromBannerList(int _idx)
		{
			if (_idx >= 0 && _idx < bannerList.Count)
			{
				var banner = bannerList[_idx];

				if (banner != null)
				{
					var pn = banner.GetComponent<PromoNotification>();
					if (pn != null)
						return pn;
				}
			}

			return null;
		}

		private void Update()
		{
			// check time
			if (state == State.Wait)
			{
				timeElapsed += TimeManager.DeltaTime;

				if (timeElapsed > 10.0f && bannerList.Count > 1) // fade to next banner after 10 secs
				{
					var pn = getFromBannerList(bannerIdx);
					if (pn != null)
					{
						pn.FadeOut();
						state = State.FadeOut;
					}
				}
			}
			
			// check if current banner is faded out
			if (state == State.FadeOut)
			{
				// The three state checks run one after another, so a single frame can pass through
				// both FadeOut and FadeIn. A missing banner is treated as faded, so the rotation
				// moves on.
				var pn = getFromBannerList(bannerIdx);
				if (pn == null || pn.FadeState == PromoNotification.State.Off)
				{
					bannerIdx++;
					// Wraps to 0; with an empty list bannerIdx stays 0 and the state stays
					// FadeOut, which is checked again each frame.
					if (bannerIdx >= bannerList.Count)
						bannerIdx = 0;

					pn = getFromBannerList(bannerIdx);

					if (pn != null)
					{
						pn.FadeIn();
						state = State.FadeIn;
					}
				}
			}
			
			// check if new banner is faded in
			if (state == State.FadeIn)
			{
				var pn = getFromBannerList(bannerIdx);

				if (pn == null)
					state = State.FadeOut; // rerun this step
				else 
				{
					if (pn.FadeState == PromoNotification.State.Visible)
					{
						timeElapsed = 0f;
						state = State.Wait;
					}
				}

			}

		}

		private void updatePromotions()
		{
			var promoList = PromotionManager.Instance.ActivePromotions;

			// first ensure all objects are prefetched
			var prefetchObjs = new List<IWeakReference>();
			for (int i = 0; i < promoList.Count; i++)
			{
				var config = PromotionManager.Instance.GetById(promoList[i].PromotionId);
				
				if (config.NotificationReference.IsAssigned)
					prefetchObjs.Add(config.NotificationReference);
			}
			AssetCache.Instance.EnsureSync(prefetchObjs);
			
			
			// sync active promotions with the list of promotions and create UI objetcs
			var activePromoIds = new HashSet<string>();
			bool changeOccured = false;

			for (int i = 0; i < promoList.Count; i++)
			{
				var promo = promoList[i];
				activePromoIds.Add(promo.PromotionId);
				
				if (!activeBanners.ContainsKey(promo.PromotionId))
				{
					// add a banner
					var promotionConfig = PromotionManager.Instance.GetById(promo.PromotionId);
					if (promotionConfig != null && promotionConfig.NotificationReference.IsAssigned)
					{
						var obj = AssetCache.Instance.GetObject<Prefetchable>(promotionConfig.NotificationReference);

						var bannerObj = PooledObjectManager.Instance.GetObject(obj);
						bannerObj.transform.SetParent(Content, false);
						bannerObj.transform.SetAsFirstSibling();
						bannerObj.transform.localPosition = Vector3.zero;
						bannerObj.transform.localScale = Vector3.one;

						var pui = bannerObj.GetComponent<IPromotionBannerUI>();
						if (pui != null)
							pui.SetPromotionState(promo);

						// Stored under the config Id, while lookups use promo.PromotionId, so the
						// two must match or the banner is added again on the next sync.
						activeBanners.Add(promotionConfig.Id, bannerObj);
						bannerList.Add(bannerObj);
						changeOccured = true;
					}
				}
			}

			// Keys are collected first because a Dictionary cannot be changed while its Keys are
			// being enumerated.
			var toRemove = new List<string>();
 
			foreach (var key in activeBanners.Keys)
			{
				if (!activePromoIds.Contains(key))
				{
					toRemove.Add(key);
				}
			}

			for (int i = 0; i < toRemove.Count; i++)
			{
				var promoId = toRemove[i];

				// remove this banner
				var obj = activeBanners[promoId];
				activeBanners.Remove(promoId);
				bannerList.Remove(obj);
				PooledObjectManager.Instance.ReleaseObject(obj);
				
				changeOccured = true;
			}

			if (changeOccured)
			{
				// bannerIdx is kept. If it now points past the list, getFromBannerList returns
				// null and FadeOut wraps it: index 2 with two banners left becomes 0.
				for (int i = 0; i < bannerList.Count; i++)
				{
					var pn = getFromBannerList(i);
					if (pn != null && pn.FadeState != PromoNotification.State.Off)
						pn.FadeOut();
				}
				state = State.FadeOut;
			}
		}
	}
}
