// Stand-in for UnityEngine.Networking.NetworkReader (UNET): reads what NetworkWriter wrote; reading past the end throws.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        readonly byte[] buffer;
        readonly int length;
        int position;

        internal NetworkReader(byte[] buffer) : this(buffer, buffer.Length) { }

        internal NetworkReader(byte[] buffer, int length)
        {
            this.buffer = buffer;
            this.length = length;
        }

        internal int Position { get { return position; } }

        byte Take()
        {
            if (position >= length) throw new IndexOutOfRangeException("NetworkReader: read out of range at " + position);
            return buffer[position++];
        }

        ulong TakeLittleEndian(int bytes)
        {
            ulong value = 0;
            for (int i = 0; i < bytes; i++) value |= (ulong)Take() << (8 * i);
            return value;
        }

        public byte ReadByte() { return Take(); }
        public bool ReadBoolean() { return Take() != 0; }
        public short ReadInt16() { return (short)TakeLittleEndian(2); }
        public ushort ReadUInt16() { return (ushort)TakeLittleEndian(2); }
        public int ReadInt32() { return (int)TakeLittleEndian(4); }
        public uint ReadUInt32() { return (uint)TakeLittleEndian(4); }
        public float ReadSingle() { return BitConverter.Int32BitsToSingle((int)TakeLittleEndian(4)); }

        public string ReadString()
        {
            ushort count = ReadUInt16();
            return Encoding.UTF8.GetString(ReadBytes(count));
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || position + count > length) throw new IndexOutOfRangeException("NetworkReader.ReadBytes(" + count + ") out of range at " + position);
            byte[] bytes = new byte[count];
            Array.Copy(buffer, position, bytes, 0, count);
            position += count;
            return bytes;
        }

        /// <summary>Reads what WriteBytesAndSize wrote; a count of 0 gives an empty array.</summary>
        public byte[] ReadBytesAndSize()
        {
            return ReadBytes(ReadUInt16());
        }

        public uint ReadPackedUInt32()
        {
            // Reads 7-bit groups with a continuation bit. This matches only this stub's writer,
            // unlike UNET's packed format, where the first byte gives the length.
            uint value = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                byte b = Take();
                value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
            throw new IndexOutOfRangeException("NetworkReader.ReadPackedUInt32: more than 5 bytes");
        }

        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }

        public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }

        internal NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }
    }
}
