using System.Collections.Generic;

/// <summary>
/// A network connection point: either a host that peers connect to, or a client connected to one.
/// </summary>
public interface INetworkInterface
{
    int socketId { get; }

    /// <summary>
    /// The local peer and every connected remote peer.
    /// </summary>
    List<int> activePeers { get; }

    bool CreateHost(string name, int port, int maxConnections);
    bool Connect(string hostname, int port, string name);
    void Disconnect();
    void Send(INetworkMessage message, DeliveryIntent intent, int connectionId);
}
