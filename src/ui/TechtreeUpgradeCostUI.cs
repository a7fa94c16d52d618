/*
 * Lists what the next level of a tech tree entry needs: research time, item costs against the
 * wallet, and prerequisite entries with their current and required levels. SetConfig fills a fixed
 * pool of resource and prerequisite widgets, showing one widget per requirement and hiding the
 * rest. Nothing is filled when the entry is at its last level. Clicking a prerequisite widget
 * raises ResearchClicked with that parent's id, so SetConfig must have run first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using aldetor.transaction;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class TechtreeUpgradeCostUI : MenuSubUI
	{
		public LocalizableText TimerLabel;
		public List<TechtreeUpgradeScreenResourceUI> Resources = new List<TechtreeUpgradeScreenResourceUI>();
		public List<TechtreeUpgradeScreenResourceUI> Techtree = new List<TechtreeUpgradeScreenResourceUI>();
		
		public event Action<string> ResearchClicked;
		
		TechtreeEntryConfig config = null;
		
		public override void onShow()
		{
			for(int i = 0; i < Techtree.Count; i++)
			{
				Techtree[i].Clicked += onResourceClicked;
			}
		}
		
		public override void onHide()
		{
			for(int i = 0; i < Techtree.Count; i++)
			{
				Techtree[i].Clicked -= onResourceClicked;
			}
		}

		void onResourceClicked(TechtreeUpgradeScreenResourceUI.ResourceType _resourceType, int _i)
        {
			// Recomputes the next level at click time, so the widget index maps onto the current
			// next level's parents list, which is the same list SetConfig used to fill the
			// widgets.
			int level = config.GetLevel(TransactionDBManager.Instance.ShipData);
			int max = config.Levels.Count;
			
			if(level < max)
			{
				TechtreeLevel data = config.GetLevelData(level + 1);
				TechtreeParentsEntry entry = data.Parents[_i];
				
				// call action
				if(ResearchClicked != null)
				{
					ResearchClicked(entry.Parent.Id);
				}
			}
        }

        public void SetConfig(TechtreeEntryConfig _config)
        {
            this.config = _config;

			int level = _config.GetLevel(TransactionDBManager.Instance.ShipData);
			int max = _config.Levels.Count;
			
			
			//
			// don't display current unlocked unless ther's an update
			//
			if(level < max)
			{
				TechtreeLevel data = _config.GetLevelData(level + 1);
				
				TimerLabel.SetText(GameUtil.TimeSpanToString(TimeSpan.FromSeconds(data.Duration)));
				
				//
				// resources
				//
				for(int i = 0; i < Resources.Count; i++)
				{
					if(i < data.Costs.Count)
					{
						TechtreeCostEntry resource = data.Costs[i];
						ItemConfig itemData = ItemManager.Instance.GetConfigByType(resource.ItemType);
						int walletCount = WalletManager.Instance.GetItemCount(resource.ItemType);

						// Each reused widget is hidden, filled and shown again so it picks up the
						// new data; e.g. two costs with three widgets leave the third inactive.
						Resources[i].onHide();
						Resources[i].gameObject.SetActive(true);
						Resources[i].SetData(itemData.SmallImage, walletCount, resource.Amount);
						Resources[i].onShow();
					}
					else
					{
						Resources[i].onHide();
						Resources[i].gameObject.SetActive(false);
					}
				}
				
				//
				// techtree
				//
				for(int i = 0; i < Techtree.Count; i++)
				{
					if(i < data.Parents.Count)
					{
						TechtreeParentsEntry parent = data.Parents[i];
						AssetCache.Instance.EnsureSync(parent.Parent.Image);
						Sprite parentSprite = AssetCache.Instance.GetObject<Sprite>(parent.Parent.Image);
						// Passed along with the required level, e.g. 2 and 3 while the parent
						// still needs one more level.
						int parentLevel = TransactionDBManager.Instance.ShipData.techtree.GetLevel(parent.Parent.Id);
						int requiredParentLevel = parent.Level;

						Techtree[i].onHide();
						Techtree[i].gameObject.SetActive(true);
						Techtree[i].SetData(parentSprite, parentLevel, requiredParentLevel);
						Techtree[i].onShow();
					}
					else
					{
						Techtree[i].onHide();
						Techtree[i].gameObject.SetActive(false);
					}
				}
			}
        }
	}
}
