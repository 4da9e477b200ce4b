/*
 * Picks asset and indicator sizes from screen pixels, Android density and display size.
 */
using UnityEngine;

public class DeviceDefines
{
	public static bool Use2xUIAssets()
	{
		return Screen.width >= 2048 && Screen.height >= 1536;
	}

	public static bool Use2xGameAssets()
	{
		return DisplayMetricsAndroid.DensityDPI >= 240 && Screen.width >= 1536 && Screen.height >= 1080;
	}

	public static bool UseOversizedPlayerIndicators()
	{
		return DisplayMetricsAndroid.Size < 7.5f;
	}
}
