// Stand-in for the DisplayMetricsAndroid helper script (Android display metrics read through JNI):
// here a fixed phone-sized display, 320 dpi and 5.5 inches across.
public static partial class DisplayMetricsAndroid
{
    public static int DensityDPI { get { return 320; } }

    public static float Size { get { return 5.5f; } }
}
