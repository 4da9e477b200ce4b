/*
 * Exposes Unity's per-device unique identifier as a static property.
 */
using UnityEngine;

public class NetworkIdentifier
{
    public static string Identifier
    {
        get
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }

}
