/*
 * Asks the player to confirm a ship part booster purchase paid in scrap or crystals. Init takes
 * the Config. Show fills the description with Amount, shows the icon that matches IsScrap and
 * formats Cost. Confirming reports true to CloseCallback; the click catcher or back button reports
 * false. Reset registers all three handlers once, and onObjectReleased removes them and allows
 * them to be registered again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ShipPartBoosterConfirmScreen : IScreen, IPoolingAware {
        public TutorialAwareButton ConfirmButton;
        public Button ClickCatcher;
        public GameObject ScrapIcon;
        public GameObject CrystalIcon;
        public Text Cost;

        public LocalizableText Description;

        public class Config {
            public int Amount;
            public bool IsScrap;
            public double Cost;
            /// <summary>
            /// Receives true for confirm and false for cancel. It is cleared on first use, so only
            /// the first answer is delivered.
            /// </summary>
            public System.Action<bool> CloseCallback;
        }

        private Config config;
        private bool eventsRegistered;

        public void onObjectReleased(GameObject _releasedObject) {
            this.ClickCatcher.onClick.RemoveAllListeners();
            this.ConfirmButton.Clicked -= this.onConfirmButton;
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
            this.eventsRegistered = false;
        }

        public void Reset() {
            // The flag keeps repeated Reset calls, with no release in between, from adding
            // duplicate handlers.
            if(!this.eventsRegistered) {
                this.ClickCatcher.onClick.AddListener(this.onClickCatcher);
                this.ConfirmButton.Clicked += this.onConfirmButton;
                Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);
                this.eventsRegistered = true;
            }
        }

        private void onBackButton() {
            this.onClickCatcher();
        }

        private void onConfirmButton(TutorialAwareButton _tutorialAwareButton) {
            this.callCloseCallback(true);
        }

        private void onClickCatcher() {
            // During a tutorial, cancelling is blocked unless this id is allowed; confirming is
            // not checked here.
            if(TutorialManager.Instance.IsButtonAllowed("CLICK_CATCHER")) {
                this.callCloseCallback(false);
            }            
        }

        private void callCloseCallback(bool _val) {
            if(this.config != null && this.config.CloseCallback != null) {
                var temp = this.config.CloseCallback;
                this.config.CloseCallback = null;
                temp(_val);
            }

        }

        public override void Init(object _data) {
            this.config = _data as Config;
        }

        public override void Show(bool _firstTime) {
            // Without a Config, the fields keep whatever they showed before.
            if(this.config != null) {
                this.Description.SetText(this.config.Amount);
                this.ScrapIcon.SetActive(this.config.IsScrap);
                this.CrystalIcon.SetActive(!this.config.IsScrap);
                this.Cost.text = aldetor.util.GameUtil.DoubleToFormatedString(this.config.Cost, false);
            }
        }

        public override void FadeIn(Action _callback) {
            _callback();
        }

        public override void FadeOut(Action _callback) {
            _callback();
        }

        public override SerializableData Serialize() {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data) {
        }
    }
}
