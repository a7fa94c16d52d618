/*
 * Recorded click on a UI element, holding a timestamp, the element name and the click position,
 * serialized after the UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBUIClickEvent : UBEvent
    {
        DateTime timestamp;
        string name;
        Vector2 position;

        public UBUIClickEvent() : base(){
        }
        /// <summary>
        /// The position is kept as a float Vector2, unlike the session start screen size, and is
        /// written without truncation.
        /// </summary>
        public UBUIClickEvent(DateTime _timestamp, string _name, Vector2 _position)
        {
            timestamp = _timestamp;
            name = _name;
            position = _position;
        }

        #region implemented abstract members of UBEvent

        public override DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        #endregion

        /// <summary>
        /// The layout after the type id is timestamp, name, position x, position y; Deserialize
        /// must match this order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(name);
            _stream.Write(position.x);
            _stream.Write(position.y);
        }

        /// <summary>
        /// Sets position.x and position.y directly on the struct field, so no temporary Vector2 is
        /// needed.
        /// </summary>
        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            name = _stream.ReadString();
            position.x = _stream.ReadFloat();
            position.y = _stream.ReadFloat();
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
