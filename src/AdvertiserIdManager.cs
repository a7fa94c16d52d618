/*
 * Caches the platform advertising identifier and tracking flag obtained through Unity's
 * Application.RequestAdvertisingIdentifierAsync. Only one request runs at a time, guarded by
 * retrievingId. Callers either read AdvertiserId, which starts a request when the id is empty, or
 * pass a callback to RetrieveId that fires when the result arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    public class AdvertiserIdManager
    {
        private static AdvertiserIdManager instance;

        public static AdvertiserIdManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AdvertiserIdManager();
                }

                return instance;
            }
        }

        #region variables

        private string advertiserId;
        private bool trackingEnabled;
        private bool retrievingId;

        private List<Action> callbacks = new List<Action>();

        #endregion

        #region properties

        public bool TrackingEnabled { get { return trackingEnabled; } }

        public string AdvertiserId
        {
            get
            {
                // The request is asynchronous, so this call still returns the old, possibly null,
                // value; the new one is visible only after advertiserIdCallback runs.
                if (string.IsNullOrEmpty(advertiserId))
                {
                    retrieveId();
                }

                return advertiserId;
            }
        }

        #endregion

        private void retrieveId()
        {
            if (!retrievingId)
            {
                retrievingId = true;
                if (!Application.RequestAdvertisingIdentifierAsync(advertiserIdCallback))
                {
                    // When the platform rejects the request, the handler runs right away with a
                    // null id, which also clears retrievingId and fires queued callbacks
                    // synchronously.
                    advertiserIdCallback(null, false, "Advertising id request not supported");
                }
            }
        }

        public void RetrieveId(
            Action _callback)
        {
            // While a request is running, the callback is queued for its result.
            if (!retrievingId)
            {
                // Queued before the request starts, so a synchronous failure inside retrieveId
                // still invokes this callback.
                callbacks.Add(_callback);
                retrieveId();
            }
            else
            {
                callbacks.Add(_callback);
            }
        }

        private void advertiserIdCallback(
            string _advertisingId,
            bool _trackingEnabled,
            string _errorMsg)
        {
            retrievingId = false;

            advertiserId = _advertisingId;
            trackingEnabled = _trackingEnabled;

            Debug.Log("### Got advertiser info: " + _advertisingId + " " + _trackingEnabled + " " + _errorMsg);

            // The list is swapped before invoking, so a callback that calls RetrieveId again
            // queues into the new list instead of altering the one being iterated.
            List<Action> tmpCB = callbacks;
            callbacks = new List<Action>();
            for (int i = 0; i < tmpCB.Count; i++)
            {
                Action cb = tmpCB[i];
                cb();
            }
        }
    }
}
