/*
 * One slot button in the slot-selection overlay: it shows the slot's current ability and reports
 * its id when that ability may be assigned, and flashes an error highlight otherwise. Reset
 * subscribes the button once, guarded by a flag that unregistering clears.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor.config;

namespace aldetor.ui
{
	public class SelectSlotUI : MonoBehaviour, IPoolingAware
	{
		public event Action<int> Clicked;

		public Image Image;
		public Text Text;
		public TutorialAwareButton Button;
		public Sprite EmptyImage;
		public GameObject CooldownText;
		public Highlight ErrorHighlight;


		private int id;
		private PlayerShipAbilityConfig ability;
        private bool registeredToEvents = false;

        public void SetId(int _id)
		{
			this.id = _id;
		}

		public void SetAbility(PlayerShipAbilityConfig _ability)
		{
			ability = _ability;
			if (ability != null)
			{
				Image.sprite = ability.Image;
				this.Text.text = ability.Name.LocalizedText;
			}
			else
			{
				Image.sprite = EmptyImage;
				this.Text.text = String.Empty;
			}

			// The cooldown text appears whenever the ability manager reports the slot's ability as
			// not assignable; for an empty slot, null is passed as well.
			CooldownText.SetActive(!AbilityManager.Instance.IsAssignable(ability));
		}

		#region IPoolingAware overrides
		public void onObjectReleased(GameObject _releasedObject)
        {
            unregisterEvents();
        }

        public void onDestroy()
        {
            unregisterEvents();
        }

        private void unregisterEvents()
        {
            Button.Clicked -= onButton;

            registeredToEvents = false;
        }

        public void Reset()
        {
            if(registeredToEvents == false)
            {
                Button.Clicked += onButton;

                registeredToEvents = true;
            }
		}

        private void onButton(TutorialAwareButton _tutorialAwareButton)
		{
			// Clicks on a slot whose ability is not assignable never reach Clicked.
			if (AbilityManager.Instance.IsAssignable(this.ability))
			{
				if (Clicked != null)
				{
					Clicked.Invoke(id);
				}
			}
			else
			{
				ErrorHighlight.SetHighlight(true);
			}
		}
		#endregion
	}
}
