/*
 * Renders one ability entry in the ability list and reports clicks on it. SetAbility stores the
 * config, fills in the name and description, subscribes to the button and calls
 * updateUnlockIndiciator. That method picks the unlocked or locked layout from the statistics and
 * ship data. A click marks the ability as seen through a transaction, refreshes the layout and
 * raises Clicked with the stored config. The button subscription made in SetAbility is removed
 * when the pool releases the object.
 */
using System;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class AbilityInfoUI : MonoBehaviour, IPoolingAware
	{
		public event Action<config.PlayerShipAbilityConfig> Clicked;

		public Image Image;
		public GameObject NewBadge;
		public TutorialAwareButton Button;
		public Text Name;
		public Text Description;
		public LocalizableText SectorText;

		public GameObject StatsDisplay;
		public LocalizableText CoolDown;
		public Text Stats;

		public GameObject LockedSectorGroup;
		public GameObject LockedResearchGroup;
		public GameObject UnlockedGroup;

		private config.PlayerShipAbilityConfig ability;

		private void updateUnlockIndiciator()
		{
			if (ability.Ability != null)
			{
				// A present EventLevelContext counts as cutscene mode: the button is hidden and
				// the new badge is suppressed.
				bool cutsceneModeActive = (EventLevelContext.Instance != null);

				bool unlocked = ability.IsUnlocked(TransactionDBManager.Instance.Statistics, TransactionDBManager.Instance.ShipData);

				// The button accepts clicks only when the ability is unlocked and the ability
				// manager allows assigning it.
				Button.Button.interactable = unlocked && config.AbilityManager.Instance.IsAssignable(ability);
				Button.gameObject.SetActive(!cutsceneModeActive);

				var shipManager = ShipManager.Instance;
				NewBadge.SetActive(unlocked && !config.AbilityManager.Instance.IsTutorialAbility(ability.Id) && !shipManager.HasSeenAbility(ability.Id) && !cutsceneModeActive);
				if (unlocked)
				{
					Image.sprite = ability.Image;
					Image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

					LockedSectorGroup.gameObject.SetActive(false);
					LockedResearchGroup.gameObject.SetActive(false);
					UnlockedGroup.gameObject.SetActive(true);

					CoolDown.SetText(ability.GetCooldown().ToString());
					double boostValue = shipManager.GetShipPropertyValue(ShipPropertyType.Abilities);
					double boostedValue = BoostHelper.CalculateBoostedValue(boostValue, BoostQueryType.AbilityValue);

					var fullBoostedValue = ability.GetFinalAbilityValue(boostedValue);

					string boosted = fullBoostedValue.DoubleToFormatedString();
					// Values strictly between 0 and 100 are rounded to one decimal instead, e.g.
					// 12.34 becomes Round(123.4) / 10 = 12.3; other values keep the helper's
					// formatting.
					if (fullBoostedValue > 0 && fullBoostedValue < 100)
						boosted = (System.Math.Round(fullBoostedValue * 10.0) / 10.0).ToString();

					Stats.text = ability.Stat.LocalizedText.Replace("##1##", boosted);
				}
				else
				{
					Image.sprite = ability.Image;
					Image.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

					UnlockedGroup.gameObject.SetActive(false);

					if (ability.UnlockType == config.PlayerShipAbilityConfig.TechUnlockTypes.Sector)
					{
						LockedSectorGroup.SetActive(true);
						LockedResearchGroup.SetActive(false);
						SectorText.gameObject.SetActive(true);

						// The stored sector is shown plus one, so an UnlockSector of 0 displays as
						// 1.
						SectorText.SetText(ability.UnlockSector + 1);
					}
					else if (ability.UnlockType == config.PlayerShipAbilityConfig.TechUnlockTypes.Techtree)
					{
						LockedSectorGroup.SetActive(false);
						LockedResearchGroup.SetActive(true);
						SectorText.gameObject.SetActive(false);
					}
				}
			}
		}

		private void onButtonClicked(TutorialAwareButton _button)
		{
			var shipManager = ShipManager.Instance;
			// The seen-marking transaction is applied only once, and the refresh that follows
			// reflects it before listeners get the click.
			if (shipManager.HasSeenAbility(ability.Id) == false)
			{
				MarkTechTransaction newTrans = new MarkTechTransaction(ability.Id);
				TransactionDBManager.Instance.ApplyTransaction(newTrans);
			}

			updateUnlockIndiciator();
			if (Clicked != null)
				Clicked.Invoke(ability);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Button.Clicked -= onButtonClicked;
		}

		private void OnDestroy()
		{
		}

        public void Reset()
        {
        }

        /// <summary>
        /// Configs without an Ability get a placeholder name, with no button subscription and no
        /// unlock layout.
        /// </summary>
        public void SetAbility(config.PlayerShipAbilityConfig _ability)
		{
			ability = _ability;

			if (ability.Ability != null)
			{
				Name.text = ability.Name.LocalizedText;
				Description.text = ability.Description.LocalizedText;
				Button.SetTutorialId("TECH_" + ability.name + "_BUTTON");

				Button.Clicked += onButtonClicked;

				updateUnlockIndiciator();
			}
			else
			{
				Image.sprite = ability.Image;
				Name.text = "Coming soon";
			}
		}
	}
}
