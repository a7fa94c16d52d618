/*
 * Keeps a row of pooled icons in sync with the active temporary boosts and the bounty rush count.
 * An icon is added when its boost has time left or the rush count is positive, and released
 * otherwise. Icons are held in a dictionary keyed by their prefab Id, so each prefab appears at
 * most once. Manager events and each icon's TimerFinished event all lead back into the same add
 * and remove logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.ui
{
	public class ActiveItemsUI : MonoBehaviour
	{
		[Header("Icons")]
		public Prefetchable Credits_x2_Icon;
		public Prefetchable MGDamage_x2_Icon;
		public Prefetchable HyperDrive_Icon;
		public Prefetchable BountyRush_Icon;

		/// <summary>
		/// Maps a prefab Id to its live icon; addIcon and removeIcon both check it first, so
		/// repeated calls with the same state are harmless.
		/// </summary>
		private Dictionary<string, ActiveItemsIconUI> icons = new Dictionary<string, ActiveItemsIconUI>();

		public IScreen InventoryScreen;
		
		private void Awake()
		{
		}
	
		private void Start()
		{
			BoostManager.Instance.BoostsUpdated += onBoostsUpdated;
			BountyRushContext.Instance.Changed += onBountyRushContextChanged;
			
			// Runs both handlers once so the icons match any state that existed before
			// subscribing.
			onBoostsUpdated();
			onBountyRushContextChanged();
		}
		
		private void OnDestroy()
		{
			BoostManager.Instance.BoostsUpdated -= onBoostsUpdated;
			BountyRushContext.Instance.Changed -= onBountyRushContextChanged;
			
			foreach (var icon in icons.Values)
			{
				icon.Clicked -= onIconClicked;
				icon.TimerFinished -= onTimerfinished;
				PooledObjectManager.Instance.ReleaseObject(icon.gameObject);
			}
			icons.Clear();
		}

		private void onBoostsUpdated()
		{
			var mgr = BoostManager.Instance;

			// Boost types with no mapped prefab field leave icn null and are skipped; the bounty
			// rush icon is handled by its own handler instead.
			foreach (BoostManager.TemporaryBoostType typeValue in System.Enum.GetValues(typeof(BoostManager.TemporaryBoostType)))
			{
				Prefetchable icn = null;
				
				if (typeValue == BoostManager.TemporaryBoostType.Credits_x2)
					icn = Credits_x2_Icon;
				else if (typeValue == BoostManager.TemporaryBoostType.HyperDrive)
					icn = HyperDrive_Icon;
				else if (typeValue == BoostManager.TemporaryBoostType.MGDamage_x2)
					icn = MGDamage_x2_Icon;

				if (icn != null)
				{
					if (mgr.GetRemainingTime(typeValue) > 0)
					{
						addIcon(icn);
					}
					else
					{
						removeIcon(icn.Id);
					}
				}
			}
		}

		private void onBountyRushContextChanged()
		{
			if (BountyRushContext.Instance.RushCount <= 0)
			{
				removeIcon(BountyRush_Icon.Id);
			}
			else
			{
				addIcon(BountyRush_Icon);
			}
		}
		
		private void addIcon(Prefetchable _icon)
		{
			if (!icons.ContainsKey(_icon.Id))
			{
				var iconObj = PooledObjectManager.Instance.GetObject(_icon);
				
				// delay layout handling to prevent propagated layout changes when there are more than 1 icon
				iconObj.transform.SetParent(null, false);
				iconObj.transform.SetParent(transform, false);
				
				var ic = iconObj.GetComponent<ActiveItemsIconUI>();
				ic.Clicked += onIconClicked;
				ic.TimerFinished += onTimerfinished;
				
				icons.Add(_icon.Id, ic);
			}
		}

		/// <summary>
		/// Rescanning every boost removes any icon whose remaining time has reached zero.
		/// </summary>
		private void onTimerfinished()
		{
			onBoostsUpdated();
		}

		private void removeIcon(string _iconId)
		{
			if (icons.ContainsKey(_iconId))
			{
				var icon = icons[_iconId];
				icon.Clicked -= onIconClicked;
				icon.TimerFinished -= onTimerfinished;
				PooledObjectManager.Instance.ReleaseObject(icon.gameObject);
				icons.Remove(_iconId);
			}
		}

		private void onIconClicked()
		{
		}
	}
}
