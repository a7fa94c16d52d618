/*
 * A single-content shop screen that closes through its config's EndedCallback when the click
 * catcher or back button is used. Show adds the catcher listener and onObjectReleased removes all
 * of them. The back button is registered in Reset and unregistered on release or destroy. It
 * serializes no state.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class BoosterShopScreen_old : IScreen, IPoolingAware {
        public RectTransform Content;
        public Button ClickCatcher;

        public class Config {
            public System.Action EndedCallback;
        }

        private Config config;

        public void onObjectReleased(GameObject _releasedObject) {
            this.ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
        }

        void OnDestroy() {
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);
        }

        private void onBackButton() {
            this.onClickCatcher();
        }

        public override void Init(object _data) {
            this.config = _data as Config;
        }

        public override void Show(bool _firstTime) {
            this.ClickCatcher.onClick.AddListener(this.onClickCatcher);
        }

        private void onClickCatcher() {
            // Needs the tutorial to allow the "ClickCatcher" id and a callback that is still set.
            // The callback is cleared before it runs, so it fires once.
            if(TutorialManager.Instance.IsButtonAllowed("ClickCatcher") &&
                this.config != null &&
                this.config.EndedCallback != null)
            {
                var temp = this.config.EndedCallback;
                this.config.EndedCallback = null;
                temp();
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
