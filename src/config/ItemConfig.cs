/*
 * Asset defining how a currency or consumable item is shown: its images, HUD particle and target,
 * and localized name and description. Its sanity check reports any other asset that defines the
 * same currency or item.
 */
using aldetor.transaction.db;
using aldetor.debug;
using UnityEngine;
using System;
using aldetor.ui;

namespace aldetor.config
{
	[CreateAssetMenu(menuName = "AldeTor/Item")]
	public class ItemConfig : ScriptableObject, ISanityCheck
	{
		public EventRewardType			Type;
		public WalletManager.Currency	Currency;
		public WalletManager.ConsumableItemType ItemType;
		public Sprite Image;
		public Sprite SmallImage;
		public Sprite	GreyImage;
		public Prefetchable HudParticle;
		public HudPositionHelper.Type HudParticleTarget;
		public LocalizableTextProperty Name;
		public LocalizableTextProperty	Description;

		public bool DoSanityCheck()
		{
			bool ok = true;
			// An empty path loads every ItemConfig under any Resources folder.
			ItemConfig[] items = Resources.LoadAll<ItemConfig>(string.Empty);
			for (int i = 0; i < items.Length; i++)
			{
				// Skips itself by instance id so an asset is not reported as its own duplicate.
				if (items[i].GetInstanceID() != GetInstanceID())
				{
					ItemConfig item = items[i];

					// Currency assets clash on Currency and item assets on ItemType; other reward
					// types are never compared. A clash is reported from both sides when each
					// asset runs its own check.
					if (Type == EventRewardType.Currency && Type == item.Type && Currency == item.Currency)
					{
						Debug.LogWarning("Found duplicate Currency Definition: " + Currency);
						Debug.LogWarning("Object 1 is: ", this);
						Debug.LogWarning("Object 2 is: ", item);
						ok = false;
					}

					if (Type == EventRewardType.Items && Type == item.Type && ItemType == item.ItemType)
					{
						Debug.LogWarning("Found duplicate Item Definition: " + ItemType);
						Debug.LogWarning("Object 1 is: ", this);
						Debug.LogWarning("Object 2 is: ", item);
						ok = false;
					}
				}
			}
			return ok;
		}
	}
}
