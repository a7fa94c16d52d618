/*
 * Groups the entry widgets of one tech tree tier. onShow and onHide subscribe or unsubscribe each
 * entry's click and pass the show or hide on to the entry. RefreshUI refreshes every entry, and
 * entry clicks are raised again as this tier's Clicked event.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using aldetor.config;

namespace aldetor.ui
{
	public class TechtreeTierUI : MonoBehaviour
	{
		public List<TechtreeEntryUI> Entries = new List<TechtreeEntryUI>();
		
		public event Action<TechtreeEntryConfig> Clicked;
		
		
		//
		// get the transform for the entry with the requested _id
		//
		public bool GetEntryTransform(string _id, out RectTransform _pos)
		{
			// Returns the first entry whose config id matches; when nothing matches, the out value
			// stays null and the result is false.
			_pos = null;
			
			for(int i = 0; i < Entries.Count; i++)
			{
				if(Entries[i].Config.Id == _id)
				{
					_pos = Entries[i].GetComponent<RectTransform>();
					
					return true;
				}
			}
			
			return false;
		}


		#region Events
		public void onShow()
		{
			for(int i = 0; i < Entries.Count; i++)
			{
				Entries[i].Clicked += onEntryClicked;
				Entries[i].onShow();
			}
		}
		
		public void onHide()
		{
			for(int i = 0; i < Entries.Count; i++)
			{
				Entries[i].Clicked -= onEntryClicked;
				Entries[i].onHide();
			}
		}
		#endregion
		
		
		//
		// refresh the UI
		//
		public void RefreshUI()
		{
			for(int i = 0; i < Entries.Count; i++)
			{
				Entries[i].RefreshUI();
			}
		}

		void onEntryClicked(TechtreeEntryConfig _config)
		{
			if(Clicked != null)
			{
				Clicked(_config);
			}
		}
	}
}
