/*
 * Groups a list of shop child UIs under one scroll view and passes their events on. OnReset resets
 * and subscribes each child and shows bundles only while their config is active at the current
 * time; OnObjectReleased reverses this. When a child asks to stop scrolling, its button moves
 * under a click catcher and scrolling freezes. A click on the catcher then discards confirmation
 * in every child. Closed from any child is raised again as this tab's Closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class BoosterShopTabUI : BoosterShopSubUI {
        public ScrollRect ScrollView;
        public Button ClickCatcher;
        
        public List<BoosterShopSubUI> UIList = new List<BoosterShopSubUI>();
        
        private bool eventsRegistered;

        public override void OnReset()
        {
            this.ClickCatcher.gameObject.SetActive(false);
            if(!this.eventsRegistered) {
                this.ClickCatcher.onClick.AddListener(this.onClickCatcher);
                this.eventsRegistered = true;
            }

            if(this.ScrollView != null) {
                this.ScrollView.enabled = true;
            }

            for(int i = 0; i < this.UIList.Count; i++) {
                this.UIList[i].OnReset();
                this.UIList[i].Closed += this.onclosed;
                this.UIList[i].StopScrolling += this.onStopScrolling;
                var ui = this.UIList[i].GetComponent<BoosterShopItemBundleUI>();
                if(ui != null) {
                    // Bundle children are hidden when their config reports inactive for
                    // DateTime.Now; other children keep their current active state.
                    this.UIList[i].gameObject.SetActive(ui.ShopItem.IsActive(DateTime.Now));
                }
            }
        }

        public override void OnObjectReleased() {
            this.ClickCatcher.gameObject.SetActive(false);
            this.ClickCatcher.onClick.RemoveAllListeners();
            this.eventsRegistered = false;
            for(int i = 0; i < this.UIList.Count; i++) {
                this.UIList[i].OnObjectReleased();
                this.UIList[i].Closed -= this.onclosed;
                this.UIList[i].StopScrolling -= this.onStopScrolling;
            }
        }


        private void onClickCatcher() {
            Debug.Log("On click catcher!");
            for(int i = 0; i < this.UIList.Count; i++) {
                this.UIList[i].OnConfirmDiscard();
            }
            if(this.ScrollView != null) {                
                this.ScrollView.enabled = true;
            }
            this.ClickCatcher.gameObject.SetActive(false);
        }

        private void onStopScrolling(bool _stop, GameObject _obj) {
            if(_stop) {
                // The button is moved under the catcher while the catcher is shown. Nothing is
                // moved back when _stop is false, because the child's OnConfirmDiscard restores
                // the button's parent.
                _obj.transform.SetParent(this.ClickCatcher.gameObject.transform);
            }
            if(this.ScrollView != null) {                
                this.ScrollView.enabled = !_stop;
            }
            this.ClickCatcher.gameObject.SetActive(_stop);
        }

        private void onclosed() {
            this.notifyClosed();
        }

        /// <summary>
        /// Tab containers have no confirmation state of their own.
        /// </summary>
        public override void OnConfirmDiscard() {

        }
    }
}
