using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class EventNotificationUI : MonoBehaviour, IPoolingAware {
        /// <summary>
        /// Display the text for the required days.
        /// </summary>
        public LocalizableText DaysLeft;

        /// <summary>
        /// The assigned button.
        /// </summary>
        public TutorialAwareButton Button;

        /// <summary>
        /// The shine effect.
        /// </summary>
        public GameObject Shine;


        /// <summary>
        /// The event config associated with this button.
        /// </summary>
        private config.EventConfig config;

        public void SetConfig(config.EventConfig _config) {
            config = _config;
            updateText();
        }

        void OnDestroy() {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject) {
            Button.Clicked -= onButton;
        }

        public void Reset() {
            Button.Clicked += onButton;
        }

        /// <summary>
        /// Clicks are ignored while no EventContext exists.
        /// </summary>
        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            if(EventContext.Instance != null) EventContext.Instance.OnEventButton(config.Id);
        }

        void Start() {
        }

        /// <summary>
        /// Activates the shine effect.
        /// </summary>
        public void SetShine(bool _val) {
            if (Shine != null) {
                Shine.SetActive(_val);
            }
        }

        // Update is called once per frame
        void Update() {
            updateText();
        }

        /// <summary>
        /// Runs every frame from Update; config must be set before DaysLeft is assigned, as it is
        /// not null-checked.
        /// </summary>
        private void updateText() {
            if (DaysLeft != null) {
                var timeLeft = config.TimeLeft;

                DaysLeft.text = GameUtil.TimeSpanToCountdownString(timeLeft);
            }
        }
    }
}
