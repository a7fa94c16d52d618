using UnityEngine;
using UnityEngine.UI;
using System;

namespace aldetor.ui
{
	/// <summary>
	/// A button that flips an on/off state on every click and then raises StateChanged. Setting
	/// State from code only updates the look and raises nothing, so a screen can mirror a stored
	/// flag without hearing its own write back.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ToggleButton : MonoBehaviour
	{
		/// <summary>
		/// Shown while the state is on; optional.
		/// </summary>
		public GameObject Checkmark;

		[SerializeField]
		private bool state;

		private Button button;

		public event Action StateChanged;

		public bool State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
				updateVisuals();
			}
		}

		void Awake()
		{
			button = GetComponent<Button>();
			if( button != null )
			{
				button.onClick.AddListener( onClick );
			}
			updateVisuals();
		}

		void OnDestroy()
		{
			if( button != null )
			{
				button.onClick.RemoveListener( onClick );
			}
		}

		private void onClick()
		{
			State = !state;
			if( StateChanged != null )
			{
				StateChanged();
			}
		}

		private void updateVisuals()
		{
			if( Checkmark != null )
			{
				Checkmark.SetActive( state );
			}
		}
	}
}
