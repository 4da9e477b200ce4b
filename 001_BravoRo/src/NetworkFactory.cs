/*
 * Owns one GameObject, created on first use and kept across scene loads, that carries the network
 * component; Release destroys it so the next create makes a fresh one.
 */
using UnityEngine;

public static class NetworkFactory
{
    private static GameObject gameObject = null;

    /// <summary>
    /// 0.05 s between sends is 20 sends per second.
    /// </summary>
    public const float SendInterval = 0.05f;

    /// <summary>
    /// Each call adds another UNetNetwork component to the shared object and initializes it with
    /// the listener.
    /// </summary>
    public static INetworkInterface CreateUNetInterface(INetworkListner listner)
    {
        UNetNetwork network = CreateGameObject().AddComponent<UNetNetwork>();
        network.Initialize(listner);

        return network;
    }

    public static bool InterfaceExists()
    {
        return gameObject != null;
    }

    public static void Release()
    {
        if (gameObject != null)
        {
            GameObject.Destroy(gameObject);
            gameObject = null;
        }
    }

    private static GameObject CreateGameObject()
    {
        if (gameObject == null)
        {
            gameObject = new GameObject("NetworkInterface");
            GameObject.DontDestroyOnLoad(gameObject);
        }
        return gameObject;
    }
}
