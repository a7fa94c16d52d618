using aldetor.balancing;
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using UnityEngine.UI;

namespace aldetor.ui {
    public class EventChestBannerButton : MenuSubUI {
        /// <summary>
        /// The assigned button.
        /// </summary>
        public TutorialAwareButton Button;


        public Text CostLabel;

        /// <summary>
        ///     The screen that let's the user know, he needs to buy more keys,s.
        /// </summary>
        public IScreen NotenoughKeys;

        /// <summary>
        /// The event config associated with this button.
        /// </summary>
        private EventConfig config;

        /// <summary>
        /// Must be called before onShow, which reads config without a null check.
        /// </summary>
        public void SetConfig(EventConfig _config) {
            config = _config;
        }

        /// <summary>
        /// Cost is the token price of the next reward, looked up by how many rewards of this event
        /// were already taken.
        /// </summary>
        public override void onShow() {
            var index = TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.Id);
            var reward = config.GetReward(index);
            var cost = reward.NeededTokens;
            CostLabel.text = GameUtil.DoubleToFormatedString(cost);
            Button.Clicked += onButton;
        }

        public override void onHide() {
            Button.Clicked -= onButton;
        }

        /// <summary>
        /// Price is read again at click time so it matches the reward index even if the label is
        /// stale.
        /// </summary>
        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            if (config != null) {
                var index = TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.Id);
                var reward = config.GetReward(index);
                var cost = reward.NeededTokens;
                var parentScreen = GetComponentInParent<IScreen>();
                // Too few keys shows the not-enough-keys overlay instead of the chest screen.
                if (WalletManager.Instance.GetItemCount( config.Token)< cost) {
                    //Show the not enough notes popup.
                    if (parentScreen != null) {
                        var data = new NotEnoughKeysOverlay.Config();
                        // Shortfall shown to the player; for example cost 5 with 3 keys gives 2.
                        data.Count = cost - WalletManager.Instance.GetItemCount( config.Token);
                        data.ClosedCallback = (_events) => {
                            parentScreen.ScreenController.PopOverlay();
                            //Display the map.
                            //_events returns true and we want to reward keys.
                            if (_events && MainMenu.Instance!=null) {
                                MainMenu.Instance.ShowEliteBossMenu();
                            }
                        };
                        parentScreen.ScreenController.PushOverlay(NotenoughKeys, data);
                    }
                    // Return keeps the chest screen from opening when keys are short.
                    return;
                }

                //Show the reward screen for the event tile.
                if (parentScreen != null) {
                    var data = new EventScreenConfig();
                    data.EventConfig = config;
                    data.ClosedCallback = (_val) => {
                        parentScreen.ScreenController.PopScreen();
                    };

                    parentScreen.ScreenController.PushScreen(config.ChestScreen, data);
                }
            }
        }
    }
}
