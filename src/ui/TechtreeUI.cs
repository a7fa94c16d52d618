/*
 * Shows one research category's tiers in a scroll view, relays entry clicks through Clicked and
 * refreshes all tiers whenever TechtreeManager reports an update. onShow subscribes to the manager
 * and the tiers, then scrolls to the entry whose id is held by the category's running timer.
 * onHide undoes the subscriptions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.transaction;

namespace aldetor.ui
{
	public class TechtreeUI : MonoBehaviour
	{
		public TechtreeEntryConfig.ResearchCategory Category;
		public List<TechtreeTierUI> Tiers = new List<TechtreeTierUI>();
		public ScrollRect ScrollRect;
		public RectTransform Content;
		public RectTransform ViewPort;
		
		public event Action<TechtreeEntryConfig> Clicked;
		

		#region Events
		public void onShow()
		{
			TechtreeManager.Instance.TechtreeUpdated += onTechtreeUpdated;

			for(int i = 0; i < Tiers.Count; i++)
			{
				Tiers[i].Clicked += onTierClicked;
				Tiers[i].onShow();
			}

			// scroll to active item
			string timerKey = Category.ToString();
			// The timer key is the category name, the same key the research timer and progress
			// widgets read.
			if(TransactionDBManager.Instance.Statistics.timers.HasEntry(timerKey))
			{
				string targetId = TransactionDBManager.Instance.Statistics.timers.GetId(timerKey);

				// find target item in hirarcy
				RectTransform targetRect = null;
				bool found = false;
				for(int i = 0; i < Tiers.Count; i++)
				{
					if(Tiers[i].GetEntryTransform(targetId, out targetRect))
					{
						found = true;
						break;
					}
				}

				if(found)
				{
					// bounds of the target item in content space
					Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(Content, targetRect);

					// normalize scroll value
					float offset = Content.rect.height - ViewPort.rect.height;
					// Maps the target's centre height to 0..1 for a content pivot at its centre;
					// e.g. content 1000 high and a viewport 400 high give offset 600, so a centre
					// at y = 0 gives 0.5 and y = 300 gives 1, the top.
					float data = (bounds.center.y + (offset * 0.5f)) / offset;

					// clamp
					data = Mathf.Clamp01(data);

					ScrollRect.verticalNormalizedPosition = data;
				}
			}
		}
		
		public void onHide()
		{
			TechtreeManager.Instance.TechtreeUpdated -= onTechtreeUpdated;
			
			for(int i = 0; i < Tiers.Count; i++)
			{
				Tiers[i].Clicked -= onTierClicked;
				Tiers[i].onHide();
			}
		}
		#endregion
		
		
		void onTechtreeUpdated ()
		{
			RefreshUI();
		}
		
		//
		// refresh the UI
		//
		public void RefreshUI()
		{
			for(int i = 0; i < Tiers.Count; i++)
			{
				Tiers[i].RefreshUI();
			}
		}


		void onTierClicked(TechtreeEntryConfig _config)
		{
			if(Clicked != null)
			{
				Clicked(_config);
			}
		}
	}
}
