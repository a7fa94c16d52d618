/*
 * Recorded event for a failed boss fight, holding a timestamp, the sector and the escaped flag,
 * serialized after the UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBBossFailedEvent : UBEvent
    {
        DateTime timestamp;
        int sector;
        bool escaped;

        /// <summary>
        /// Used by UBEventUtil.Deserialize, which builds instances through Activator.CreateInstance
        /// and then fills them from the stream.
        /// </summary>
        public UBBossFailedEvent() : base(){
        }
        public UBBossFailedEvent(DateTime _timestamp, int _sector, bool _escaped)
        {
            timestamp = _timestamp;
            sector = _sector;
            escaped = _escaped;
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

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(sector);
            _stream.Write(escaped);
        }

        /// <summary>
        /// UBEventUtil consumes the type id before this runs, so reading resumes at the timestamp,
        /// followed by sector and the escaped flag, mirroring Serialize.
        /// </summary>
        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            sector = _stream.ReadInt();
            escaped = _stream.ReadBool();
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
