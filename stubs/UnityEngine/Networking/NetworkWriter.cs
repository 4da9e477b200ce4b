// Stand-in for the Unity engine's networking: NetworkWriter. Little-endian binary, strings as a
// ushort byte count and UTF-8 bytes (null is written as an empty string), as Unity writes them.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkWriter
    {
        private MemoryStream m_stream = new MemoryStream();
        private BinaryWriter m_writer;

        public NetworkWriter()
        {
            m_writer = new BinaryWriter(m_stream);
        }

        public void Write(bool value) { m_writer.Write(value); }
        public void Write(byte value) { m_writer.Write(value); }
        public void Write(short value) { m_writer.Write(value); }
        public void Write(int value) { m_writer.Write(value); }
        public void Write(float value) { m_writer.Write(value); }

        public void Write(Vector2 value)
        {
            m_writer.Write(value.x);
            m_writer.Write(value.y);
        }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue)
            {
                throw new System.IndexOutOfRangeException("NetworkWriter.Write(string) too long: " + bytes.Length);
            }
            m_writer.Write((ushort)bytes.Length);
            m_writer.Write(bytes);
        }

        public byte[] ToArray()
        {
            m_writer.Flush();
            return m_stream.ToArray();
        }
    }
}
