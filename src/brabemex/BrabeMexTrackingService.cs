/*
 * Sends queued tracking events to the backend's /v1/tracker endpoint in batches, driven by
 * BrabeMexService's 10 second callback once Initialize has registered it. Each tick sends at most
 * one batch, and only when the service is not in exclusive mode, a session id exists and no
 * earlier batch is still awaiting its response. The response clears that wait. A 200 stores the
 * acknowledged sequence number, and a 401 invalidates the session.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using aldetor.savegame;
using aldetor.tracking;
using UnityEngine;

namespace aldetor.brabemex
{
    public class BrabeMexTrackingService
    {
        private static readonly string HASH_KEY = "YOUR_HASH_KEY";
        [Serializable]
        public class TrackerResponse
        {
            public int ackSeq;
        }

        #region Singleton.
        private static BrabeMexTrackingService instance;

        private bool requestActive;
        private bool initialized;

        private BrabeMexTrackingService() {      
        }

        public static BrabeMexTrackingService Instance {
            get {
                if (instance == null) {
                    instance = new BrabeMexTrackingService();
                }
                return instance;
            }
        }

        /// <summary>
        /// The guard makes repeated calls register the 10 second callback only once; without any
        /// call, nothing is ever sent.
        /// </summary>
        public void Initialize() {
            if (!initialized) {
                initialized = true;
                BrabeMexService.Instance.AddIntervall10Callback(update);
            }
        }
        #endregion
        void update() {
            if (!BrabeMexService.Instance.IsExclusiveMode && BrabeMexUserService.Instance.HasSessionId) {
                if (!requestActive) {
                    List<string> events = TrackingManager.Instance.GetQueuedEvents(10);

                    if (events.Count > 0) {
                        requestActive = true;

                        // Events are joined with "##", and the same joined text is both sent as
                        // data and hashed.
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < events.Count; i++) {

                            if (i > 0) {
                                sb.Append("##");
                            }
                            sb.Append(events[i]);
                        }

                        // The hash is the Base64 of a SHA-256 digest over the UTF-8 bytes of the
                        // joined events followed by HASH_KEY. Only the events and the hash are
                        // posted, not the key.
                        string planData = sb.ToString() + HASH_KEY;

                        SHA256Managed sha = new SHA256Managed();
                        byte[] hashValue = sha.ComputeHash(Encoding.UTF8.GetBytes(planData));

                        String blaHash = Convert.ToBase64String(hashValue);
                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("sessionId", BrabeMexUserService.Instance.SessionId);
                        postData.Add("action", "track");
                        postData.Add("data", sb.ToString());
                        postData.Add("hash", blaHash);
                        BrabeMexService.Instance.QueueRequest("/v1/tracker", postData, onTrackerResponse);
                    }
                }
            }
        }

        void onTrackerResponse(int _status, string _response)
        {
            if (_status == 200) {
                
                TrackerResponse trackerResponse = JsonUtility.FromJson<TrackerResponse>(_response);

                if (trackerResponse != null) {
                    TrackingManager.Instance.SetAckSequenceNumber(trackerResponse.ackSeq);                    
                }
            }

            if (_status == 401) {
                BrabeMexUserService.Instance.InvalidateSession();
            }

            // Runs for every status that reaches this callback, so the next 10 second tick can
            // send another batch.
            requestActive = false;
        }
    }
}
