/*
 * Debug overlay that shows latency and one sync bar per registered MPPlayer, through a static
 * instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NetworkSyncDebug : MonoBehaviour
{
    private static NetworkSyncDebug instance = null;

    public Text latency;
    public Transform syncRoot;
    public UINetworkSyncInfo syncInfoPrefab;
    public float playerSyncMaxDist = 2f;

    /// <summary>
    /// Static calls throw if no instance has woken yet.
    /// </summary>
    private static void Validate()
    {
        if (instance == null)
        {
            throw new Exception("No NetworkSyncDebug instance!");
        }
    }

    private void Awake()
    {
        instance = this;
    }

    public static void RegisterPlayer(MPPlayer player)
    {
        Validate();

        UINetworkSyncInfo newInfo = Instantiate(instance.syncInfoPrefab);
        newInfo.transform.SetParent(instance.syncRoot);
        newInfo.transform.Reset();
        newInfo.header.text = player.player.ToString();
        newInfo.message = player;
        newInfo.onSyncUpdate = instance.OnPlayerSyncUpdate;
    }

    /// <summary>
    /// Scores how close the last synced position is to the player's physics position as one minus
    /// distance over playerSyncMaxDist, clamped to 0..1. With the default 2, a gap of 0.5 gives
    /// 0.75, and any gap of 2 or more gives 0.
    /// </summary>
    private float OnPlayerSyncUpdate(UINetworkSyncInfo info)
    {
        MPPlayer dPlayer = info.message as MPPlayer;
        var syncInfo = 1f - (dPlayer.lastPosition - dPlayer.player.Physics.Position).magnitude / playerSyncMaxDist;

        return Mathf.Clamp01(syncInfo);
    }

    private void LateUpdate()
    {
        // Latency is shown in seconds with three decimals.
        latency.text = string.Format("LATENCY: {0}s", MPGame.GetLatency().ToString("N3"));
    }
}
