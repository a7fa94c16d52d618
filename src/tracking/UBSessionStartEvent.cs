/*
 * Recorded start of a session with its timestamp and the screen width and height, serialized after
 * the UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBSessionStartEvent : UBEvent
    {
        DateTime timestamp;
        Vector2 screenSize;

        public UBSessionStartEvent() : base(){
        }

        /// <summary>
        /// Width and height are kept in a Vector2 of floats, but they are passed in and written out
        /// as ints.
        /// </summary>
        public UBSessionStartEvent(DateTime _timestamp, int _screenWidth, int _screenHeight)
        {
            timestamp = _timestamp;
            screenSize = new Vector2(_screenWidth, _screenHeight);
        }

        #region implemented abstract members of UBEvent

        public override DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        public Vector2 ScreenSize
        {
            get
            {
                return screenSize;
            }
        }

        #endregion

        /// <summary>
        /// Writes the timestamp, then width and height cast to int. The cast truncates, so a stored
        /// 1079.9 would be written as 1079, while whole values from the constructor round-trip
        /// exactly.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write((int)screenSize.x);
            _stream.Write((int)screenSize.y);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            screenSize.x = _stream.ReadInt();
            screenSize.y = _stream.ReadInt();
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
