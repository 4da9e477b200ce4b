// Stand-in for the Unity engine's networking: NetworkReader, reading back what NetworkWriter wrote.
// Reading past the end throws, as in Unity.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkReader
    {
        private byte[] m_buffer;
        private BinaryReader m_reader;

        public NetworkReader(byte[] buffer)
        {
            m_buffer = buffer;
            m_reader = new BinaryReader(new MemoryStream(buffer));
        }

        public uint Position { get { return (uint)m_reader.BaseStream.Position; } }
        public int Length { get { return m_buffer.Length; } }

        public bool ReadBoolean() { return m_reader.ReadByte() == 1; }
        public byte ReadByte() { return m_reader.ReadByte(); }
        public short ReadInt16() { return m_reader.ReadInt16(); }
        public int ReadInt32() { return m_reader.ReadInt32(); }
        public float ReadSingle() { return m_reader.ReadSingle(); }

        public Vector2 ReadVector2()
        {
            float x = m_reader.ReadSingle();
            return new Vector2(x, m_reader.ReadSingle());
        }

        public string ReadString()
        {
            // No upper limit on the byte count is checked here, whereas Unity's reader rejects a
            // string of 32768 bytes or more.
            int count = m_reader.ReadUInt16();
            byte[] bytes = m_reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException("NetworkReader.ReadString out of range");
            }
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
