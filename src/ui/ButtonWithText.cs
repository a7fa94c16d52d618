/*
 * A Button that can relabel its Text child; SetText ignores calls when no Text is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ButtonWithText : Button
	{
		public Text TextObject;

		public void SetText( string _text )
		{
			if( TextObject != null )
			{
				TextObject.text = _text;
			}
		}

	}
}
