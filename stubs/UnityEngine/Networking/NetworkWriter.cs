// Stand-in for UnityEngine.Networking.NetworkWriter (UNET): a growable little-endian buffer; messages are [ushort size][short type][payload].
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        byte[] buffer = new byte[64];
        int position;

        internal int Position { get { return position; } }

        internal byte[] AsArray() { return buffer; }

        internal void StartMessage(short msgType)
        {
            position = 0;
            Write((short)0);
            Write(msgType);
        }

        /// <summary>Writes the payload size (everything after the 4-byte header) into the header.</summary>
        internal void FinishMessage()
        {
            ushort size = (ushort)(position - 4);
            buffer[0] = (byte)size;
            buffer[1] = (byte)(size >> 8);
        }

        void Put(byte value)
        {
            if (position == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            buffer[position++] = value;
        }

        void PutLittleEndian(ulong value, int bytes)
        {
            for (int i = 0; i < bytes; i++) Put((byte)(value >> (8 * i)));
        }

        public void Write(byte value) { Put(value); }
        public void Write(bool value) { Put(value ? (byte)1 : (byte)0); }
        public void Write(short value) { PutLittleEndian((ushort)value, 2); }
        public void Write(ushort value) { PutLittleEndian(value, 2); }
        public void Write(int value) { PutLittleEndian((uint)value, 4); }
        public void Write(uint value) { PutLittleEndian(value, 4); }
        public void Write(float value) { PutLittleEndian((uint)BitConverter.SingleToInt32Bits(value), 4); }

        /// <summary>UTF-8 bytes after a ushort byte count; null is written as the empty string.</summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter.Write(string) too long: " + bytes.Length);
            Write((ushort)bytes.Length);
            foreach (byte b in bytes) Put(b);
        }

        /// <summary>The first count bytes of buffer, without a length.</summary>
        public void Write(byte[] buffer, int count)
        {
            for (int i = 0; i < count; i++) Put(buffer[i]);
        }

        /// <summary>A ushort count, then the first count bytes of buffer (count 0 for a null buffer).</summary>
        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count <= 0)
            {
                Write((ushort)0);
                return;
            }
            Write((ushort)count);
            Write(buffer, count);
        }

        /// <summary>7 bits per byte, low bits first; the top bit marks that more bytes follow (1 to 5 bytes).</summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80)
            {
                Put((byte)(value | 0x80));
                value >>= 7;
            }
            Put((byte)value);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
    }
}
