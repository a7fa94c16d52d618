/*
 * Recorded frame-rate sample holding a timestamp and an integer fps value, exposed through FPS and
 * serialized after the UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBFPSEvent : UBEvent
    {
        DateTime timestamp;
        int fps;

        public UBFPSEvent() : base(){
        }
        /// <summary>
        /// Takes whole frames per second only, so a measured 59.7 must be rounded or truncated by
        /// the caller before it is passed in.
        /// </summary>
        public UBFPSEvent(DateTime _timestamp, int _fps)
        {
            timestamp = _timestamp;
            fps = _fps;
        }

        #region implemented abstract members of UBEvent

        public override DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        public int FPS
        {
            get
            {
                return fps;
            }
        }
        #endregion

        /// <summary>
        /// The record layout after the type id is timestamp, then fps; Deserialize reads them back
        /// in that order, so both methods must change together.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(fps);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            fps = _stream.ReadInt();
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
