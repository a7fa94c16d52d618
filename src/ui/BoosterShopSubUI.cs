/*
 * Base class for the shop's child elements. It exposes Closed and StopScrolling events, with
 * protected raisers that do nothing when no one is listening, plus reset, release and
 * confirm-discard hooks that containers call.
 */
using System;
using UnityEngine;

namespace aldetor.ui {
    public abstract class BoosterShopSubUI : MonoBehaviour {
	    public event System.Action Closed;
	    public event Action<bool, GameObject> StopScrolling;
	
	    protected void notifyStopScrolling(bool _val, GameObject _button) {
            if(this.StopScrolling != null) this.StopScrolling(_val, _button);
	    }

        protected void notifyClosed() {
            if(this.Closed != null) this.Closed();
        }

        public abstract void OnConfirmDiscard();
        public abstract void OnReset();
        public abstract void OnObjectReleased();
    }
}
