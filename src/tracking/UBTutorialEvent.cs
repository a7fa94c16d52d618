/*
 * Recorded tutorial step, identified by a string id with its timestamp, serialized after the
 * UBEvent type id.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBTutorialEvent : UBEvent
    {
        DateTime timestamp;
        string id;

        public UBTutorialEvent():base(){}

        /// <summary>
        /// Stores the id string as passed; it is the only payload besides the timestamp.
        /// </summary>
        public UBTutorialEvent(DateTime _timestamp, string _id){
            timestamp = _timestamp;
            id  = _id;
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
        /// The record layout after the type id is timestamp, then id; Deserialize reads them back
        /// in that order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
            _stream.Write(id);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
            id = _stream.ReadString();
        }

        #region implemented abstract members of UBEvent


        /// <summary>
        /// Returns false on every call and reads neither argument.
        /// </summary>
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
