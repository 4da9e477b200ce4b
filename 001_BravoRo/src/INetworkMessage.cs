using UnityEngine.Networking;

/// <summary>
/// A message sent over an INetworkInterface. The type goes on the wire ahead of the payload and comes
/// back to the receiver's INetworkListner.OnData, which hands the reader to the matching Deserialize.
/// </summary>
public interface INetworkMessage
{
    short type { get; set; }

    /// <summary>
    /// False means there is nothing to send.
    /// </summary>
    bool Serialize(NetworkWriter writer);
    bool Deserialize(NetworkReader reader);
}
