// Stand-in for UnityEngine.Networking's NetworkWriter: a growing byte buffer (little-endian, packed integers as 7-bit varints).
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly List<byte> m_Buffer = new List<byte>();

        public byte[] ToArray() => m_Buffer.ToArray();

        /// <summary>
        /// Low 7 bits go first, and the high bit is set while more bytes follow, so 300 gives AC
        /// 02. Unity's packing, with one byte up to 240, writes other bytes.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80) { m_Buffer.Add((byte)(value | 0x80)); value >>= 7; }
            m_Buffer.Add((byte)value);
        }

        public void Write(bool value) => m_Buffer.Add(value ? (byte)1 : (byte)0);
        private void WriteFloat(float value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
            m_Buffer.AddRange(bytes);
        }

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(Vector3 value) { WriteFloat(value.x); WriteFloat(value.y); WriteFloat(value.z); }

        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            WritePackedUInt32((uint)bytes.Length);
            m_Buffer.AddRange(bytes);
        }
    }
}
