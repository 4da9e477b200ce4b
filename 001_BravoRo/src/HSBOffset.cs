/*
 * Holds integer hue, saturation and brightness offsets and applies them to colors, either in place
 * on an HSBColor or by converting a Color through HSBColor and back. Hue shifts in degrees and
 * wraps around; saturation and brightness shift in percent and clamp.
 */
using UnityEngine;

[System.Serializable]
public class HSBOffset  {
    int m_hueOffset;
    int m_saturationOffset;
    int m_brightnessOffset;
	
    public HSBOffset ()
    {
    }

    public HSBOffset (int hueOffset, int saturationOffset, int brightnessOffset)
    {
        m_hueOffset = hueOffset;
        m_saturationOffset = saturationOffset;
        m_brightnessOffset = brightnessOffset;
    }

    public int HueOffset
    {
        get { return m_hueOffset; }
        set { m_hueOffset = value; }
    }

    public int SaturationOffset
    {
        get { return m_saturationOffset; }
        set { m_saturationOffset = value; }
    }

    public int BrightnessOffset
    {
        get { return m_brightnessOffset; }
        set { m_brightnessOffset = value; }
    }

    public void OffsetHSBColor(ref HSBColor colorToOffset)
    {
        // Goes through HueDegree, so the current hue is floored to whole degrees before the offset
        // is added: 180 plus 200 wraps to 20.
        colorToOffset.HueDegree += m_hueOffset;
        float s = m_saturationOffset / 100f;
        float b = m_brightnessOffset / 100f;
        // Percent offsets become fractions and clamp to the range 0 to 1, so 0.9 plus 20 gives 1.
        colorToOffset.s = Mathf.Clamp01((colorToOffset.s + s));
        colorToOffset.b = Mathf.Clamp01((colorToOffset.b + b));
    }

    public Color OffsetColor(Color colorToOffset)
    {
        HSBColor hsbColor = HSBColor.FromColor(colorToOffset);
        
        OffsetHSBColor(ref hsbColor);
        
        return hsbColor.ToColor();
    }

    public string ToJSON()
    {
        return "{" +
                    string.Format("\"hueOffset\":{0},\"saturationOffset\":{1},\"brightnessOffset\":{2}", HueOffset, SaturationOffset, BrightnessOffset) +
                "}";
    }
}
