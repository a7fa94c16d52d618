/*
 * Shows one resource requirement as an icon with current and needed amounts, coloured with
 * ErrorColor when short, and reports taps through Clicked with its Type and Idx. onShow and onHide
 * must pair to add and remove the button listener.
 */
using System;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui {
	public class TechtreeUpgradeScreenResourceUI : MonoBehaviour {

		public enum ResourceType {
			Item,
			Techtree
		}

		[HeaderAttribute ( "Id" )]
		public ResourceType Type;
		public int Idx = 0;
		[HeaderAttribute ( "UI" )]
		public Image Image;
		public LocalizableText Text;
		public TutorialAwareButton Button;
		public Color TextColor;
		public Color ErrorColor;

		public event System.Action<ResourceType, int> Clicked;

		public void SetData (Sprite _sprite, int _current, int _needed)
		{
			Image.sprite = _sprite;
			Text.SetText( _current, _needed );

			// With current 3 and needed 5 the text uses ErrorColor; with 5 and 5 it uses
			// TextColor.
			if ( _current < _needed ) {
				Text.color = ErrorColor;
			}
			else {
				Text.color = TextColor;
			}
		}

		public void onShow ()
		{
			Button.Clicked += onButtonClicked;
		}

		public void onHide ()
		{
			Button.Clicked -= onButtonClicked;
		}

		private void onButtonClicked (TutorialAwareButton _tutorialAwareButton)
		{
			if ( Clicked != null ) {
				Clicked( Type, Idx );
			}
		}
	}
}
