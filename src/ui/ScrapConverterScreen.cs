/*
 * Overlay that holds the scrap converter child UIs and closes through its config's ClosedCallback.
 * Reset registers the back button and click catcher and resets every child. onObjectReleased
 * releases the children and removes both handlers, so the two calls must stay paired. The back
 * button and the catcher take the same close path.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ScrapConverterScreen : IScreen, IPoolingAware {
        public Button ClickCatcher;

        public class Config {
            public System.Action ClosedCallback;
        }

        private Config config;
        public List<BoosterShopSubUI> subUI = new List<BoosterShopSubUI>();

        public void onObjectReleased(GameObject _releasedObject) {
            for(int i = 0; i < this.subUI.Count; i++) {
                this.subUI[i].OnObjectReleased();
            }
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
            this.ClickCatcher.onClick.RemoveAllListeners();
        }

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);
            this.ClickCatcher.onClick.AddListener(this.onclickCatcher);
            for(int i = 0; i < this.subUI.Count; i++) {
                this.subUI[i].OnReset();
            }
        }


        private void callClosedCallback() {
            if(this.config != null && this.config.ClosedCallback != null) {
                // Cleared before it runs, so repeated close requests call it only once; the
                // callback set by ScrapConverterButton pops this overlay.
                var temp = this.config.ClosedCallback;
                this.config.ClosedCallback = null;
                temp();
            }
        }

        private void onclickCatcher() {
            callClosedCallback();
        }

        private void onBackButton() {
            this.onclickCatcher();
        }

        public override void Init(object _data) {
            this.config = _data as Config;
        }

        /// <summary>
        /// Nothing to prepare on show; the children are filled in Reset.
        /// </summary>
        public override void Show(bool _firstTime) {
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
