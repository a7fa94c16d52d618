/*
 * Base for recorded tracking events; each subclass supplies a timestamp and drawing hooks, and
 * every serialized record starts with the type id written here.
 */
using UnityEngine;

namespace aldetor.tracking{
    public abstract class UBEvent
    {
		protected UBEvent(){
		}
        // get timestamp
        public abstract System.DateTime Timestamp { get; }

        public abstract bool Draw(System.DateTime _base, GUIStyle _style);

		public abstract void DrawScreen(Rect _screenRect, bool _selected);

        public virtual void Serialize(DataStream _stream)
        {
			// Writes the UBEventRegistry id of the runtime type as an int. An unregistered
			// subclass gets UBEventType.Unknown, which UBEventUtil cannot map back to a class.
			_stream.Write((int)UBEventRegistry.Lookup (this.GetType()));
            // make sure to call from subclasses later
        }

        public virtual void Deserialize(DataStream _stream)
        {
            // implement in subclasses
        }

        /// <summary>
        /// Formats as +HH:MM:SS.mmm, so 1 h 2 min 3 s 45 ms gives "+01:02:03.045"; whole days are
        /// not included.
        /// </summary>
        protected string formatTimespan(System.TimeSpan _span)
        {
            return "+" + _span.Hours.ToString("D2") + ":" + _span.Minutes.ToString("D2") + ":" + _span.Seconds.ToString("D2") + "."
                + _span.Milliseconds.ToString("D3");
        }
    }
}
