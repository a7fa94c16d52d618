/*
 * Base for active-item icons; subclasses raise the Clicked and TimerFinished events through the
 * protected notify helpers.
 */
namespace aldetor.ui
{
	public abstract class ActiveItemsIconUI : UnityEngine.MonoBehaviour
	{
		public event System.Action Clicked;
		public event System.Action TimerFinished;

		protected void NotifyTimerFinished()
		{
			if (TimerFinished != null)
				TimerFinished();
		}
		protected void notifyClicked()
		{
			if (Clicked != null)
				Clicked();
		}
	}
}
