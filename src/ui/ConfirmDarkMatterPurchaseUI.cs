/*
 * Shows a confirmation dialog for a dark-matter purchase, with an image, title, description and
 * formatted cost. It reports the result once through Config.EndedCallback: true from the buy
 * button, false from the click catcher or the back button. Reset zeroes the frame timer and
 * registers the back-button handler, Show attaches the button listeners, and onObjectReleased
 * detaches them. Presses within 0.25 s of Reset are ignored.
 */
using System;
using UnityEngine;
using aldetor.util;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ConfirmDarkMatterPurchaseUI: IScreen, IPoolingAware {
        public Button ClickCatcher;
        public Button BuyButton;
        public Image Image;
        public Text Header;
        public Text Description;
        public Text Cost;

        private Config config;

        /// <summary>
        /// Grows by Time.deltaTime each frame from zero at Reset; callCallback returns early while
        /// it is under 0.25 s.
        /// </summary>
        private float timeElapsed;

        public void onObjectReleased(UnityEngine.GameObject _releasedObject) {
            this.ClickCatcher.onClick.RemoveAllListeners();
            this.BuyButton.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy() {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset() {
            timeElapsed = 0;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton() {
            onClickCatcher();
        }

        public override void Init(object _data) {
            this.config = _data as Config;
            // With data that is not a Config, the labels keep whatever a previous use of this
            // pooled instance wrote.
            if (this.config != null)
            {
                this.Image.sprite = this.config.Image;
                this.Header.text = this.config.Title;
                this.Description.text = this.config.Description;
                // Unlike the crystal dialog, the cost goes through the shared formatter.
                this.Cost.text = GameUtil.DoubleToFormatedString(this.config.Cost);
            }
        }

        public override void Show(bool _firstTime)
        {
            ClickCatcher.onClick.AddListener(onClickCatcher);
            BuyButton.onClick.AddListener(onBuyButton);
        }

        void Update()
        {
            timeElapsed += Time.deltaTime;
        }

        /// <summary>
        /// Clearing EndedCallback before the call makes the result one-shot, so a buy followed by a
        /// tap outside reports only true.
        /// </summary>
        private void callCallback(bool _val){
            if (timeElapsed < 0.25f){
                return;
            }
            if (this.config != null && this.config.EndedCallback != null)
            {
                var _callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                _callback(_val);
            }
        }

        private void onBuyButton()
        {
            callCallback(true);
        }

        private void onClickCatcher()
        {
            callCallback(false);
        }

        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data) { }

        /// <summary>
        /// EndedCallback gets true when the player buys and false when they dismiss.
        /// </summary>
        public class Config
        {
            public Action<bool> EndedCallback;
            public Sprite Image;
            public string Title;
            public string Description;
            public double Cost;
        }
    }
}
