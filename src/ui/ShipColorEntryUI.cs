/*
 * Presents one pooled colour swatch button. SetConfig shows the style's image and, when the
 * player's highest sector is below the style's unlock sector, a locked background plus the unlock
 * sector number. Reset adds the button handler and onObjectReleased removes it; a click is
 * forwarded as Clicked carrying the config.
 */
using aldetor.config;
using System;

using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ShipColorEntryUI : MonoBehaviour, IPoolingAware
    {
		public Image Image;
		public TutorialAwareButton Button;

		public Sprite LockedBackground;
        public GameObject LockedGroup;

        public LocalizableText LockedText;

        private ShipColorStyleConfig config;
        public ShipColorStyleConfig Config
        {
            get
            {
                return config;
            }
        }

        public event Action<ShipColorStyleConfig> Clicked;

        public void SetConfig(ShipColorStyleConfig _config)
        {
			config = _config;

            Image.sprite = _config.Image;

            // Locking depends only on sector progress, compared strictly: reaching the unlock
            // sector itself unlocks the style.
            var isLocked = GameProgressManager.Instance.HighestSector < this.config.UnlockSector;

            if (isLocked)
            {
                Button.Button.image.sprite = LockedBackground;
                LockedText.SetText(this.config.UnlockSector);
            }

            LockedGroup.SetActive(isLocked);
        }

        public void SetSelected(bool _val)
        {
            // A selected swatch is made non-interactable so it cannot be picked again.
            Button.Button.interactable = !_val;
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
