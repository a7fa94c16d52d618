/*
 * Hooks a timed chest button into the confirmable shop lifecycle: OnShow subscribes onButton and
 * OnHide removes it, so the two calls must stay balanced or the handler stacks.
 */
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class TimedMineralChestUI : ConfirmableShopSubUI
    {
        public TutorialAwareButton Button;
        public Text Timer;
        public GameObject FreeGroup;
        public float Duration;

        [Header("Rewards")]
        public EventRewardEntryList Rewards;

        private void Awake()
        {
        }

        public override void OnShow()
        {
            Button.Clicked += onButton;
        }

        public override void OnHide()
        {
            Button.Clicked -= onButton;
        }

        /// <summary>
        /// Handles a press of the timed chest button; the body is empty, so a press triggers
        /// nothing.
        /// </summary>
        private void onButton(TutorialAwareButton _tutorialAwareButton)
        {
        }

        public override void OnConfirmDiscard()
        {
        }
    }
}
