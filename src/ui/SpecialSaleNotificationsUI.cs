/*
 * Runs the same banner rotation but builds banners only from each promotion's
 * SpecialNotificationReference. updatePromotions adds a pooled banner for each new active
 * promotion and releases banners whose promotion left the active list. After any change it fades
 * out every visible banner and restarts from FadeOut. Update then shows one banner at a time,
 * holding it 10 seconds when two or more exist before fading to the next in bannerList order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class SpecialSaleNotificationsUI : MonoBehaviour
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
		/// Both collections gain and lose the same object together; the dictionary serves lookup by
		/// promotion id and the list serves indexing.
		/// </summary>
		private Dictionary<string, GameObject> activeBanners = new Dictionary<string, GameObject>();
		private List<GameObject> bannerList = new List<GameObject>();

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

				// With zero or one banner the timer keeps growing but nothing rotates, so a single
				// banner stays visible.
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
				var pn = getFromBannerList(bannerIdx);
				// A null banner counts as faded out, so a removed entry or one without a
				// PromoNotification is skipped.
				if (pn == null || pn.FadeState == PromoNotification.State.Off)
				{
					bannerIdx++;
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
				// If the banner is gone, the state falls back to FadeOut, which moves to the next
				// index on the following frame.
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
				
				if (config.SpecialNotificationReference.IsAssigned)
					prefetchObjs.Add(config.SpecialNotificationReference);
			}
			// Loads every referenced asset synchronously so AssetCache.GetObject below can find
			// it.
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
					if (promotionConfig != null && promotionConfig.SpecialNotificationReference.IsAssigned) // special banner
					{
						var obj = AssetCache.Instance.GetObject<Prefetchable>(promotionConfig.SpecialNotificationReference);

						var bannerObj = PooledObjectManager.Instance.GetObject(obj);
						bannerObj.transform.SetParent(Content, false);
						bannerObj.transform.SetAsFirstSibling();
						bannerObj.transform.localPosition = Vector3.zero;
						bannerObj.transform.localScale = Vector3.one;

						var pui = bannerObj.GetComponent<IPromotionBannerUI>();
						if (pui != null)
							pui.SetPromotionState(promo);

						// Keyed by the config's Id, while lookups above use promo.PromotionId, so
						// these ids must be equal for the banner to be recognised on the next
						// sync.
						activeBanners.Add(promotionConfig.Id, bannerObj);
						bannerList.Add(bannerObj);
						changeOccured = true;
					}
				}
			}

			// Deletion waits for a second loop because changing the dictionary while enumerating
			// its Keys would throw.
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
				// Banners already Off are skipped. bannerIdx is not reset, so the rotation resumes
				// from the current index, or wraps to 0 if the list has shrunk below it.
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
