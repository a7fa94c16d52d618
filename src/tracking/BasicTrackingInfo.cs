/*
 * Defines the header fields shared by tracking records, plus a serializable generic subclass that
 * adds the event-specific payload as data.
 */
namespace aldetor.tracking
{
    public abstract class BasicTrackingInfo
    {
        public string ev;
        public string env;
        public string ab;
        public int ts;
        public int seq;
        public string v;
        public string iv;
        public string p;
        public string ip;
    }

    [System.Serializable]
    public class BasicTrackingEvent<T> : BasicTrackingInfo
    {
        public T data;
    }   
}
