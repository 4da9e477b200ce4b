// Stand-in for the Unity engine's networking (UNet low-level API): NetworkTransport over UDP sockets.
// No traffic leaves the machine: every host binds the loopback address in GAME_LOOPBACK_ADDRESS
// (default 127.0.0.1, read when a host is added), so games on 127.0.0.2 and 127.0.0.3 can both use
// the ports the game names; connections go to loopback addresses only, and a discovery broadcast is
// sent to each loopback address in GAME_DISCOVERY_ADDRESSES (comma-separated, default 127.0.0.1)
// instead of a broadcast address.
// Reliable channels are sent as plain datagrams: on loopback a datagram is lost only when the
// receiving socket's buffer is full, and a thread per host drains a large buffer. Only the connect
// request, whose peer may not be bound yet, is resent until answered.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public sealed partial class NetworkTransport
    {
        public const string LoopbackAddressSetting = "GAME_LOOPBACK_ADDRESS";
        public const string DiscoveryAddressesSetting = "GAME_DISCOVERY_ADDRESSES";

        /// <summary>
        /// These intervals and the attempt count are fixed, and AddHost reads only
        /// MaxDefaultConnections from the HostTopology. Unity's NetworkTransport takes its ping
        /// timeout, disconnect timeout and connection attempts from the topology's
        /// ConnectionConfig. Here a 50 ms tick checks them, so each can fire up to one tick late.
        /// </summary>
        private const int c_tickMs = 50;
        private const int c_connectRetryMs = 500;
        private const int c_connectAttempts = 10;
        private const int c_pingMs = 500;
        private const int c_disconnectTimeoutMs = 3000;
        /// <summary>
        /// Any channel sends a message of up to 65000 bytes whole. In Unity, a message is limited
        /// by the packet size of the topology's ConnectionConfig unless its channel is a fragmented
        /// one.
        /// </summary>
        private const int c_maxMessage = 65000;

        private enum EPacket : byte
        {
            Connect,
            Accept,
            Data,
            Disconnect,
            Ping,
            Broadcast
        }

        private class Connection
        {
            public IPEndPoint endPoint;
            public bool accepted;
            public int attempts;
            public long lastSent;
            public long lastReceived;
        }

        private class Event
        {
            public NetworkEventType type;
            public int connectionId;
            public int channelId;
            public byte[] data;
            public byte error;
            public IPEndPoint from;
        }

        private class Host
        {
            public Socket socket;
            public int maxConnections;
            public int nextConnectionId = 1;
            public Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
            public Queue<Event> events = new Queue<Event>();
            public int[] credentials;
            public Event lastBroadcast;
        }

        private static readonly object s_lock = new object();
        private static Dictionary<int, Host> s_hosts = new Dictionary<int, Host>();
        private static int s_nextHostId;
        private static Timer s_timer;

        private static int s_broadcastHostId = -1;
        private static byte[] s_broadcastPacket;
        private static int s_broadcastPort;
        private static int s_broadcastIntervalMs;
        private static long s_lastBroadcast;

        public static bool IsStarted { get; private set; }

        public static void Init()
        {
            lock (s_lock)
            {
                if (s_timer == null)
                {
                    s_timer = new Timer(Tick, null, c_tickMs, c_tickMs);
                }
                IsStarted = true;
            }
        }

        public static int AddHost(HostTopology topology, int port)
        {
            IPAddress address = GetLoopbackSetting(LoopbackAddressSetting, "127.0.0.1")[0];
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.ReceiveBufferSize = 4 << 20;
                socket.Bind(new IPEndPoint(address, port));
            }
            catch (SocketException e)
            {
                socket.Dispose();
                Debug.LogError("NetworkTransport.AddHost: can't bind " + address + ":" + port + " (" + e.SocketErrorCode + ")");
                return -1;
            }

            Host host = new Host() { socket = socket, maxConnections = topology.MaxDefaultConnections };
            int hostId;
            lock (s_lock)
            {
                hostId = s_nextHostId++;
                s_hosts[hostId] = host;
            }
            Thread thread = new Thread(() => ReceiveLoop(host)) { IsBackground = true, Name = "NetworkTransport host " + hostId };
            thread.Start();
            return hostId;
        }

        public static bool RemoveHost(int hostId)
        {
            Host host;
            lock (s_lock)
            {
                if (!s_hosts.TryGetValue(hostId, out host))
                {
                    return false;
                }
                s_hosts.Remove(hostId);
                if (s_broadcastHostId == hostId)
                {
                    s_broadcastHostId = -1;
                }
            }
            host.socket.Dispose();
            return true;
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            IPAddress ip;
            if (address == "localhost")
            {
                ip = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(address, out ip) || !IPAddress.IsLoopback(ip))
            {
                // Only this machine is reachable.
                error = (byte)NetworkError.DNSFailure;
                return 0;
            }

            lock (s_lock)
            {
                Host host;
                if (!s_hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return 0;
                }
                int connectionId = host.nextConnectionId++;
                Connection connection = new Connection() { endPoint = new IPEndPoint(ip, port), lastReceived = Now() };
                host.connections[connectionId] = connection;
                SendPacket(host, connection, EPacket.Connect, null, 0, Now());
                connection.attempts = 1;
                error = (byte)NetworkError.Ok;
                return connectionId;
            }
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            lock (s_lock)
            {
                Host host;
                Connection connection;
                if (!s_hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                if (!host.connections.TryGetValue(connectionId, out connection))
                {
                    error = (byte)NetworkError.WrongConnection;
                    return false;
                }
                host.connections.Remove(connectionId);
                SendPacket(host, connection, EPacket.Disconnect, null, 0, 0);
                error = (byte)NetworkError.Ok;
                return true;
            }
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            lock (s_lock)
            {
                Host host;
                Connection connection;
                if (!s_hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                if (!host.connections.TryGetValue(connectionId, out connection) || !connection.accepted)
                {
                    error = (byte)NetworkError.WrongConnection;
                    return false;
                }
                if (size > c_maxMessage)
                {
                    error = (byte)NetworkError.MessageToLong;
                    return false;
                }
                byte[] payload = new byte[size + 1];
                // The channel id travels only as the first payload byte, so only its low eight
                // bits arrive. It is never checked against the topology's channels, whereas
                // Unity's Send returns WrongChannel for a channel that is not configured.
                payload[0] = (byte)channelId;
                Buffer.BlockCopy(buffer, 0, payload, 1, size);
                SendPacket(host, connection, EPacket.Data, payload, payload.Length, Now());
                error = (byte)NetworkError.Ok;
                return true;
            }
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            lock (s_lock)
            {
                Host host;
                if (!s_hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return NetworkEventType.Nothing;
                }
                error = (byte)NetworkError.Ok;
                if (host.events.Count == 0)
                {
                    return NetworkEventType.Nothing;
                }

                Event e = host.events.Dequeue();
                connectionId = e.connectionId;
                channelId = e.channelId;
                error = e.error;
                if (e.type == NetworkEventType.BroadcastEvent)
                {
                    host.lastBroadcast = e;
                }
                else if (e.data != null)
                {
                    receivedSize = e.data.Length;
                    if (receivedSize > bufferSize)
                    {
                        error = (byte)NetworkError.MessageToLong;
                    }
                    else
                    {
                        Buffer.BlockCopy(e.data, 0, buffer, 0, receivedSize);
                    }
                }
                return e.type;
            }
        }

        public static bool StartBroadcastDiscovery(int hostId, int broadcastPort, int key, int version, int subversion, byte[] buffer, int size, int timeout, out byte error)
        {
            lock (s_lock)
            {
                if (!s_hosts.ContainsKey(hostId))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                if (s_broadcastHostId != -1)
                {
                    error = (byte)NetworkError.WrongOperation;
                    return false;
                }
                byte[] packet = new byte[13 + size];
                packet[0] = (byte)EPacket.Broadcast;
                BitConverter.GetBytes(key).CopyTo(packet, 1);
                BitConverter.GetBytes(version).CopyTo(packet, 5);
                BitConverter.GetBytes(subversion).CopyTo(packet, 9);
                Buffer.BlockCopy(buffer, 0, packet, 13, size);

                s_broadcastHostId = hostId;
                s_broadcastPacket = packet;
                s_broadcastPort = broadcastPort;
                s_broadcastIntervalMs = timeout;
                s_lastBroadcast = 0;
                SendBroadcast();
                error = (byte)NetworkError.Ok;
                return true;
            }
        }

        public static void StopBroadcastDiscovery()
        {
            lock (s_lock)
            {
                s_broadcastHostId = -1;
            }
        }

        public static bool IsBroadcastDiscoveryRunning()
        {
            lock (s_lock)
            {
                return s_broadcastHostId != -1;
            }
        }

        public static void SetBroadcastCredentials(int hostId, int key, int version, int subversion, out byte error)
        {
            lock (s_lock)
            {
                Host host;
                if (!s_hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return;
                }
                host.credentials = new int[] { key, version, subversion };
                error = (byte)NetworkError.Ok;
            }
        }

        public static void GetBroadcastConnectionInfo(int hostId, out string address, out int port, out byte error)
        {
            lock (s_lock)
            {
                Host host;
                address = null;
                port = 0;
                if (!s_hosts.TryGetValue(hostId, out host) || host.lastBroadcast == null)
                {
                    error = (byte)NetworkError.WrongOperation;
                    return;
                }
                address = host.lastBroadcast.from.Address.ToString();
                port = host.lastBroadcast.from.Port;
                error = (byte)NetworkError.Ok;
            }
        }

        public static void GetBroadcastConnectionMessage(int hostId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            lock (s_lock)
            {
                Host host;
                receivedSize = 0;
                if (!s_hosts.TryGetValue(hostId, out host) || host.lastBroadcast == null)
                {
                    error = (byte)NetworkError.WrongOperation;
                    return;
                }
                receivedSize = host.lastBroadcast.data.Length;
                if (receivedSize > bufferSize)
                {
                    error = (byte)NetworkError.MessageToLong;
                    return;
                }
                Buffer.BlockCopy(host.lastBroadcast.data, 0, buffer, 0, receivedSize);
                error = (byte)NetworkError.Ok;
            }
        }

        private static List<IPAddress> GetLoopbackSetting(string name, string fallback)
        {
            List<IPAddress> addresses = new List<IPAddress>();
            string value = Environment.GetEnvironmentVariable(name);
            foreach (string item in (string.IsNullOrEmpty(value) ? fallback : value).Split(','))
            {
                IPAddress address;
                if (IPAddress.TryParse(item.Trim(), out address) && address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(address))
                {
                    addresses.Add(address);
                }
                else
                {
                    Debug.LogError(name + ": " + item + " is not a loopback address, ignored");
                }
            }
            if (addresses.Count == 0)
            {
                addresses.Add(IPAddress.Parse(fallback));
            }
            return addresses;
        }

        private static long Now()
        {
            return Environment.TickCount64;
        }

        private static void SendPacket(Host host, Connection connection, EPacket kind, byte[] payload, int size, long now)
        {
            byte[] packet = new byte[size + 1];
            packet[0] = (byte)kind;
            if (payload != null)
            {
                Buffer.BlockCopy(payload, 0, packet, 1, size);
            }
            connection.lastSent = now;
            SendTo(host, packet, connection.endPoint);
        }

        private static void SendTo(Host host, byte[] packet, IPEndPoint endPoint)
        {
            try
            {
                host.socket.SendTo(packet, endPoint);
            }
            catch (SocketException)
            {
                // Nobody bound there yet; a connect is retried, anything else is lost as on a network.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void SendBroadcast()
        {
            Host host;
            if (!s_hosts.TryGetValue(s_broadcastHostId, out host))
            {
                return;
            }
            s_lastBroadcast = Now();
            foreach (IPAddress address in GetLoopbackSetting(DiscoveryAddressesSetting, "127.0.0.1"))
            {
                SendTo(host, s_broadcastPacket, new IPEndPoint(address, s_broadcastPort));
            }
        }

        private static void Tick(object state)
        {
            lock (s_lock)
            {
                long now = Now();
                if (s_broadcastHostId != -1 && now - s_lastBroadcast >= s_broadcastIntervalMs)
                {
                    SendBroadcast();
                }
                foreach (Host host in s_hosts.Values)
                {
                    List<int> lost = new List<int>();
                    foreach (KeyValuePair<int, Connection> pair in host.connections)
                    {
                        Connection connection = pair.Value;
                        if (!connection.accepted)
                        {
                            if (now - connection.lastSent >= c_connectRetryMs)
                            {
                                if (connection.attempts >= c_connectAttempts)
                                {
                                    lost.Add(pair.Key);
                                }
                                else
                                {
                                    connection.attempts++;
                                    SendPacket(host, connection, EPacket.Connect, null, 0, now);
                                }
                            }
                        }
                        else if (now - connection.lastReceived >= c_disconnectTimeoutMs)
                        {
                            lost.Add(pair.Key);
                        }
                        else if (now - connection.lastSent >= c_pingMs)
                        {
                            SendPacket(host, connection, EPacket.Ping, null, 0, now);
                        }
                    }
                    foreach (int connectionId in lost)
                    {
                        host.connections.Remove(connectionId);
                        host.events.Enqueue(new Event() { type = NetworkEventType.DisconnectEvent, connectionId = connectionId, error = (byte)NetworkError.Timeout });
                    }
                }
            }
        }

        private static void ReceiveLoop(Host host)
        {
            byte[] buffer = new byte[c_maxMessage + 64];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int size;
                try
                {
                    size = host.socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.ConnectionReset || e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        continue;
                    }
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (size > 0)
                {
                    lock (s_lock)
                    {
                        Handle(host, buffer, size, (IPEndPoint)from);
                    }
                }
            }
        }

        private static void Handle(Host host, byte[] packet, int size, IPEndPoint from)
        {
            EPacket kind = (EPacket)packet[0];
            if (kind == EPacket.Broadcast)
            {
                if (size >= 13 && host.credentials != null && BitConverter.ToInt32(packet, 1) == host.credentials[0]
                    && BitConverter.ToInt32(packet, 5) == host.credentials[1] && BitConverter.ToInt32(packet, 9) == host.credentials[2])
                {
                    byte[] message = new byte[size - 13];
                    Buffer.BlockCopy(packet, 13, message, 0, message.Length);
                    host.events.Enqueue(new Event() { type = NetworkEventType.BroadcastEvent, data = message, from = from });
                }
                return;
            }

            int connectionId = -1;
            Connection connection = null;
            foreach (KeyValuePair<int, Connection> pair in host.connections)
            {
                if (pair.Value.endPoint.Equals(from))
                {
                    connectionId = pair.Key;
                    connection = pair.Value;
                }
            }
            long now = Now();

            if (connection == null)
            {
                if (kind != EPacket.Connect)
                {
                    return;
                }
                connection = new Connection() { endPoint = from, lastReceived = now };
                if (host.connections.Count >= host.maxConnections)
                {
                    SendPacket(host, connection, EPacket.Disconnect, null, 0, now);
                    return;
                }
                connectionId = host.nextConnectionId++;
                connection.accepted = true;
                host.connections[connectionId] = connection;
                host.events.Enqueue(new Event() { type = NetworkEventType.ConnectEvent, connectionId = connectionId });
            }
            connection.lastReceived = now;

            switch (kind)
            {
                case EPacket.Connect:
                    SendPacket(host, connection, EPacket.Accept, null, 0, now);
                    break;
                case EPacket.Accept:
                    if (!connection.accepted)
                    {
                        connection.accepted = true;
                        host.events.Enqueue(new Event() { type = NetworkEventType.ConnectEvent, connectionId = connectionId });
                    }
                    break;
                case EPacket.Data:
                    if (connection.accepted && size >= 2)
                    {
                        byte[] data = new byte[size - 2];
                        Buffer.BlockCopy(packet, 2, data, 0, data.Length);
                        host.events.Enqueue(new Event() { type = NetworkEventType.DataEvent, connectionId = connectionId, channelId = packet[1], data = data });
                    }
                    break;
                case EPacket.Disconnect:
                    host.connections.Remove(connectionId);
                    host.events.Enqueue(new Event() { type = NetworkEventType.DisconnectEvent, connectionId = connectionId });
                    break;
            }
        }
    }
}
