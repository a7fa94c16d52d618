using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    /// <summary>
    ///     The button for the elite boss buttons.
    /// </summary>
    public class EventEliteBossButtonUI : MenuSubUI {
        /// <summary>
        ///     This is the game object that get's enabled when the event is not active.
        /// </summary>
        public GameObject InactiveGroup;

        /// <summary>
        ///     This is the game object that get's disabled when the event is not active.
        /// </summary>
        public GameObject ActiveGroup;

        /// <summary>
        ///     Shows the time until this event can be played.
        /// </summary>
        public Text Countdown;

        /// <summary>
        ///     The assigned button.
        /// </summary>
        public TutorialAwareButton Button;

        /// <summary>
        ///     The event config associated with this button.
        /// </summary>
        public config.EventConfig Config;

        public List<MenuSubUI> SubUIs = new List<MenuSubUI>();

        /// <summary>
        ///     Called when the user clicks this button and the config can be started.
        /// </summary>
        public event Action<config.EventConfig> Clicked;


        public void SetConfig(config.EventConfig _config) {
            Config = _config;
        }

        public override void onShow() {
            Button.Clicked += onButton;

            // Child UIs follow this button's show and hide; null slots in the list are skipped.
            for (var i = 0; i < SubUIs.Count; i++)
                if (SubUIs[i] != null)
                    SubUIs[i].onShow();
        }

        public override void onHide() {
            Button.Clicked -= onButton;

            for (var i = 0; i < SubUIs.Count; i++)
                if (SubUIs[i] != null)
                    SubUIs[i].onHide();
        }

        /// <summary>
        /// Raises Clicked with the current Config, which may be null if SetConfig was never called.
        /// </summary>
        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            if (Clicked != null) Clicked(Config);
        }

        // Update is called once per frame
        private void Update() {
            // A missing Config counts as inactive, so the inactive group shows and the countdown
            // is cleared.
            var val = Config != null && Config.IsActive;
            if (ActiveGroup != null) ActiveGroup.SetActive(val);
            if (InactiveGroup != null) InactiveGroup.SetActive(!val);

            // The countdown is refreshed every frame only while the event is active.
            if (Countdown != null && val) {
                var timeLeft = Config.TimeLeft;
                Countdown.text = GameUtil.TimeSpanToCountdownString(timeLeft);
            }
            else if (Countdown != null) {
                Countdown.text = string.Empty;
            }
        }
    }
}
