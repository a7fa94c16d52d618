/*
 * Queues HTTP requests to one base URL and sends them one at a time, driven by repeated
 * CheckRequests calls with a frame time step. QueueRequest and QueueRawRequest append entries
 * tagged with a fresh GUID. CancelRequest removes queued entries or flags the one in flight. Each
 * CheckRequests call first finishes a completed request, then starts the next one. Responses with
 * no readable status or with status 504 go back to the head of the queue and pause sending for a
 * delay; other responses reach the caller's callback, and each response's Date header updates the
 * offset behind ServerTime.
 */
namespace aldetor{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class NetworkQueue{
		private string url;
		private WWW currentRequest;
		/// <summary>
		/// Only one request is in flight at a time; currentRequest is null when idle, and this
		/// field holds the entry that was sent.
		/// </summary>
		private NetworkQueueRequestData currentRequestData;
		private List<NetworkQueueRequestData> requestQueue = new List<NetworkQueueRequestData>();
		/// <summary>
		/// Ids of requests that were canceled after they were sent; the check happens when the
		/// response arrives, so their callback is skipped.
		/// </summary>
		private HashSet<string> canceledRequests = new HashSet<string>();
		
		/// <summary>
		/// Seconds left before the next send may start, counted down by CheckRequests.
		/// </summary>
		private float requestTimer = 0;
		/// <summary>
		/// Wait applied before a retry: 10 seconds for the first retry, then 20 for each further
		/// one in a row, reset to 10 once a response is delivered.
		/// </summary>
		private float expoDelay = 10;
		/// <summary>
		/// Local clock minus server clock in seconds: local 12:00:05 against a server Date of
		/// 12:00:00 gives 5, so ServerTime is now minus 5 seconds.
		/// </summary>
		private double serverDiffInSeconds = 0;

		public NetworkQueue(string _url){
			this.url = _url;
		}

		public DateTime ServerTime{
			get{
				return DateTime.Now.AddSeconds(serverDiffInSeconds * -1);
			}
		}

		public string QueueRawRequest(string _path, byte[] _rawData, Action<int, string> _callback){
			string id = Guid.NewGuid().ToString();
			NetworkQueueRequestData ndata = new NetworkQueueRequestData{ Id = id, Path = _path, Data = null, RawData = _rawData, Callback = _callback };
			requestQueue.Add(ndata);
			return id;
		}

		/// <summary>
		/// A null dictionary leaves both Data and RawData null, so the request is sent as a GET
		/// when its turn comes.
		/// </summary>
		public string QueueRequest(string _path, Dictionary<string, string> _postData, Action<int, string> _callback){
			// Convert the Dictionary to a Post Form
			WWWForm postData = null;
			if(_postData != null){
				postData = new WWWForm();
				foreach (KeyValuePair<string, string> kv in _postData){
					postData.AddField(kv.Key, kv.Value);
				}
			}

			string id = Guid.NewGuid().ToString();
			NetworkQueueRequestData ndata = new NetworkQueueRequestData{ Id = id, Path = _path, Data = postData, RawData = null, Callback = _callback };
			requestQueue.Add(ndata);
			return id;
		}

		public void CancelRequest(string _id){
			// Walks backwards so RemoveAt does not skip the entry that follows a removed one.
			for(int i = requestQueue.Count - 1; i >= 0; i--){
				if(requestQueue[i].Id == _id){
					requestQueue.RemoveAt(i);
				}
			}

			// A request already sent can't be withdrawn, so its id is flagged and its response is
			// dropped later.
			if(currentRequestData != null && currentRequestData.Id == _id){
				canceledRequests.Add(_id);
			}
		}
		
		public void CheckRequests(float _dt){
			if(requestTimer > 0){
				requestTimer -= _dt;
			}

			if(currentRequest != null && currentRequest.isDone){
				
				// Both fields are cleared before the callback runs, so a callback may queue new
				// work, and the send step below can start it in this same call.
				WWW reqRes = currentRequest;
				currentRequest = null;
				
				// Copy the current request
				NetworkQueueRequestData reqData = currentRequestData;
				currentRequestData = null;
				
				// Stays -1 unless the STATUS line splits into at least two parts and the second is
				// a number: "HTTP/1.1 200 OK" gives parts[1] = "200".
				int status = -1;
				//Check if the response contained a status code
                if (reqRes.responseHeaders != null && reqRes.responseHeaders.ContainsKey("STATUS")) {
                    string statusLine = reqRes.responseHeaders["STATUS"];
					string []parts = statusLine.Split(new char[]{' '});
					if(parts.Length >= 2){
						int parsedStatus = 0;
						
						if(int.TryParse(parts[1], out parsedStatus)){
							status = parsedStatus;
							
						}
					}
				}

				// Each response that carries a Date header resets the clock offset used by
				// ServerTime.
				if (reqRes.responseHeaders != null && reqRes.responseHeaders.ContainsKey("Date")) {
					DateTime serverTime = DateTime.Parse(reqRes.responseHeaders["Date"]);
					serverDiffInSeconds = DateTime.Now.Subtract(serverTime).TotalSeconds;
				}

				bool canceled = canceledRequests.Contains(reqData.Id);

				// A canceled response is dropped with no callback and no retry, and the delay is
				// left as it is.
				if(canceled){
					canceledRequests.Remove(reqData.Id);
				}else if(status == -1 || status == 504){ // Gateway Time Out / Send Query Back into the Queue
					requestQueue.Insert(0, reqData);//Parameters are the same but zero means the earliest
					requestTimer = expoDelay;
					expoDelay += 10;
					if(expoDelay > 20){
						expoDelay = 20;
					}
				}else{
					expoDelay = 10;
					// Any other status, error codes included, goes to the caller together with the
					// response text.
					reqData.Callback(status, reqRes.text);
				}
			}

			// Sends only when idle, with work queued, a base URL set and the retry wait over.
			if(currentRequest == null && requestQueue.Count > 0 && url != null && requestTimer <= 0){
				NetworkQueueRequestData nextData = requestQueue[0];
				requestQueue.RemoveAt(0);
				currentRequestData = nextData;

				// A form takes precedence over raw bytes; with neither, the request is a plain
				// GET.
				if(nextData.Data != null){
					currentRequest = new WWW(url + nextData.Path, nextData.Data);
				}else if(nextData.RawData != null){
					currentRequest = new WWW(url + nextData.Path, nextData.RawData);
				}else{
					currentRequest = new WWW(url + nextData.Path);
				}
			}
			
		}
        
		/// <summary>
		/// The queueing methods never set both Data and RawData on one entry.
		/// </summary>
		private class NetworkQueueRequestData{
			public string Id;
			public string Path;
			public WWWForm Data;
			public byte[] RawData;
			public Action<int, string> Callback;
		}
	}
}
