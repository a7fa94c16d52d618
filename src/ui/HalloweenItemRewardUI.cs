/*
 * Shows the first two entries of an event reward, each as an icon and an "x" amount label, so the
 * reward must have at least two entries. Crystal currency uses the crystal sprite. Item rewards
 * are grouped: every HyperDrive or TimeWarp duration shares one sprite, and BountyRush_x5 and the
 * two ship tokens each have their own. Any other reward keeps whatever sprite the icon had before.
 * For example, HyperDrive_120sec with amount 3 shows the HyperDrive sprite and "x3".
 */
using System;
using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace aldetor.ui
{
    public class HalloweenItemRewardUI : MonoBehaviour
    {
        public Image Icon1;
        public Text Text1;

        public Image Icon2;
        public Text Text2;

        public Sprite Crystals;
        public Sprite AdvancedToken;
        public Sprite EliteToken;
        public Sprite BountyRush;
        public Sprite HyperDrive;
        public Sprite TimeWarp;

        public void SetReward(EventReward _reward)
        {
            SetReward(Icon1, Text1, _reward.Rewards[0]);
            SetReward(Icon2, Text2, _reward.Rewards[1]);
        }

        private void SetReward(Image _icon, Text _text, EventRewardEntry _reward)
        {
            if (_reward.Type == EventRewardType.Currency && _reward.Currency == WalletManager.Currency.Crystals)
            {
                _icon.sprite = Crystals;
            }
            else if (_reward.Type == EventRewardType.Items)
            {
                if (_reward.ItemType == WalletManager.ConsumableItemType.BountyRush_x5) { _icon.sprite = BountyRush; }
                if (_reward.ItemType == WalletManager.ConsumableItemType.HyperDrive_30sec || _reward.ItemType == WalletManager.ConsumableItemType.HyperDrive_120sec || _reward.ItemType == WalletManager.ConsumableItemType.HyperDrive_4min) { _icon.sprite = HyperDrive; }
                if (_reward.ItemType == WalletManager.ConsumableItemType.TimeWarp_4h || _reward.ItemType == WalletManager.ConsumableItemType.TimeWarp_12h || _reward.ItemType == WalletManager.ConsumableItemType.TimeWarp_24h) { _icon.sprite = TimeWarp; }
                if (_reward.ItemType == WalletManager.ConsumableItemType.ShipToken_Advanced) { _icon.sprite = AdvancedToken; }
                if (_reward.ItemType == WalletManager.ConsumableItemType.ShipToken_Ultimate) { _icon.sprite = EliteToken; }
            }
            _text.text = "x" + _reward.Amount;
        }
    }
}
