/*
 * Bounty rush icon that shows the current rush count and passes its button clicks on as the base
 * Clicked event. Reset subscribes and refreshes the counter, while onObjectReleased and OnDestroy
 * remove those subscriptions, so each Reset should be matched by one release.
 */
using UnityEngine;

namespace aldetor.ui
{
	public class BountyRushIconUI : ActiveItemsIconUI, IPoolingAware
	{
		public LocalizableText Counter;
		public TutorialAwareButton Button;
		
		private void OnDestroy()
		{
			onObjectReleased(null);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			if(Button)
				Button.Clicked -= onButtonClicked;
			BountyRushContext.Instance.Changed -= onBountyRushContextChanged;
		}

		public void Reset()
		{
			if(Button)
				Button.Clicked += onButtonClicked;
			BountyRushContext.Instance.Changed += onBountyRushContextChanged;
			
			onBountyRushContextChanged();
		}
		private void onBountyRushContextChanged()
		{
			Counter.SetText(BountyRushContext.Instance.RushCount);
		}

		private void onButtonClicked(TutorialAwareButton _tutorialAwareButton)
		{
			notifyClicked();
		}
	}
}
