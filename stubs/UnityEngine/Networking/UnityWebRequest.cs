// Stand-in for Unity's UnityWebRequest (the pre-2017.2 Send() API): a real HTTP GET whose body goes to its download handler.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private Task<HttpResult> pending;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        // True once the reply (or the failure) has arrived; read on the main thread.
        public bool isDone
        {
            get { return pending != null && pending.IsCompleted; }
        }

        // Starts the GET on a background task and hands the reply to the download handler set now.
        // The returned operation completes at the start of the first frame after the reply arrived.
        public AsyncOperation Send()
        {
            if (pending != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be altered");
            }
            pending = HttpTransport.Start(HttpMethod.Get, url, null, null, CancellationToken.None);
            if (downloadHandler != null)
            {
                downloadHandler.Attach(pending);
            }
            AsyncOperation operation = new AsyncOperation();
            Task<HttpResult> task = pending;
            Action poll = null;
            poll = () =>
            {
                if (task.IsCompleted)
                {
                    operation.Complete();
                }
                else
                {
                    Engine.Schedule(poll);
                }
            };
            Engine.Schedule(poll);
            return operation;
        }
    }
}
