// Stand-in for the Unity engine's networking (UNet low-level API): ConnectionConfig, HostTopology and
// QosType. A channel is only a number here; see NetworkTransport for why loopback needs no more.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        Reliable = 3
    }

    public partial class ConnectionConfig
    {
        private List<QosType> m_channels = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            m_channels.Add(value);
            return (byte)(m_channels.Count - 1);
        }
    }

    public partial class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; private set; }
        public int MaxDefaultConnections { get; private set; }
    }
}
