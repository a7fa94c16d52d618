/*
 * Hosts a list of confirmable shop sections in a scroll view and manages a full-screen click
 * catcher for pending confirmations. onShow subscribes to each section's events and hides booster
 * bundles that are not active right now; onHide reverses this. When a section raises
 * StopScrolling, its object is moved under the click catcher, scrolling is disabled and the
 * catcher is shown. Clicking the catcher tells every section to discard its pending confirmation
 * and restores scrolling.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {

    public class ConfirmableShopUI : MenuSubUI {
        public List<ConfirmableShopSubUI> UIList = new List<ConfirmableShopSubUI>();
        public ScrollRect ScrollView;
        public Button ClickCatcher;

        /// <summary>
        /// Prevents repeated onShow calls from adding the click listener more than once; onHide
        /// resets it together with RemoveAllListeners.
        /// </summary>
        private bool eventsRegistered = false;

        public override void onShow() {
            // Hide click catcher
            ClickCatcher.gameObject.SetActive(false);

            // set listeners
            if(eventsRegistered == false) {
                ClickCatcher.onClick.AddListener(onClickCatcher);
                eventsRegistered = true;
            }

            if (ScrollView != null){
                ScrollView.enabled = true;
            }

            for(int i = 0; i < UIList.Count; ++i) {
                UIList[i].OnShow();
                UIList[i].Closed += onclosed;
                UIList[i].StopScrolling += onStopScrolling;

                // Sections carrying a BoosterShopItemBundleUI are shown only while their shop item
                // is active at the current local time.
                var _item = UIList[i].GetComponent<BoosterShopItemBundleUI>();

                if ( _item != null){
                    UIList[i].gameObject.SetActive( _item.ShopItem.IsActive(DateTime.Now));
                }
            }
        }

        public override void onHide() {
            ClickCatcher.gameObject.SetActive(false);

            ClickCatcher.onClick.RemoveAllListeners();
            eventsRegistered = false;
            for(int i = 0; i < UIList.Count; ++i) {
                UIList[i].OnHide();
                UIList[i].Closed -= onclosed;
                UIList[i].StopScrolling -= onStopScrolling;
            }
        }

        /// <summary>
        /// Every section is told to discard, not only the one that asked, because the host does not
        /// record which section stopped scrolling.
        /// </summary>
        private void onClickCatcher() {
            for(int i = 0; i < UIList.Count; ++i) {
                UIList[i].OnConfirmDiscard();
            }
  
            if (ScrollView != null){
                ScrollView.enabled = true;
            }

            ClickCatcher.gameObject.SetActive(false);
        }

        private void onStopScrolling(bool _stop, GameObject _obj){

            // SetParent with worldPositionStays true keeps the object at the same spot on screen
            // while it sits under the catcher. With _stop false, the object is not moved back
            // here.
            if (_stop){        
                _obj.transform.SetParent(ClickCatcher.transform, true);
            }

            if (ScrollView != null){
                ScrollView.enabled = !_stop;
            }
            
            ClickCatcher.gameObject.SetActive(_stop);
        }

        private void onclosed() {
        }
    }
}
