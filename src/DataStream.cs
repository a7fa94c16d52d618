using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace aldetor
{
    /// <summary>
    /// Reads and writes plain values straight on a stream, little-endian, without buffering, so
    /// the stream's position and contents are current after every call. Each Read* reads back
    /// what the matching Write wrote; reading past the end throws EndOfStreamException. The
    /// stream is never closed here.
    /// </summary>
    public class DataStream
    {
        // Type tags written before a generic object's value.
        private const byte TYPE_NULL = 0;
        private const byte TYPE_BOOL = 1;
        private const byte TYPE_INT = 2;
        private const byte TYPE_DATETIME = 3;
        private const byte TYPE_FLOAT = 4;
        private const byte TYPE_STRING = 5;
        private const byte TYPE_DOUBLE = 6;

        private Stream stream;
        private byte[] buffer = new byte[8];

        public DataStream(Stream _stream)
        {
            stream = _stream;
        }

        /// <summary>
        /// True while unread bytes remain in the stream.
        /// </summary>
        public bool CanRead
        {
            get { return stream.CanRead && stream.Position < stream.Length; }
        }

        public void Write(int _value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(buffer, _value);
            stream.Write(buffer, 0, 4);
        }

        public void Write(long _value)
        {
            BinaryPrimitives.WriteInt64LittleEndian(buffer, _value);
            stream.Write(buffer, 0, 8);
        }

        public void Write(ulong _value)
        {
            BinaryPrimitives.WriteUInt64LittleEndian(buffer, _value);
            stream.Write(buffer, 0, 8);
        }

        public void Write(float _value)
        {
            BinaryPrimitives.WriteSingleLittleEndian(buffer, _value);
            stream.Write(buffer, 0, 4);
        }

        public void Write(double _value)
        {
            BinaryPrimitives.WriteDoubleLittleEndian(buffer, _value);
            stream.Write(buffer, 0, 8);
        }

        public void Write(byte _value)
        {
            stream.WriteByte(_value);
        }

        /// <summary>
        /// One byte, 1 for true and 0 for false.
        /// </summary>
        public void Write(bool _value)
        {
            stream.WriteByte(_value ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// An int byte count, then the UTF-8 bytes. null is written as count -1 and reads back as
        /// null.
        /// </summary>
        public void Write(string _value)
        {
            if (_value == null)
            {
                Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(_value);
            Write(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The ticks as a long, then the Kind as a byte, so both read back unchanged.
        /// </summary>
        public void Write(DateTime _value)
        {
            Write(_value.Ticks);
            Write((byte)_value.Kind);
        }

        /// <summary>
        /// A type tag byte, then the value as its own Write writes it. Takes null, bool, int,
        /// float, double, string and DateTime; any other type throws ArgumentException.
        /// </summary>
        public void WriteGenericObject(object _value)
        {
            if (_value == null)
            {
                Write(TYPE_NULL);
            }
            else if (_value is bool)
            {
                Write(TYPE_BOOL);
                Write((bool)_value);
            }
            else if (_value is int)
            {
                Write(TYPE_INT);
                Write((int)_value);
            }
            else if (_value is DateTime)
            {
                Write(TYPE_DATETIME);
                Write((DateTime)_value);
            }
            else if (_value is float)
            {
                Write(TYPE_FLOAT);
                Write((float)_value);
            }
            else if (_value is string)
            {
                Write(TYPE_STRING);
                Write((string)_value);
            }
            else if (_value is double)
            {
                Write(TYPE_DOUBLE);
                Write((double)_value);
            }
            else
            {
                throw new ArgumentException("DataStream cannot write a generic object of type " + _value.GetType());
            }
        }

        public int ReadInt()
        {
            read(4);
            return BinaryPrimitives.ReadInt32LittleEndian(buffer);
        }

        public long ReadLong()
        {
            read(8);
            return BinaryPrimitives.ReadInt64LittleEndian(buffer);
        }

        public ulong ReadULong()
        {
            read(8);
            return BinaryPrimitives.ReadUInt64LittleEndian(buffer);
        }

        public float ReadFloat()
        {
            read(4);
            return BinaryPrimitives.ReadSingleLittleEndian(buffer);
        }

        public double ReadDouble()
        {
            read(8);
            return BinaryPrimitives.ReadDoubleLittleEndian(buffer);
        }

        public byte ReadByte()
        {
            read(1);
            return buffer[0];
        }

        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        public string ReadString()
        {
            int length = ReadInt();
            if (length < 0)
            {
                return null;
            }
            byte[] bytes = new byte[length];
            stream.ReadExactly(bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public DateTime ReadDateTime()
        {
            long ticks = ReadLong();
            DateTimeKind kind = (DateTimeKind)ReadByte();
            return new DateTime(ticks, kind);
        }

        /// <summary>
        /// Reads what WriteGenericObject wrote; an unknown tag throws InvalidDataException.
        /// </summary>
        public object ReadGenericObject()
        {
            byte type = ReadByte();
            switch (type)
            {
                case TYPE_NULL:
                    return null;
                case TYPE_BOOL:
                    return ReadBool();
                case TYPE_INT:
                    return ReadInt();
                case TYPE_DATETIME:
                    return ReadDateTime();
                case TYPE_FLOAT:
                    return ReadFloat();
                case TYPE_STRING:
                    return ReadString();
                case TYPE_DOUBLE:
                    return ReadDouble();
            }
            throw new InvalidDataException("DataStream read an unknown generic object type " + type);
        }

        private void read(int _count)
        {
            stream.ReadExactly(buffer, 0, _count);
        }
    }
}
