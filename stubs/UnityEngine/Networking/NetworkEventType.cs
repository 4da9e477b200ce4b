// Stand-in for the Unity engine's networking (UNet low-level API): the event and error codes
// NetworkTransport reports, with Unity's numbers.
namespace UnityEngine.Networking
{
    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
        BroadcastEvent = 4
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        NoResources = 4,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        DNSFailure = 11
    }
}
