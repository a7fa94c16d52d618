/*
 * Runs every backend request through a one-at-a-time queue on a persistent MonoBehaviour, and also
 * drives timed callbacks, one-shot delayed actions and polling of WWW requests created elsewhere.
 * Callers enqueue with QueueRequest or QueueRawRequest and get back an id they can pass to
 * CancelRequest. Update finishes the in-flight request and reads its status line and Date header.
 * It retries statuses -1 and 504 with a doubling delay capped at 60 seconds; for any other status
 * it invokes the callback and then dispatches the next queued request. Nothing is sent until
 * SetURL has supplied a base URL. The same Update drives the 10, 60 and 300 second callback lists,
 * the external requests and the scheduled actions, so every callback runs on Unity's main thread.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace aldetor.brabemex
{
    public class BrabeMexService : MonoBehaviour
    {
        /// <summary>
        /// One queued call. At most one of Data and RawData is set, and either one makes Update
        /// send a POST.
        /// </summary>
        private class BrabeMexServiceRequest
        {
            public string Id;
            public string Path;
            public WWWForm Data;
            public byte [] RawData;
            public Action<int, string> Callback;
        }
    
        #region Singleton

        private static BrabeMexService instance;

        public BrabeMexService() { }

        public static string BrabeMexURL {
            get {
                string result = "https://api.backend.example/live";
                return result;
            }
        }
    
        /// <summary>
        /// Adding the component to the new GameObject runs Awake at once, which registers the
        /// component and keeps it across scene loads.
        /// </summary>
        public static BrabeMexService Instance {
            get {
                if (instance == null) {
                    GameObject go = new GameObject("BrabeMexService");
                    instance = go.AddComponent<BrabeMexService>();
                }
                return instance;
            }
        }
    
        /// <summary>
        /// Any second copy destroys its own GameObject, so only the first registered instance
        /// handles requests.
        /// </summary>
        void Awake() {
            if (instance != null && instance.GetInstanceID() != GetInstanceID()) {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        #endregion

        #region Scheduled Actions
        public class ScheduledAction
        {
            public Action action;
            public float timeLeft;
        }

        /// <summary>
        /// _time is measured in seconds of Time.deltaTime, so it counts scaled game time and only
        /// advances while Update runs.
        /// </summary>
        public void ScheduleAction(float _time, Action _callback) {
            ScheduledAction scheduledAction = new ScheduledAction();
            scheduledAction.timeLeft = _time;
            scheduledAction.action = _callback;
            scheduledActions.Add(scheduledAction);
        }
    
        /// <summary>
        /// Ready actions are removed before any of them runs, so an action that schedules another
        /// does not see it processed this frame. Collecting backwards and then running backwards
        /// restores scheduling order: with A then B both due, the first loop collects B, A and the
        /// second runs A, then B.
        /// </summary>
        void processScheduledActions(float _dt) {
            List<ScheduledAction> readyActions = new List<ScheduledAction>();
    
            // process timers
            for (int i = scheduledActions.Count - 1; i >= 0; i--) {
                ScheduledAction scheduledAction = scheduledActions[i];
                scheduledAction.timeLeft -= _dt;
                if (scheduledAction.timeLeft <= 0) {
                    readyActions.Add(scheduledAction);
                    scheduledActions.RemoveAt(i);
                }
            }
    
            // process actions
            for (int i = readyActions.Count - 1; i >= 0; i--) {
                readyActions[i].action();
            }
        }
        #endregion

        #region Internal Variables
        private string url;
        private WWW currentRequest;
        private BrabeMexServiceRequest currentRequestData;
        /// <summary>
        /// Seconds left before the next dispatch is allowed. It is set after a retryable failure.
        /// </summary>
        private float requestTimer;
        private int requestErrorCount;
        /// <summary>
        /// Local clock minus server clock in seconds, taken from the latest Date header; the value
        /// is positive when the local clock is ahead.
        /// </summary>
        private double serverDiffInSeconds;
        private DateTime lastServerResponse;
        private float elapsedTime10;
        private float elapsedTime60;
        private float elapsedTime300;

        private bool isExclusiveMode;

        private List<Action> intervall_10_callbacks = new List<Action>();
        private List<Action> intervall_60_callbacks = new List<Action>();
        private List<Action> intervall_300_callbacks = new List<Action>();
        private List<ScheduledAction> scheduledActions = new List<ScheduledAction>();
        private List<BrabeMexServiceRequest> requestQueue = new List<BrabeMexServiceRequest>();
        private HashSet<string> canceledRequests = new HashSet<string>();

        /// <summary>
        /// Current retry wait in seconds. It returns to 10 after any delivered response and doubles
        /// after each retry, up to 60.
        /// </summary>
        private float expoDelay = 10;
        #endregion

        #region Public Variables
        public string URL {
            get { return url; }
        }

        /// <summary>
        /// Measured from the last response that carried a Date header. Before any such response,
        /// lastServerResponse is DateTime.MinValue, so the span is very large.
        /// </summary>
        public TimeSpan LastServerResponse {
            get {
                return (DateTime.UtcNow.Subtract(lastServerResponse));
            }
        }
        
        public bool HasServerResponse {
            get {
                return true;
            }
        }
        
        public TimeSpan ServerTimeDiff {
            get {
                return TimeSpan.FromSeconds(serverDiffInSeconds);
            }
        }
        #endregion

        #region Intervall
        public void AddIntervall10Callback(Action _callback) {
            intervall_10_callbacks.Add(_callback);
        }
        public void RemoveIntervall10Callback(Action _callback) {
            intervall_10_callbacks.Remove(_callback);
        }
        public void AddIntervall60Callback(Action _callback) {
            intervall_60_callbacks.Add(_callback);
        }
        public void RemoveIntervall60Callback(Action _callback) {
            intervall_60_callbacks.Remove(_callback);
        }
        public void AddIntervall300Callback(Action _callback) {
            intervall_300_callbacks.Add(_callback);
        }
        public void RemoveIntervall300Callback(Action _callback) {
            intervall_300_callbacks.Remove(_callback);
        }
        /// <summary>
        /// Copies the list first so a callback can add or remove callbacks, including itself,
        /// without disturbing this tick's iteration; such changes apply from the next tick.
        /// </summary>
        void callCallbacks(List<Action> _callbackList) {
            List<Action> callbackList = new List<Action>();
            for (int i = 0; i < _callbackList.Count; i++) {
                callbackList.Add(_callbackList[i]);
            }
            for (int i = 0; i < callbackList.Count; i++) {
                callbackList[i]();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Update dispatches nothing while url is null, so requests queued earlier wait until this
        /// is called. Each request's path is appended directly to this value.
        /// </summary>
        public void SetURL(string _url) {
            url = _url;
        }
        
        /// <summary>
        /// The bytes become the POST body unchanged. The returned id is the only handle
        /// CancelRequest accepts.
        /// </summary>
        public string QueueRawRequest(string _path, byte[] _rawData, Action<int, string> _callback)
        {
            string id = Guid.NewGuid().ToString();

            BrabeMexServiceRequest request = new BrabeMexServiceRequest() {
                Id = id,
                Path = _path,
                Data = null,
                RawData = _rawData,
                Callback = _callback
            };
            
            requestQueue.Add(request);

            return id;
        }

        /// <summary>
        /// A null _postData produces no form, and therefore a GET. Any dictionary, even an empty
        /// one, produces a form, and therefore a POST.
        /// </summary>
        public string QueueRequest(string _path, Dictionary<string, string> _postData, Action<int, string> _callback)
        {
            WWWForm form = null;
            if (_postData != null) {
                form = new WWWForm();
                foreach (KeyValuePair<string, string> kv in _postData) {
                    form.AddField(kv.Key, kv.Value);
                }
            }

            string id = Guid.NewGuid().ToString();

            BrabeMexServiceRequest request = new BrabeMexServiceRequest() {
                Id = id,
                Path = _path,
                Data = form,
                RawData = null,
                Callback = _callback
            };
            requestQueue.Add(request);

            return id;
        }

        /// <summary>
        /// A request still in the queue is simply removed, and its callback never runs. The
        /// in-flight request cannot be stopped, so its id is remembered and Update drops its
        /// response when it arrives. An id that matches neither does nothing.
        /// </summary>
        public void CancelRequest(string _id) {
            for (int i = requestQueue.Count - 1; i >= 0; i--) {
                if (requestQueue[i].Id == _id) {
                    requestQueue.RemoveAt(i);
                }
            }

            if (currentRequestData != null && currentRequestData.Id == _id) {
                canceledRequests.Add(_id);                
            }
        }

        // External WWW Request
        public class ExternalWWW
        {
            public WWW request;
            public Action <WWW> callback;
        }

        List<ExternalWWW> externalRequests = new List<ExternalWWW>();
        /// <summary>
        /// The caller has already started the request. This only polls isDone each frame and
        /// invokes the callback once, on the main thread.
        /// </summary>
        public void AddExternalRequest(WWW _request, Action<WWW> _callback) {
            externalRequests.Add(new ExternalWWW(){request = _request, callback = _callback});
        }
        /// <summary>
        /// Finished requests are removed before their callbacks run, so an external request added
        /// by a callback is not checked until the next frame.
        /// </summary>
        void checkExternalRequests() {
            if (externalRequests.Count > 0) {
                List<ExternalWWW> finishedExternals = new List<ExternalWWW>();
                for (int i = externalRequests.Count - 1; i >= 0; i--) {
                    ExternalWWW request = externalRequests[i];
                    if(request.request.isDone) {
                        externalRequests.RemoveAt(i);
                        finishedExternals.Add(request);
                    }
                }

                for (int i = 0; i < finishedExternals.Count; i++) {
                    finishedExternals[i].callback(finishedExternals[i].request);
                }
            }
        }

        /// <summary>
        /// Subtracts the stored offset from the local clock. Example: a local clock 30 seconds
        /// ahead gives serverDiffInSeconds of 30, so the result is DateTime.Now minus 30 seconds.
        /// </summary>
        public DateTime GetServerTime() {
            return DateTime.Now.AddSeconds(serverDiffInSeconds * -1);
        }

        void Update() {
            // process existing request
            if (requestTimer > 0) { requestTimer -= Time.deltaTime; }
            if (currentRequest != null && currentRequest.isDone) {
                WWW request = currentRequest;
                currentRequest = null;
                BrabeMexServiceRequest requestData = currentRequestData;
                currentRequestData = null;
                int status = -1;
                // Unity's WWW stores the HTTP status line under STATUS, and the second
                // space-separated token is the code, so "HTTP/1.1 504 Gateway Timeout" yields 504.
                // A missing header or an unparsable token leaves -1, which is handled like a
                // timeout below.
                if (request.responseHeaders != null && request.responseHeaders.ContainsKey("STATUS")) {
                    string statusString = request.responseHeaders["STATUS"];
                    string[] split = statusString.Split(' ');
                    if (split.Length >= 2) {
                        int statusInt = 0;
                        if (int.TryParse(split[1], out statusInt)) {
                            status = statusInt;
                        }
                    }
                }

                if (request.responseHeaders != null && request.responseHeaders.ContainsKey("Date")) {
                    // DateTime.Parse converts the header's GMT time to local time, so subtracting
                    // it from DateTime.Now gives the clock offset in seconds.
                    DateTime serverDate = DateTime.Parse(request.responseHeaders["Date"]);
                    
                    serverDiffInSeconds = DateTime.Now.Subtract(serverDate).TotalSeconds;
                    lastServerResponse = DateTime.UtcNow;
                }

                // Cancellation wins over every status: a canceled request is neither retried nor
                // reported, and its id is removed from the set.
                bool requestWasCanceled = canceledRequests.Contains(requestData.Id);
                if (requestWasCanceled) {
                    CFLog.Log("MF_NET: request was canceled!");
                    canceledRequests.Remove(requestData.Id);
                }
                else if (status == -1 || status == 504) {
                    CFLog.Log("MF_NET: request delayed!" + expoDelay);
                    requestQueue.Insert(0, requestData);
                    requestTimer = expoDelay;
                    expoDelay *= 2;
                    if (expoDelay > 60) { expoDelay = 60; }
                }
                else {
                    CFLog.Log("MF_NET: Response: " + status + " " + requestData.Path);
                    if (status != 200) {
                        CFLog.Log("MF_NET: Error: " + request.text);
                    }
                    // Every delivered response, error statuses included, resets the backoff to 10
                    // seconds.
                    requestErrorCount = 0;
                    expoDelay = 10;
                    Action<int, string> callback = requestData.Callback;
                    // The callback runs before the dispatch step below, so a request it queues can
                    // be sent in this same frame.
                    callback(status, request.text);
                }
            }

            // Only one request is in flight at a time. The queue is first-in first-out, except
            // that retries are inserted at the front.
            if (currentRequest == null && requestQueue.Count > 0 && url != null && requestTimer <= 0) {
                BrabeMexServiceRequest request = requestQueue[0];
                requestQueue.RemoveAt(0);
                currentRequestData = request;
                string method = "GET";
                if (request.Data != null || request.RawData != null) { method = "POST"; }
                CFLog.Log("MF_NET: Requesting " + method + " " + request.Path);
                if (request.Data != null) {
                    currentRequest = new WWW(url + request.Path, request.Data);
                }else if (request.RawData != null) {
                    currentRequest = new WWW(url + request.Path, request.RawData);
                }else {
                    currentRequest = new WWW(url + request.Path);
                }
            }

            float deltaTime = Time.deltaTime;

            elapsedTime10 += deltaTime;
            // Subtracting the period instead of zeroing it keeps the cadence. A single 25 second
            // frame gives one call and leaves 15, so the next frame calls again; missed ticks are
            // caught up at one per frame.
            if (elapsedTime10 >= 10) {
                elapsedTime10 -= 10;
                callCallbacks(intervall_10_callbacks);
            }

            elapsedTime60 += deltaTime;
            if (elapsedTime60 >= 60) {
                elapsedTime60 -= 60;
                callCallbacks(intervall_60_callbacks);
            }

            elapsedTime300 += deltaTime;
            if (elapsedTime300 >= 300) {
                elapsedTime300 -= 300;
                callCallbacks(intervall_300_callbacks);
            }
            checkExternalRequests();

            processScheduledActions(Time.deltaTime);
        }

        /// <summary>
        /// Read by other services; BrabeMexTrackingService skips sending while it is true.
        /// </summary>
        public bool IsExclusiveMode {
            get {
                return isExclusiveMode;
            }
        }

        public void SwitchExclusiveMode() {
            isExclusiveMode = true;
        }

        public void SwitchPublicMode() {
            isExclusiveMode = false;
        }

        /// <summary>
        /// Drops the in-flight request without waiting for it, so its callback never runs, and
        /// empties the queue.
        /// </summary>
        public void ClearQueue() {
            currentRequest = null;
            currentRequestData = null;
            requestQueue.Clear();
        }
        #endregion
    }
}
