/*
 * Builds a horizontally scrolling list of ship color entries and tracks which one is selected.
 * Start takes a pooled entry for each configured color, wires its click event, then applies the
 * stored selection and scrolls to it. Clicking a color whose unlock sector is above the player's
 * highest sector pulses a warning instead. Otherwise the color is marked selected and
 * ColorSelected is raised. Scrolling is eased in Update over half a second.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using aldetor.util;
using aldetor.config;
using UnityEngine.UI;

namespace aldetor.ui
{

	public class ColorSelectionUI : MonoBehaviour
	{
		public ScrollRect ScrollRect;

		public RectTransform Content;
		public Prefetchable ColorEntry;

		public PulsingWarning Warning;
		public LocalizableText WarningText;

		public event Action<ShipColorStyleConfig> ColorSelected;

		/// <summary>
		/// Entries in the same order as the configured colors; an entry's index drives the scroll
		/// position.
		/// </summary>
		private List<ShipColorEntryUI> items = new List<ShipColorEntryUI> ();

		/// <summary>
		/// Kept so a SelectColor call made before Start, while items is still empty, is applied
		/// once the entries exist.
		/// </summary>
		private ShipColorStyle selectedStyle;

		private ValueEasing scrollEasing;

		/// <summary>
		/// Is called before the first frame.
		/// Creates all GUI elements for the configured ship colors.
		/// </summary>
		private void Start()
		{
			items.Clear ();

			List<ShipColorStyleConfig> colors = ShipPartManager.Instance.GetColors ();
			for (int i = 0; i < colors.Count; i++) {
				GameObject entryObj = PooledObjectManager.Instance.GetObject (ColorEntry);
				entryObj.transform.SetParent (Content, false);

				ShipColorEntryUI entry = entryObj.GetComponent<ShipColorEntryUI> ();
				entry.SetConfig (colors [i]);
				entry.Clicked += onColorClicked;

				items.Add (entry);
			}

			SelectColor (selectedStyle, true);
		}

		private void onColorClicked(ShipColorStyleConfig _shipColorStyleConfig)
		{
			// Locked when the player has not reached the unlock sector, e.g. HighestSector 2 with
			// UnlockSector 3; the warning text receives that sector number.
			bool locked = GameProgressManager.Instance.HighestSector < _shipColorStyleConfig.UnlockSector;
			if (locked) {
				WarningText.SetText (_shipColorStyleConfig.UnlockSector);
				Warning.Pulse ();
			} else {
				// Clicks select without scrolling; only the call from Start asks for a scroll
				// here.
				SelectColor (_shipColorStyleConfig.Style, false);
				if (ColorSelected != null) {
					ColorSelected (_shipColorStyleConfig);
				}
			}
		}

		public void SelectColor(ShipColorStyle _style, bool _scrollToColor)
		{
			selectedStyle = _style;

			// Every entry whose style matches is marked, and the last match sets styleIdx; if none
			// match, styleIdx stays 0 and the list scrolls to its start.
			int styleIdx = 0;
			for (int i = 0; i < items.Count; i++) {
				ShipColorEntryUI entry = items [i];

				entry.SetSelected (entry.Config.Style == _style);

				if (entry.Config.Style == _style) {
					styleIdx = i;
				}
			}

			if (items.Count > 0 && _scrollToColor) {
				// Maps the index to 0..1, e.g. index 2 of 5 entries gives 2/4 = 0.5; Max(1, ...)
				// keeps a single entry from dividing by zero.
				float scrollPos = (float)styleIdx / (float)Mathf.Max (1, items.Count - 1);
				scrollEasing = new ValueEasing (ScrollRect.horizontalNormalizedPosition, scrollPos, 0.5f, SplineEasing.QuadInOut);
			}

		}

		/// <summary>
		/// Is called per frame.
		/// Perform updates of easings
		/// </summary>
		private void Update()
		{
			// Drops the easing once it ends, so the position is no longer overwritten each frame.
			if (scrollEasing != null) {
				scrollEasing.Increase (Time.deltaTime);
				ScrollRect.horizontalNormalizedPosition = scrollEasing.Current;
				if (scrollEasing.EndReached) {
					scrollEasing = null;
				}
			}
		}
	}
}
