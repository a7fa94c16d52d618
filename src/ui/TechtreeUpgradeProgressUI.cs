/*
 * Shows the running research timer of an entry's category as a countdown and a progress bar. It
 * refreshes every frame after SetConfig and stops when onHide clears the config. The in-progress
 * and completed views switch when the remaining time reaches zero.
 */
using System;
using UnityEngine;

using aldetor.config;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
	public class TechtreeUpgradeProgressUI : MenuSubUI
	{
		public LocalizableText TimerLabel;
		public ProgressBar ProgressBar;
		public GameObject InProgressUI;
		public GameObject CompletedUI;
		
		TechtreeEntryConfig config;
		
		
		#region MenuSubUI
		public override void onShow()
		{
		}
		
		public override void onHide()
		{
			config = null;
		}
		#endregion
		
		
		public void SetConfig(TechtreeEntryConfig _config)
		{
			config = _config;
			updateUI();
		}

		private void updateUI()
		{
			if(config != null)
			{
				float dur = (float)TransactionDBManager.Instance.Statistics.timers.GetDuration(config.Category.ToString()).TotalSeconds;
				float timer = (float)TransactionDBManager.Instance.Statistics.timers.GetTimeLeft(config.Category.ToString(), DateTime.UtcNow).TotalSeconds;

				if(timer < 0) timer = 0;

				TimerLabel.SetText(GameUtil.TimeSpanToString(TimeSpan.FromSeconds(timer)));
				// Progress is elapsed time over total time; e.g. 60 seconds left of 240 gives
				// 0.75.
				ProgressBar.SetProgress((dur - timer) / dur);

				InProgressUI.SetActive(timer > 0);
				CompletedUI.SetActive(timer <= 0);
			}
		}
		
		void Update()
		{
			updateUI();
		}

	}
}
