/*
 * Event payload carrying a PremiumRewardScreen animation-order state.
 */
using aldetor.ui;
using UnityEngine;

namespace aldetor.eventbus {
public class RewardStateEvent {
	public PremiumRewardScreen.AnimOrder State;
	public RewardStateEvent() {
	}
}

}
