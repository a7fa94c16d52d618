// Stand-in for Unity's DownloadHandler: the base of what receives a UnityWebRequest's body.
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private Task<HttpResult> source;

        // Set by UnityWebRequest.Send: the reply this handler reads from.
        internal void Attach(Task<HttpResult> reply)
        {
            source = reply;
        }

        // The finished reply, or null while it is still running (or nothing was sent).
        internal HttpResult Reply
        {
            get { return source != null && source.IsCompleted ? source.Result : null; }
        }
    }
}
