/*
 * Each frame, shows a countdown for one tech tree entry set through SetConfig, reading the
 * research timer stored under the entry's category name; before SetConfig, Update does nothing.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;

namespace aldetor.ui
{
	public class TechtreeResearchTimerUI : MenuSubUI
	{
		public Text TimerLabel;

		TechtreeEntryConfig config;
		
		
		public void SetConfig(TechtreeEntryConfig _config)
		{
			this.config = _config;
		}


		#region MenuSubUI
		public override void onShow()
		{
		
		}

		public override void onHide()
		{
		}
		#endregion
		
		void Update()
		{
			if(config != null)
			{
				string key = config.Category.ToString();
				
				// Stays zero unless the category's running timer belongs to this entry's id, so
				// other entries in the same category show a zero countdown.
				TimeSpan timeLeft = TimeSpan.Zero;
				
				if(TransactionDBManager.Instance.Statistics.timers.HasEntry(key) &&
				   TransactionDBManager.Instance.Statistics.timers.GetId(key) == config.Id)
				{
					DateTime now = DateTime.UtcNow;
					
					timeLeft = TransactionDBManager.Instance.Statistics.timers.GetTimeLeft(key, now);
				}

				if(TimerLabel != null)
				{
					TimerLabel.text = GameUtil.TimeSpanToShortCountdown(timeLeft);
				}
			}
		}

	}
}
