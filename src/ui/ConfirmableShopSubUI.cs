/*
 * Base for shop sections hosted by ConfirmableShopUI. The host calls OnShow, OnHide and
 * OnConfirmDiscard, and a section asks the host to pause scrolling through notifyStopScrolling.
 */
using System;
using UnityEngine;

namespace aldetor.ui {
    public abstract class ConfirmableShopSubUI : MonoBehaviour  {

        public abstract void OnShow();
        public abstract void OnHide();
        public abstract void OnConfirmDiscard();

        public event Action Closed;
        public event Action<bool,GameObject> StopScrolling;

        /// <summary>
        /// Raises StopScrolling; with no subscriber the call does nothing.
        /// </summary>
        public void notifyStopScrolling(bool _bool, GameObject _obj){
            if (StopScrolling != null){
                StopScrolling(_bool,_obj);
            }
        }
    }
}
