/*
 * Displays one equipped ability slot and reports its index when tapped. SetAbility shows the
 * ability's name and image, or an empty label and EmptyImage for null, and mirrors the sprite onto
 * the selected highlight. SetSlot stores the index that Clicked carries.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.ui;

namespace aldetor.ui
{
	public class AbilitySelectionUI : MonoBehaviour, IPoolingAware
	{
		public event Action<int> Clicked;

		public TutorialAwareButton Button;
		public Text Label;
		public Image Image;
        public Sprite EmptyImage;
        public GameObject CooldownDisplay;
        public Highlight SelectedHighlight;
        public Highlight ErrorHighlight;


		private config.PlayerShipAbilityConfig ability;
		public config.PlayerShipAbilityConfig Ability { get { return ability; } }
		private int slot;

		public void SetAbility(config.PlayerShipAbilityConfig _ability)
		{
			this.ability = _ability;
            if(ability != null)
            {
                this.Label.text = ability.Name.LocalizedText;
                this.Image.sprite = ability.Image;

                // Update Highligght image
                var image = this.SelectedHighlight.GetComponent<Image>();
                // The highlight's Image component is optional; without one, only the label and the
                // main image change.
                if(image != null)
                {
                    image.sprite = ability.Image;
                }
            }
            else
            {
                this.Label.text = String.Empty;
                this.Image.sprite = EmptyImage;

                // Update Highligght image
                var image = this.SelectedHighlight.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = EmptyImage;
                }
            }
		}

		public void SetSlot(int _slot)
		{
			this.slot = _slot;
		}

		private void Start()
		{
		}

		/// <summary>
		/// Until SetSlot is called, the reported index is 0.
		/// </summary>
		private void onButtonClicked(TutorialAwareButton _button)
		{
			if (Clicked != null)
				Clicked.Invoke(slot);
		}

        public void SetCooldown(bool _val)
        {
            CooldownDisplay.SetActive(_val);
        }

		#region IPoolAware overrides
        public void onObjectReleased(GameObject _releasedObject)
        {
			Button.Clicked -= onButtonClicked;

		}

        /// <summary>
        /// Reset adds the button handler and onObjectReleased removes it, so the button holds one
        /// subscription as long as the two calls alternate.
        /// </summary>
        public void Reset()
        {
			Button.Clicked += onButtonClicked;
		}
		#endregion
	}
}
