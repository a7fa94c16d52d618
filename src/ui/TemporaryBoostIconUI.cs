using aldetor.util;

namespace aldetor.ui
{
	/// <summary>
	/// ActiveItemsUI icon of a running temporary boost (x2 credits, x2 machine-gun damage, hyper
	/// drive): shows the time left and reports when it has run out, so the panel removes it.
	/// </summary>
	public class TemporaryBoostIconUI : ActiveItemsIconUI
	{
		public BoostManager.TemporaryBoostType BoostType;
		public LocalizableText TimeLeft;

		private void Update()
		{
			double secondsLeft = BoostManager.Instance.GetRemainingTime(BoostType);
			TimeLeft.SetText(GameUtil.DoubleToCountdownString(secondsLeft));
			if (secondsLeft <= 0)
			{
				NotifyTimerFinished();
			}
		}
	}
}
