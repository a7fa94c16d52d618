/*
 * Recorded end of a session, holding only its timestamp, serialized after the UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBSessionEndEvent : UBEvent
    {
        DateTime timestamp;

        /// <summary>
        /// Used by UBEventUtil.Deserialize, which creates the object through
        /// Activator.CreateInstance and leaves the timestamp for Deserialize to set.
        /// </summary>
        public UBSessionEndEvent() : base(){
        }
        public UBSessionEndEvent(DateTime _timestamp)
        {
            timestamp = _timestamp;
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
        /// The whole record is the type id from the base plus one timestamp; Deserialize reads that
        /// timestamp back.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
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
