/*
 * Keeps at most one string per context type in a lazily created shared instance. SetContext
 * replaces the stored value, AdToContext appends to it, and GetContext returns an empty string for
 * a type that was never set.
 */
using System.Collections.Generic;

namespace aldetor
{
    public class TrackingContext
    {
        public enum TrackingContextType
        {
            Banner
        }

        private static TrackingContext instance;

        public static TrackingContext Instance {
            get {
                if(instance == null) {
                    instance = new TrackingContext();
                }

                return instance;
            }
        }

        private Dictionary<TrackingContextType, string> context = new Dictionary<TrackingContextType, string>();

        public void SetContext(TrackingContextType _type, string _val) {
            if (context.ContainsKey(_type) == true) {
                context[_type] = _val;
            } else {
                context.Add(_type, _val);
            }
        }

        public void AdToContext(TrackingContextType _type, string _val) {
            if (context.ContainsKey(_type) == true) {
                // Example: a stored "shop" plus "offer" becomes "shop-offer". When nothing is
                // stored yet, the value is stored as given, with no leading hyphen.
                context[_type] = context[_type] + "-" + _val;
            } else {
                context.Add(_type, _val);
            }
        }

        public string GetContext(TrackingContextType _type) {
            if(context.ContainsKey(_type) == true) {
                return context[_type];
            }
            return string.Empty;
        }
        
    }
}
