using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace aldetor.tracking{
    public class UBEventUtil
    {
		public UBEventUtil(){
		}

        public static void Serialize(DataStream _stream, UBEvent _event)
        {
            _event.Serialize(_stream);        
        }

        /// <summary>
        /// Returns null when the stream reports it cannot be read or the type id is not registered. Otherwise it reads one full
        /// record.
        /// </summary>
        public static UBEvent Deserialize(DataStream _stream){
			if (!_stream.CanRead) {
				return null;
			}

			// first int is type id of event
			int eventid = _stream.ReadInt();
            Type type = UBEventRegistry.Lookup(eventid);
            if (type == null) {
                return null;
            }
            // instance of registered type
			UBEvent evt = (UBEvent) Activator.CreateInstance(type);
			evt.Deserialize(_stream);
			return evt;
		}

		public static List<UBEvent> Deserialize(byte[] _buffer){

            MemoryStream stream = new MemoryStream(_buffer);
            DataStream dataStream = new DataStream(stream);

            List<UBEvent> result = new List<UBEvent>();

            // Reads records back to back until Deserialize returns null.
            while (true)
            {
                UBEvent evt = Deserialize(dataStream);
                if (evt != null)
                {
                    result.Add(evt);
                }
                else
                {
                    break;
                }
            }
            return result;
        }
    }
}
