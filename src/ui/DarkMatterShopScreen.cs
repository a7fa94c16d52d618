/*
 * Pooled screen that wraps the dark-matter shop panel and closes through a one-shot
 * Config.EndedCallback. Init hands the screen controller to the embedded shop, Show attaches the
 * click-catcher listener, and onObjectReleased removes it. The click catcher and the back button
 * close the screen only when the tutorial allows "ClickCatcher".
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class DarkMatterShopScreen: IScreen, IPoolingAware {
        public Button ClickCatcher;
        public RectTransform Content;

        public DarkMatterShopUI DarkMatterShop;

        private Config config;

        public void onObjectReleased(UnityEngine.GameObject _releasedObject) {
            this.ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy() {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Reset does not clear config; Init overwrites it with the next data.
        /// </summary>
        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton() {
            onClickCatcher();
        }

        public override void Init(object _data) {
            config = _data as Config;

            // Gives the embedded shop this screen's controller, which it can use to open further
            // screens.
            DarkMatterShop.SetScreenController(ScreenController);

        }

        public override void Show(bool _firstTime) {
            // Added per Show and removed only on release back to the pool.
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void onClickCatcher() {
            // All three conditions must hold; the callback is cleared before the call, so repeated
            // taps close the screen only once.
            if (TutorialManager.Instance.IsButtonAllowed("ClickCatcher") && this.config != null && this.config.EndedCallback != null) {
                var _callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                _callback();
            }
        }

        

        public override void FadeIn(Action _callback){
            _callback();
        }

        public override void FadeOut(Action _callback){
            _callback();
        }

        public override SerializableData Serialize() {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data) { }

        public class Config {
            public Action EndedCallback;
        }
    }
}
