/*
 * Carries game messages between this side and its peers over the UNet low-level transport.
 * Initialize must come first, because CreateHost and Connect report the local peer to the listener
 * right away. CreateHost opens a socket that accepts up to maxConnections peers, while Connect
 * opens a one-connection socket and dials out. Update runs each frame and drains the transport's
 * events, keeping m_activePeers in step with connects and disconnects and passing each data
 * message to the listener. CloseSocket is reached from Disconnect, a failed Connect or OnDestroy;
 * it drops every remote peer and frees the socket.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// INetworkInterface over the UNet low-level transport: one socket, a reliable and an unreliable
/// channel, messages framed as their short type followed by their payload. Events are polled each
/// frame and handed to the listener.
/// </summary>
public class UNetNetwork : MonoBehaviour, INetworkInterface
{
    /// <summary>
    /// Discovery credentials and broadcast interval (ms); broadcaster and listener must agree.
    /// </summary>
    public static class BroadcastSettings
    {
        public const int key = 2222;
        public const int version = 1;
        public const int subVersion = 1;
        public const int timeout = 1000;
    }

    /// <summary>
    /// Port taken by CreateHost when given 0: the match finder's port, that a manual challenge
    /// connects to.
    /// </summary>
    public const int DefaultPort = 29010;

    /// <summary>
    /// Peer id of this side's own end; remote peers get the transport's connection ids (from 1).
    /// </summary>
    public const int LocalPeerId = 0;

    /// <summary>
    /// Set by Initialize and used without a null check, so every connect, disconnect and data
    /// callback needs it set first.
    /// </summary>
    private INetworkListner m_listner;
    private byte m_reliableChannel;
    private byte m_unreliableChannel;
    /// <summary>
    /// One receive buffer is reused for every event. Its length is the limit ReceiveFromHost is
    /// given for a single message.
    /// </summary>
    private byte[] m_buffer = new byte[65536];
    /// <summary>
    /// The value -1 means no socket is open. Send, Disconnect, Update and OnDestroy check for it,
    /// and CloseSocket sets it back.
    /// </summary>
    private int m_socketId = -1;
    /// <summary>
    /// LocalPeerId is added when the socket opens, and remote connection ids are added and removed
    /// as events arrive.
    /// </summary>
    private List<int> m_activePeers = new List<int>();

    public int socketId { get { return m_socketId; } }
    public List<int> activePeers { get { return m_activePeers; } }

    public void Initialize(INetworkListner listner)
    {
        m_listner = listner;
    }

    public bool CreateHost(string name, int port, int maxConnections)
    {
        // A port of 0 is swapped for DefaultPort before the socket is opened.
        if (!OpenSocket((port == 0) ? DefaultPort : port, maxConnections))
        {
            Debug.LogError(name + " => Failed to open port " + port);
            return false;
        }

        // The local end counts as a peer and is announced as connected at once. Remote peers
        // arrive later as ConnectEvents in Update.
        activePeers.Add(LocalPeerId);
        m_listner.OnClientConnect(true, LocalPeerId);
        return true;
    }

    public bool Connect(string hostname, int port, string name)
    {
        // The client socket has room for one connection, the host.
        if (!OpenSocket(0, 1))
        {
            return false;
        }

        byte error;
        // The returned connection id is not kept. The host's id reaches activePeers through the
        // ConnectEvent that Update receives.
        NetworkTransport.Connect(socketId, hostname, port, 0, out error);
        if (error != (byte)NetworkError.Ok)
        {
            Debug.LogError(name + " => Failed to connect to " + hostname + ":" + port + " Error: " + error);
            // Closing the socket opened above leaves socketId at -1 after a failed connect.
            CloseSocket();
            return false;
        }

        // Success here only means the request went out. The local peer is reported as connected
        // before the host has answered.
        activePeers.Add(LocalPeerId);
        m_listner.OnClientConnect(true, LocalPeerId);
        return true;
    }

    public void Disconnect()
    {
        // With no open socket this does nothing, and the listener hears nothing.
        if (socketId == -1)
        {
            return;
        }

        CloseSocket();
        // Remote peers dropped by CloseSocket get no OnClientDisconnect call; only the local end
        // is reported.
        m_listner.OnClientDisconnect(true, LocalPeerId);
    }

    public void Send(INetworkMessage message, DeliveryIntent intent, int connectionId)
    {
        if (socketId == -1)
        {
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        // The type goes before the payload, and Update reads it back with ReadInt16, so both ends
        // must agree on its width.
        writer.Write(message.type);
        // A message that fails to serialize is dropped without sending or logging.
        if (!message.Serialize(writer))
        {
            return;
        }

        byte[] data = writer.ToArray();
        byte error;
        // Any intent other than RELIABLE goes on the unreliable channel.
        NetworkTransport.Send(socketId, connectionId, (intent == DeliveryIntent.RELIABLE) ? m_reliableChannel : m_unreliableChannel, data, data.Length, out error);
        if (error != (byte)NetworkError.Ok)
        {
            Debug.LogError("UNetNetwork::Send => Failed! Error: " + error);
        }
    }

    private bool OpenSocket(int port, int maxConnections)
    {
        if (!NetworkTransport.IsStarted)
        {
            NetworkTransport.Init();
        }

        // Channel ids follow the order of the AddChannel calls, so peers that build this same
        // config get matching reliable and unreliable ids.
        ConnectionConfig config = new ConnectionConfig();
        m_reliableChannel = config.AddChannel(QosType.Reliable);
        m_unreliableChannel = config.AddChannel(QosType.Unreliable);

        // AddHost returns -1 on failure, which is the same value every other method treats as no
        // socket.
        m_socketId = NetworkTransport.AddHost(new HostTopology(config, maxConnections), port);
        return socketId != -1;
    }

    private void CloseSocket()
    {
        byte error;
        foreach (int peer in activePeers)
        {
            // The local peer has no transport connection to drop.
            if (peer != LocalPeerId)
            {
                NetworkTransport.Disconnect(socketId, peer, out error);
            }
        }
        activePeers.Clear();

        NetworkTransport.RemoveHost(socketId);
        m_socketId = -1;
    }

    private void Update()
    {
        // A listener may disconnect from inside a callback, which ends the loop.
        while (socketId != -1)
        {
            int connectionId;
            int channelId;
            int receivedSize;
            byte error;
            NetworkEventType networkEvent = NetworkTransport.ReceiveFromHost(socketId, out connectionId, out channelId, m_buffer, m_buffer.Length, out receivedSize, out error);

            if (networkEvent == NetworkEventType.Nothing)
            {
                break;
            }

            switch (networkEvent)
            {
                case NetworkEventType.ConnectEvent:
                    activePeers.Add(connectionId);
                    m_listner.OnClientConnect(false, connectionId);
                    break;

                case NetworkEventType.DisconnectEvent:
                    activePeers.Remove(connectionId);
                    m_listner.OnClientDisconnect(false, connectionId);
                    break;

                case NetworkEventType.DataEvent:
                    // A data event that carries an error is logged and never reaches the listener.
                    if (error != (byte)NetworkError.Ok)
                    {
                        Debug.LogError("UNetNetwork::Update/ReceiveFromHost => Failed! Error: " + error);
                        break;
                    }
                    // The bytes are copied out so the reader stays valid after the next
                    // ReceiveFromHost overwrites the shared buffer.
                    byte[] data = new byte[receivedSize];
                    System.Buffer.BlockCopy(m_buffer, 0, data, 0, receivedSize);
                    NetworkReader reader = new NetworkReader(data);
                    // Reading the type first leaves the reader positioned at the payload for the
                    // listener.
                    m_listner.OnData(reader.ReadInt16(), reader);
                    break;
            }
        }
    }

    private void OnDestroy()
    {
        // Released without Disconnect: the peers are told, the listener is not.
        if (socketId != -1)
        {
            CloseSocket();
        }
    }
}
