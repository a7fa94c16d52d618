/*
 * Stores values in seven typed lists that Unity can serialize. Push methods append to them, and
 * Read methods consume them in order through per-list cursors that are not saved. A Read past the
 * end returns the type's default instead of failing. PushSerializableData flattens a whole
 * SerializableData into another after a marker string, a version and seven counts.
 * ReadSerializableData rebuilds it, also accepting records without the marker and version. Vectors
 * are stored as floats, and vector lists add an int count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    [Serializable]
    public class SerializableData
    {
        // save version
        [SerializeField] private int version;
        
        /// <summary>
        /// Each type has its own list, and reads take only from the matching list, so reads must
        /// follow push order within each type, while different types may interleave. Example:
        /// PushInt(3), PushFloat(1f), PushInt(4) reads back as ReadFloat, then ReadInt twice.
        /// </summary>
        public List<int> Integers = new List<int>();
        public List<long> Longs = new List<long>();
        public List<string> Strings = new List<string>();
        /// <summary>
        /// Holds any UnityEngine.Object reference, not only GameObjects.
        /// </summary>
        public List<UnityEngine.Object> GameObjects = new List<UnityEngine.Object>();
        public List<bool> Bools = new List<bool>();
        public List<float> Floats = new List<float>();
        public List<double> Doubles = new List<double>();

        public SerializableData(int _version = 1)
        {
            version = _version;
        }
        
        /// <summary>
        /// A stored value of zero or below reads as 1, the same as the constructor default.
        /// </summary>
        public int Version
        {
            get
            {
                if (version <= 0)
                {
                    // fallback for old version save data
                    return 1;
                }

                return version;
            }
        }

        /// <summary>
        /// One cursor per list, each pointing at the next unread item; only Read calls and
        /// ResetReader move them.
        /// </summary>
        [NonSerialized]
        private int integerIdx;
        [NonSerialized]
        private int longIdx;
        [NonSerialized]
        private int stringIdx;
        [NonSerialized]
        private int gameObjectIdx;
        [NonSerialized]
        private int boolIdx;
        [NonSerialized]
        private int floatIdx;
        [NonSerialized]
        private int doubleIdx;

        /// <summary>
        /// Rewinds all seven cursors so the data can be read again from the start; pushes never
        /// move them.
        /// </summary>
        public void ResetReader()
        {
            integerIdx = 0;
            longIdx = 0;
            stringIdx = 0;
            gameObjectIdx = 0;
            boolIdx = 0;
            floatIdx = 0;
            doubleIdx = 0;
        }

        /// <summary>
        /// Example: nested data with 2 ints and 1 string appends the marker and that string to
        /// Strings, and appends the version, the counts 2,0,1,0,0,0,0 and then the two ints to
        /// Integers. Everything goes after what each list already holds.
        /// </summary>
        public void PushSerializableData(SerializableData _data)
        {
            PushString("##nested_v2##");
            PushInt(_data.Version);
            
            PushInt(_data.Integers.Count);
            PushInt(_data.Longs.Count);
            PushInt(_data.Strings.Count);
            PushInt(_data.GameObjects.Count);
            PushInt(_data.Bools.Count);
            PushInt(_data.Floats.Count);
            PushInt(_data.Doubles.Count);

            for (var i = 0; i < _data.Integers.Count; ++i)
            {
                PushInt(_data.Integers[i]);
            }
            
            for (var i = 0; i < _data.Longs.Count; ++i)
            {
                PushLong(_data.Longs[i]);
            }
            
            for (var i = 0; i < _data.Strings.Count; ++i)
            {
                PushString(_data.Strings[i]);
            }
            
            for (var i = 0; i < _data.GameObjects.Count; ++i)
            {
                PushGameObject(_data.GameObjects[i]);
            }
            
            for (var i = 0; i < _data.Bools.Count; ++i)
            {
                PushBool(_data.Bools[i]);
            }
            
            for (var i = 0; i < _data.Floats.Count; ++i)
            {
                PushFloat(_data.Floats[i]);
            }
            
            for (var i = 0; i < _data.Doubles.Count; ++i)
            {
                PushDouble(_data.Doubles[i]);
            }
        }

        /// <summary>
        /// The marker is detected by peeking the string list. Without it, version stays 1 and the
        /// first int read is already the int count. Missing entries read as zero counts, so a
        /// truncated record yields empty lists. The result starts with its cursors at zero.
        /// </summary>
        public SerializableData ReadSerializableData()
        {
            var version = 1;
            
            var nextStr = Peekstring();
            var hasVersion = nextStr != null && nextStr.Equals("##nested_v2##");
            if (hasVersion)
            {
                // remove pushed version string
                ReadString();
                version = ReadInt();
            }
            
            var intCount = ReadInt();
            var longCount = ReadInt();
            var stringCount = ReadInt();
            var gameObjectCount = ReadInt();
            var boolCount = ReadInt();
            var floatCount = ReadInt();
            var doubleCount = ReadInt();

            var data = new SerializableData(version);
            for (var i = 0; i < intCount; ++i)
            {
                data.PushInt(ReadInt());
            }
            for (var i = 0; i < longCount; ++i)
            {
                data.PushLong(ReadLong());
            }
            for (var i = 0; i < stringCount; ++i)
            {
                data.PushString(ReadString());
            }
            for (var i = 0; i < gameObjectCount; ++i)
            {
                data.PushGameObject(ReadGameObject());
            }
            for (var i = 0; i < boolCount; ++i)
            {
                data.PushBool(ReadBool());
            }
            for (var i = 0; i < floatCount; ++i)
            {
                data.PushFloat(ReadFloat());
            }
            for (var i = 0; i < doubleCount; ++i)
            {
                data.PushDouble(ReadDouble());
            }

            data.ResetReader();
            return data;
        }
        
        public void PushInt(int _val)
        {
            Integers.Add(_val);
        }

        /// <summary>
        /// Reading beyond the pushed items returns 0 without advancing; a null list also reads as
        /// the default. The other Read methods follow the same pattern.
        /// </summary>
        public int ReadInt()
        {
            var result = 0;
            if (null != Integers && integerIdx < Integers.Count)
            {
                result = Integers[integerIdx];
                integerIdx++;
            }
            return result;
        }

        public void PushLong(long _val)
        {
            Longs.Add(_val);
        }

        public long ReadLong()
        {
            long result = 0;
            if (null != Longs && longIdx < Longs.Count)
            {
                result = Longs[longIdx];
                longIdx++;
            }
            return result;
        }

        public void PushString(string _val)
        {
            Strings.Add(_val);
        }

        public string ReadString()
        {
            string result = null;
            if (null != Strings && stringIdx < Strings.Count)
            {
                result = Strings[stringIdx];
                stringIdx++;
            }
            return result;
        }

        /// <summary>
        /// Returns the next string without moving the cursor; null at the end cannot be told apart
        /// from a stored null.
        /// </summary>
        public string Peekstring()
        {
            string result = null;
            if (null != Strings && stringIdx < Strings.Count)
            {
                result = Strings[stringIdx];
            }
            return result;
        }

        public void PushGameObject(UnityEngine.Object _val)
        {
            GameObjects.Add(_val);
        }

        public UnityEngine.Object ReadGameObject()
        {
            UnityEngine.Object result = null;
            if (null != GameObjects && gameObjectIdx < GameObjects.Count)
            {
                result = GameObjects[gameObjectIdx];
                gameObjectIdx++;
            }
            return result;
        }

        public void PushBool(bool _val)
        {
            Bools.Add(_val);
        }

        public bool ReadBool()
        {
            var result = false;
            if (null != Bools && boolIdx < Bools.Count)
            {
                result = Bools[boolIdx];
                boolIdx++;
            }
            return result;
        }

        public void PushDouble(double _val)
        {
            Doubles.Add(_val);
        }

        public double ReadDouble()
        {
            double result = 0;
            if (null != Doubles && doubleIdx < Doubles.Count)
            {
                result = Doubles[doubleIdx];
                doubleIdx++;
            }
            return result;
        }

        public void PushFloat(float _val)
        {
            Floats.Add(_val);
        }

        public float ReadFloat()
        {
            float result = 0;
            if (null != Floats && floatIdx < Floats.Count)
            {
                result = Floats[floatIdx];
                floatIdx++;
            }
            return result;
        }

        /// <summary>
        /// ReadVector depends on C# evaluating arguments left to right, so floats come back as x,
        /// y, z.
        /// </summary>
        public void PushVector(Vector3 _vec)
        {
            PushFloat(_vec.x);
            PushFloat(_vec.y);
            PushFloat(_vec.z);
        }

        public Vector3 ReadVector()
        {
            return new Vector3(ReadFloat(), ReadFloat(), ReadFloat());
        }

        /// <summary>
        /// Example: two vectors store one int and six floats; ReadVectorList with a missing count
        /// reads 0 and returns an empty list.
        /// </summary>
        public void PushVectorList(List<Vector3> _list)
        {
            PushInt(_list.Count);
            for(var i=0;i<_list.Count;++i)
            {
                PushVector(_list[i]);
            }
        }

        public List<Vector3> ReadVectorList()
        {
            var cnt = ReadInt();
            var list = new List<Vector3>();
            for(var i=0;i<cnt;++i)
            {
                var v = ReadVector();
                list.Add(v);
            }

            return list;
        }
    }
}
