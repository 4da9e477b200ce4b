/*
 * One sync row: each LateUpdate asks onSyncUpdate for a 0..1 value, stretches the bar along x and
 * prints it as a percent, so 0.754 shows 75%.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINetworkSyncInfo : MonoBehaviour
{
    public delegate float SyncDelegate(UINetworkSyncInfo info);
    public SyncDelegate onSyncUpdate;
    public INetworkMessage message;
    public Transform syncVisuals;
    public Text syncInfo;
    public Text header;

    private void LateUpdate()
    {
        // onSyncUpdate must be assigned before the first LateUpdate, or Invoke throws.
        var sync = onSyncUpdate.Invoke(this);
        syncVisuals.localScale = new Vector3(sync, 1f, 1f);
        syncInfo.text = string.Format("{0}%", Mathf.RoundToInt(sync * 100f));
    }
}
