/*
 * Recorded event for a boss beaten in a given sector, stored with its timestamp and written to a
 * DataStream in the record format UBEvent starts.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBBossCompletedEvent : UBEvent
    {
        DateTime timestamp;
        int sector;

        /// <summary>
        /// UBEventUtil.Deserialize needs this parameterless constructor to create the object with
        /// Activator.CreateInstance before reading its fields.
        /// </summary>
        public UBBossCompletedEvent() : base(){}
        public UBBossCompletedEvent(DateTime _timestamp, int _sector)
        {
            timestamp = _timestamp;
            sector = _sector;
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
        /// After the base writes the registry type id, this writes the timestamp and then the
        /// sector; Deserialize must read them in the same order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(sector);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            sector = _stream.ReadInt();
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
