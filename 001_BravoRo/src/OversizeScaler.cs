/*
 * Scales a transform once when oversized indicators are enabled.
 */
using UnityEngine;

public class OversizeScaler : MonoBehaviour {

	public float oversizeScale = 1.0f;

	void Awake()
	{
        transform.localScale *= DeviceDefines.UseOversizedPlayerIndicators() ? oversizeScale : 1.0f;
        Destroy(this);
	}
}
