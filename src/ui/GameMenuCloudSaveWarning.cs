/*
 * Shows how far the local transaction log is ahead of the last transaction the server confirmed
 * while a cloud save catches up. CheckWarning keeps the state at Checking until the server value
 * has arrived, then picks Syncing with fast sync on if the local log is ahead, or Synced
 * otherwise. Update repeats the check each frame while Checking and refreshes the icons, texts and
 * progress bar. Releasing or destroying the component turns fast sync mode off again.
 */
using UnityEngine;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
	public class GameMenuCloudSaveWarning : MonoBehaviour, IPoolingAware
	{
		public GameObject OKIcon;
		public GameObject LoadingSpinner;
		public GameObject OKText;
		public GameObject SyncText;
		public GameObject ConnectingText;
		
		public ProgressBar ProgressBar;
		public LocalizableText ProgressText;
		
		public enum State
		{
			Checking,
			Syncing,
			Synced
		}

		private State state;
		
		/// <summary>
		/// Gap between local and server transactions when syncing started; later gaps are measured
		/// against it for the progress fraction.
		/// </summary>
		private ulong diff;

		public void CheckWarning()
		{
			state = State.Checking;
			
			diff = 0;
			
			// Until the server's last transaction is known the state stays Checking, and Update
			// calls this again next frame.
			if (BrabeMexGameDBService.Instance.HasReceivedLastServerTransaction)
			{
				diff = TransactionDBManager.Instance.LatestLiveTransaction - BrabeMexGameDBService.Instance.LastServerTransaction;
				
				if (diff > 0)
				{
					state = State.Syncing;
					BrabeMexGameDBService.Instance.SetFastSyncMode(true);
				}
				else
				{
					state = State.Synced;
				}
			}

			updateUI(true);
		}

		private void Update()
		{
			if (state == State.Checking)
			{
				CheckWarning();
			}
			
			updateUI(false);
		}

		private void setProgress(float _val, bool _instant)
		{
			if (_instant)
			{
				// Zero duration with linear easing makes the bar jump straight to the value.
				ProgressBar.SetProgress(_val, 0.0f, SplineEasing.Linear, null);
			}
			else
			{
				ProgressBar.SetProgress(_val);
			}
		}

		private void updateUI(bool _instant)
		{
			OKIcon.SetActive(state == State.Synced);
			OKText.SetActive(state == State.Synced);
			LoadingSpinner.SetActive(state != State.Synced);
			SyncText.SetActive(state == State.Syncing);
			ConnectingText.SetActive(state == State.Checking);

			ProgressText.gameObject.SetActive(state == State.Syncing);
			
			if (state == State.Checking)
			{
				setProgress(0, _instant);
			}
			else if (state == State.Synced)
			{
				setProgress(1, _instant);
			}
			else if (state == State.Syncing)
			{
				ulong diff = TransactionDBManager.Instance.LatestLiveTransaction - BrabeMexGameDBService.Instance.LastServerTransaction;
				// Once nothing is left to sync the state moves to Synced, and the next update
				// shows the OK icon and text.
				if (diff <= 0)
				{
					state = State.Synced;
				}
				// Progress is the share of the starting gap already sent: a start gap of 40 with
				// 10 left gives 1 - 10/40 = 0.75, shown as 75. It is clamped at 0 if the gap has
				// grown past the start.
				float per = 1.0f - (float) diff / (float) this.diff;
				if (per < 0)
				{
					per = 0;
				}

				ProgressText.SetText((int) (per * 100.0f));
				
				setProgress(per, _instant);
			}
		}

		private void OnDestroy()
		{
			// Destruction takes the same path as pool release, so fast sync mode is switched off
			// either way.
			onObjectReleased(null);
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			BrabeMexGameDBService.Instance.SetFastSyncMode(false);
		}

		public void Reset()
		{
		}
	}
}
