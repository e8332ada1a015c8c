// Stand-in for UnityEngine.Networking's NetworkReader: reads back what NetworkWriter wrote, in the same order.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private readonly byte[] m_Buffer;
        private int m_Pos;

        public NetworkReader(byte[] buffer) { m_Buffer = buffer; }

        private byte ReadByte()
        {
            if (m_Pos >= m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
            return m_Buffer[m_Pos++];
        }

        /// <summary>
        /// Reads the 7-bit varint that NetworkWriter here writes, so the bytes AC 02 give 300.
        /// Unity's packing differs, with one byte for values up to 240, and its strings carry a
        /// two-byte length.
        /// </summary>
        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
        }

        public bool ReadBoolean() => ReadByte() != 0;

        private float ReadFloat()
        {
            if (m_Pos + 4 > m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
            float value = BinaryPrimitives.ReadSingleLittleEndian(m_Buffer.AsSpan(m_Pos, 4));
            m_Pos += 4;
            return value;
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public Vector3 ReadVector3() => new Vector3(ReadFloat(), ReadFloat(), ReadFloat());

        public string ReadString()
        {
            int length = (int)ReadPackedUInt32();
            if (m_Pos + length > m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
            string value = Encoding.UTF8.GetString(m_Buffer, m_Pos, length);
            m_Pos += length;
            return value;
        }
    }
}
