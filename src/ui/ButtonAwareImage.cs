/*
 * Keeps the Image's sprite in step with the button's interactable flag, using Enabled or Disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Image))]
	public class ButtonAwareImage : MonoBehaviour
	{
		public Button Button;
		public Sprite Enabled;
		public Sprite Disabled;

		Image image;
		bool state;

		void Awake()
		{
			image = GetComponent<Image>();

			if( Button.interactable )
			{
				image.sprite = Enabled;
			} else
			{
				image.sprite = Disabled;
			}

			state = Button.interactable;
		}

		void Start()
		{
			updateImage();
		}

		void updateImage()
		{
			// state remembers the last applied flag, so the sprite is reassigned only on the frame
			// the flag changes.
			if( Button.interactable != state )
			{
				if( Button.interactable )
				{
					image.sprite = Enabled;
				} else
				{
					image.sprite = Disabled;
				}
				state = Button.interactable;
			}
		}

		// Update is called once per frame
		void Update()
		{
			updateImage();
		}
	}
}
