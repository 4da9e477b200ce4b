/*
 * Keeps one match connection object alive. CreateServer or Connect builds a UNet interface through
 * NetworkFactory, with this object as its listener. The interface calls the listener methods back;
 * these record which connection is the remote peer and pass each event on to the static events.
 * Send goes only to that recorded peer. Release frees the factory and destroys the object, and the
 * next GetClient makes a new one.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The match connection between the two devices: one side hosts, the other connects, and messages go
/// to the remote peer. Connection events and received data are passed on through static events.
/// </summary>
public class MPClient : MonoBehaviour, INetworkListner
{
    private static MPClient instance = null;

    public static event Action<bool, int> OnClientConnectEvent;
    public static event Action<bool, int> OnClientDisconnectEvent;
    public static event Action<short, NetworkReader> OnDataEvent;

    private INetworkInterface networkInterface;
    private bool isHosting;
    /// <summary>
    /// -1 means no remote peer. It is set by a non-local connect and reset by a local disconnect or
    /// by the peer's own disconnect.
    /// </summary>
    private int remotePeerId = -1;

    public static bool Exists()
    {
        return instance != null;
    }

    /// <summary>
    /// The client, made on first use and kept across scene loads until Release.
    /// </summary>
    public static MPClient GetClient()
    {
        if (instance == null)
        {
            GameObject clientObject = new GameObject("MPClient");
            DontDestroyOnLoad(clientObject);
            instance = clientObject.AddComponent<MPClient>();
        }
        return instance;
    }

    public void CreateServer(int port)
    {
        isHosting = true;
        networkInterface = NetworkFactory.CreateUNetInterface(this);
        // The host allows one connection: the single opposing device.
        networkInterface.CreateHost("MATCH SERVER", port, 1);
    }

    public void Connect(string hostname, int port)
    {
        isHosting = false;
        networkInterface = NetworkFactory.CreateUNetInterface(this);
        networkInterface.Connect(hostname, port, string.Empty);
    }

    public bool IsHosting()
    {
        return isHosting;
    }

    public void Disconnect()
    {
        if (networkInterface != null)
        {
            networkInterface.Disconnect();
            // Clearing the interface makes Send return early even if no disconnect event ever
            // arrives.
            networkInterface = null;
        }
    }

    public void Release()
    {
        NetworkFactory.Release();
        if (instance == this)
        {
            instance = null;
        }
        Destroy(gameObject);
    }

    public static void Send(INetworkMessage message, DeliveryIntent intent)
    {
        // Messages sent before the remote peer connects, or after it leaves, are dropped without
        // notice.
        if (instance == null || instance.networkInterface == null || instance.remotePeerId == -1)
        {
            return;
        }
        instance.networkInterface.Send(message, intent, instance.remotePeerId);
    }

    #region INetworkListner
    public void OnClientConnect(bool isLocal, int connectionId)
    {
        if (!isLocal)
        {
            remotePeerId = connectionId;
        }
        if (OnClientConnectEvent != null)
        {
            OnClientConnectEvent(isLocal, connectionId);
        }
    }

    public void OnClientDisconnect(bool isLocal, int connectionId)
    {
        // A local disconnect also clears the peer, because this side's end of the connection is
        // gone.
        if (isLocal || connectionId == remotePeerId)
        {
            remotePeerId = -1;
        }
        if (OnClientDisconnectEvent != null)
        {
            OnClientDisconnectEvent(isLocal, connectionId);
        }
    }

    public void OnData(short type, NetworkReader reader)
    {
        if (OnDataEvent != null)
        {
            OnDataEvent(type, reader);
        }
    }
    #endregion
}
