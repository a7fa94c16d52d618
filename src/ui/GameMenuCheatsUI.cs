/*
 * Holds a cheat button for the game menu, but the component destroys its own GameObject as soon as
 * it wakes, so the button does not stay in the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;
using TMPro;

namespace aldetor.ui
{
	public class GameMenuCheatsUI : MonoBehaviour, IPoolingAware
	{
		public Button CheatButton;
		
		public IScreen CheatScreen;
		
		void Awake()
		{
			// in release we do not need this - thus we destroy it in Awake
			Destroy(gameObject);
		}

		/// <summary>
		/// Lets Reset add the click listener only once until onObjectReleased removes all listeners
		/// and clears it.
		/// </summary>
		private bool eventsRegistered = false;
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			CheatButton.onClick.RemoveAllListeners();
			eventsRegistered = false;
		}

		public void Reset()
		{
			if (!eventsRegistered)
			{
				CheatButton.onClick.AddListener(onCheatButton);

				eventsRegistered = true;
			}
		}
		
		private void onCheatButton()
		{
		}
	}
}
