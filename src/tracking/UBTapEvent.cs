/*
 * Recorded touch gesture holding a timestamp, a duration and start and end positions, serialized
 * as six values after the UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBTapEvent : UBEvent
    {
        DateTime timestamp;
        float duration;
        Vector2 startPosition;
        Vector2 endPosition;

        public UBTapEvent() : base(){
        }
        /// <summary>
        /// Duration is a float and the positions are Vector2 values; only Duration and Timestamp
        /// are exposed, and the positions leave the object only through Serialize.
        /// </summary>
        public UBTapEvent(DateTime _timestamp, float _duration, Vector2 _startPosition, Vector2 _endPosition)
        {
            timestamp = _timestamp;
            duration = _duration;
            startPosition = _startPosition;
            endPosition = _endPosition;
        }

        #region implemented abstract members of UBEvent

        public override DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        public float Duration {
            get {
                return duration;
            }
        }
        #endregion

        /// <summary>
        /// The layout after the type id is timestamp, duration, start x, start y, end x, end y.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(duration);
            _stream.Write(startPosition.x);
            _stream.Write(startPosition.y);
            _stream.Write(endPosition.x);
            _stream.Write(endPosition.y);
        }

        /// <summary>
        /// Reads the values back in the exact write order; each Vector2 is updated component by
        /// component, which works because these are fields, not property copies.
        /// </summary>
        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            duration = _stream.ReadFloat();
            startPosition.x = _stream.ReadFloat();
            startPosition.y = _stream.ReadFloat();
            endPosition.x = _stream.ReadFloat();
            endPosition.y = _stream.ReadFloat();
        }

		#region implemented abstract members of UBEvent


        public override bool Draw(DateTime _base, GUIStyle _style)
        {
	        return false;
        }

        public override void DrawScreen(Rect _screenRect, bool _selected)
        {
	        
        }
        #endregion
    }
}
