/*
 * Second session start record, adding a context string and optional abGroup, platform and model
 * strings to the timestamp and screen size. It is registered under its own id, so UBEventUtil can
 * rebuild both record versions from one buffer.
 */
using UnityEngine;
using System;

namespace aldetor.tracking
{
    public class UBSessionStartEvent_v2 : UBEvent
    {
        DateTime timestamp;
		string context;
        Vector2 screenSize;
        string abGroup; //ab group from firebase remote config
        string platform; //platform, iOS / Android
        string model;
        
        public UBSessionStartEvent_v2() : base(){}

        /// <summary>
        /// Sets only timestamp, context and size here; abGroup, platform and model stay null until
        /// their setters run.
        /// </summary>
        public UBSessionStartEvent_v2(DateTime _timestamp,string _context, int _screenWidth, int _screenHeight)
        {
            timestamp = _timestamp;
			context = _context;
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

		public string Context
        {
            get
            {
                return context;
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
        /// The setters must be called before Serialize for their values to be written into the
        /// record.
        /// </summary>
        public void setABGroup(string _abGroup){
            this.abGroup = _abGroup;
        }

        public void SetPlatform(string _platform){
            this.platform = _platform;
        }

        public void SetModel(string _model){
            this.model = _model;
        }

        /// <summary>
        /// The layout after the type id is timestamp, context, width, height, abGroup, platform,
        /// model; Deserialize reads the same seven values in the same order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(timestamp);
			_stream.Write(context);
            _stream.Write((int)screenSize.x);
            _stream.Write((int)screenSize.y);
            _stream.Write(abGroup);
            _stream.Write(platform);
            _stream.Write(model);

        }
        /// <summary>
        /// Restores all seven fields, though only Timestamp, Context and ScreenSize can be read
        /// from outside this class.
        /// </summary>
        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            timestamp = _stream.ReadDateTime();
			context = _stream.ReadString();
            screenSize.x = _stream.ReadInt();
            screenSize.y = _stream.ReadInt();
            abGroup = _stream.ReadString();
            platform = _stream.ReadString();
            model = _stream.ReadString();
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
