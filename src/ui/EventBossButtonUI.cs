/*
 * Forwards a click on its tutorial-aware button to the event context. Type chooses the target: the
 * boss map or the EP screen. Either way it passes the id of the event config given through
 * SetConfig. Reset attaches the click handler and onObjectReleased detaches it. OnDestroy also
 * calls onObjectReleased, so a destroyed button stops forwarding clicks.
 */
using UnityEngine;

namespace aldetor.ui {
    public class EventBossButtonUI : MonoBehaviour, IPoolingAware {
        /// <summary>
        /// The assigned button.
        /// </summary>
        public TutorialAwareButton Button;

        /// <summary>
        /// What type of button is this.
        /// </summary>
        public EventBossButtonTypes Type = EventBossButtonTypes.BossMap;
        
        /// <summary>
        /// The event config associated with this button.
        /// </summary>
        private config.EventConfig config;
        
        public void SetConfig(config.EventConfig _config) {
            config = _config;
            updateText();
        }
        
        void OnDestroy() {
            // The released object argument is never read, so null is enough here.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject) {
            Button.Clicked -= onButton;
        }

        public void Reset() {
            // Each call adds another subscription, so Reset has to stay paired with
            // onObjectReleased or one click is forwarded several times.
            Button.Clicked += onButton;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            if (EventContext.Instance != null) {
                // The two checks are separate ifs, but with only two enum values exactly one of
                // them matches.
                if (Type == EventBossButtonTypes.BossMap) {
                    EventContext.Instance.OnBossButton(config.Id);
                }
                
                if (Type == EventBossButtonTypes.EPScreen) {
                    EventContext.Instance.OnEPButton(config.Id);
                }
            }
        }

        void Start() {
        }

        public void SetShine(bool _val) {
        }

        // Update is called once per frame
        void Update() {
            updateText();
        }

        private void updateText() {
            
        }
        
        public enum EventBossButtonTypes {
            BossMap,
            EPScreen
        }
    }
}
