/*
 * Renders one ship part row in the hangar list and raises Clicked with its config when the button
 * is pressed. SetConfig fills name and rarity, loads the icon asynchronously, finds the highest
 * unlocked tier from collected fragments, fills one modifier slot per tier and sets the progress
 * bar toward the next tier, or to maxed. The new badge shows for an unlocked, unseen tier, except
 * for a default part at tier 0, and is refreshed by SetConfig and SetSelected. The button handler
 * is added on Reset and removed on pool release.
 */
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.util;

using System;

namespace aldetor.ui
{
    public class ShipPartEntryUI : MonoBehaviour, IPoolingAware
    {
        public Image Image;
        public Text Name;
        public Text Rarity;
        public GameObject NewBadge;

        /// <summary>
        /// SetConfig checks one tier per slot, so the length of this array sets how many tiers the
        /// row shows.
        /// </summary>
        public ShipPartEntryModifierUI[] Modifiers = new ShipPartEntryModifierUI[5];

        public GameObject UnlockText;
        public GameObject LevelupText;
        public ProgressBarWithText Progress;

        public TutorialAwareButton Button;

        public GameObject LockedGroup;
        public GameObject UnlockedGroup;

        public GameObject SelectedMarker;

        private ShipPartConfig config;
        public ShipPartConfig Config
        {
            get
            {
                return config;
            }
        }
        public event Action<ShipPartConfig> Clicked;

        public void SetHighlightLayer(Transform _layer)
        {
            Button.HighlightObject.SetHighlightLayer(_layer);
        }

        public void SetConfig(ShipPartConfig _config)
        {
            this.config = _config;

            // Tutorial ids are built from the config name, so the tutorial can target a particular
            // part's row, progress bar and modifier slots.
            Button.SetTutorialId("PART_ENTRY_" + this.config.name);
            Progress.SetTutorialId("PART_ENTRY_" + this.config.name + "_progress");

            Name.text = _config.Name.LocalizedText;
            Rarity.text = GlobalConfig.Instance.ShipFragments.GetLocalizedName(this.config.Rarity);

			AssetCache.Instance.Ensure(_config.PartIcon, () =>
			{
                // The callback can run after this pooled row has been set to another part;
                // comparing config with the captured _config stops a late icon from replacing the
                // newer one.
                if (Image && Image.isActiveAndEnabled && this.config == _config)
                {
                    Image.sprite = AssetCache.Instance.GetObject<Sprite>(_config.PartIcon);
                }
			});

			Rarity.color = GlobalConfig.Instance.ShipFragments.GetColor(this.config.Rarity);

            var fragments = ShipManager.Instance.GetCollectedFragments(this.config.Id);
            // -1 means no tier unlocked; the loop raises it to the highest unlocked slot index,
            // e.g. slots 0 and 1 unlocked gives 1.
            var tier = -1;

            for (int i = 0; i < Modifiers.Length; i++)
            {
                var unlocked = this.config.Modifier.IsTierUnlocked(fragments, i);

                if (unlocked && tier < i)
                {
                    tier = i;
                }

                Modifiers[i].SetTutorialId("PART_ENTRY_" + this.config.name + "_" + i);
                Modifiers[i].SetUnlocked(unlocked);

                if (unlocked)
                {
                    var m = _config.Modifier.GetModifier(i);
                    var text = ShipPartManager.Instance.GetModifierDescription(m, unlocked);

                    Modifiers[i].SetText(text);
                }
                else
                {
                    Modifiers[i].SetText("???");
                }
            }

            var isDefaultTier1 = tier == 0 && this.config.IsDefault;

            UpdateNewBadge();
            UnlockText.SetActive(tier < 0);
            LevelupText.SetActive(tier >= 0);

            LockedGroup.SetActive(tier < 0);
            UnlockedGroup.SetActive(tier >= 0);

            // Caps tier at the last tier index when the row has more slots than the part has
            // tiers.
            tier = Mathf.Clamp(tier, -1, this.config.Modifier.TierCount - 1);

            // At the last tier there is nothing left to progress toward, so both hint texts are
            // hidden.
            if (tier >= this.config.Modifier.TierCount - 1)
            {
                Progress.SetMaxed();

                LevelupText.SetActive(false);
                UnlockText.SetActive(false);
            }
            else
            {
                var min = this.config.Modifier.GetFragmentsForTier(tier);
                var max = this.config.Modifier.GetFragmentsForTier(tier + 1);

                // Progress is measured within the current tier: if the current tier needs 10
                // fragments, the next needs 25 and 18 are collected, the bar shows 8 of 15.
                Progress.SetValues(fragments - min, max - min);
            }
        }

        private void UpdateNewBadge()
        {
            var fragments = ShipManager.Instance.GetCollectedFragments(this.config.Id);

            bool isUnlocked = this.config.Modifier.IsTierUnlocked(fragments, 0);
            int tier = this.config.Modifier.GetTier(fragments);

            bool isDefaultTier1 = tier == 0 && this.config.IsDefault;

            // The badge needs tier 0 unlocked and the current tier not yet marked seen; a default
            // part at tier 0 never shows it.
            NewBadge.SetActive(isUnlocked && (tier >= 0) && !ShipManager.Instance.HasSeenShipPart(this.config.Id, tier) && !isDefaultTier1);
        }

        public void SetSelected(bool _val)
        {
            SelectedMarker.SetActive(_val);

            UpdateNewBadge();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Button.Clicked -= onButtonClicked;
        }

        public void Reset()
        {
            Button.Clicked += onButtonClicked;
        }

        private void onButtonClicked(TutorialAwareButton _tutorialAwareButton)
        {
            if (Clicked != null)
            {
                Clicked(config);
            }
        }
    }
}
