using UnityEngine.Networking;

/// <summary>
/// Receives the events of an INetworkInterface. isLocal is true for this side's own end (host created,
/// connect started, disconnect called) and false for the remote peer.
/// </summary>
public interface INetworkListner
{
    void OnClientConnect(bool isLocal, int connectionId);
    void OnClientDisconnect(bool isLocal, int connectionId);
    void OnData(short type, NetworkReader reader);
}
