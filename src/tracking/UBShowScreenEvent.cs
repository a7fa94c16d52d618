/*
 * Recorded event for a screen being shown, holding its guid and timestamp, serialized after the
 * UBEvent type id.
 */
using UnityEngine;
using System;
using aldetor.tracking;
using aldetor;

namespace aldetor.tracking
{
    public class UBShowScreenEvent : UBEvent
    {
        DateTime timestamp;
        string guid;

        /// <summary>
        /// UBEventUtil.Deserialize uses this parameterless constructor through
        /// Activator.CreateInstance; Deserialize fills the fields afterwards.
        /// </summary>
        public UBShowScreenEvent(){
        }
        public UBShowScreenEvent(DateTime _timestamp, string _guid)
        {
            timestamp = _timestamp;
            guid = _guid;
        }

        public string GUID
        {
            get
            {
                return guid;
            }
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
        /// Writes the timestamp and then the guid after the base id. The layout matches
        /// UBHideScreenEvent, so only the registry id tells the two apart when reading.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(guid);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            guid = _stream.ReadString();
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
