/*
 * Asks the player to confirm a purchase and reports the choice once through Config.EndedCallback:
 * true from the buy button, false from the click catcher or the back button. Init fills the
 * header, description and cost and picks the item, credits or dark-matter image. Show attaches the
 * button listeners and onObjectReleased removes them. Update counts time since Reset so that input
 * in the first quarter second is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ConfirmCrystalPurchaseUI: IScreen, IPoolingAware {
        public Button ClickCatcher;
        public Button BuyButton;
        public Image Image;
        public Image CreditsImage;
        public Image DarkMatterImage;
        public Text Header;
        public Text Description;
        public Text Cost;

        private Config config;

        /// <summary>
        /// Zeroed in Reset and advanced every frame. callCallback drops any input while it is below
        /// 0.25 s, so a tap at 0.1 s after opening is lost rather than queued.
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
            if (this.config != null)
            {
                this.Image.sprite = this.config.Image;
                // The generic image appears only when neither currency flag is set; if both flags
                // are true, both currency images show.
                this.Image.gameObject.SetActive(!this.config.Credits && !this.config.DarkMatter);
                this.CreditsImage.gameObject.SetActive(this.config.Credits);
                this.DarkMatterImage.gameObject.SetActive(this.config.DarkMatter);
                this.Header.text = this.config.Title;
                this.Description.text = this.config.Description;
                // The cost is written with plain ToString, not the shared number formatter.
                this.Cost.text = this.config.Cost.ToString();
            }
        }

        public override void Show(bool _firstTime)
        {
            // Listeners are added on every Show and removed only when the object is released back
            // to the pool.
            ClickCatcher.onClick.AddListener(onClickCatcher);
            BuyButton.onClick.AddListener(onBuyButton);
        }

        void Update()
        {
            timeElapsed += Time.deltaTime;
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so only the first accepted press reports a
        /// result. A later buy or dismiss is ignored.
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
        /// EndedCallback receives true for buy and false for dismissal; Credits and DarkMatter
        /// choose which image is shown.
        /// </summary>
        public class Config
        {
            public Action<bool> EndedCallback;
            public Sprite Image;
            public bool DarkMatter;
            public bool Credits;
            public string Title;
            public string Description;
            public double Cost;
        }
    }
}
