/*
 * Stores a color as hue, saturation, brightness and alpha, each as a fraction from 0 to 1, and
 * converts to and from Unity's Color. FromColor and ToColor do the conversions. The Color
 * constructors and the Modify helpers go through FromColor, and the helpers convert back with
 * ToColor after editing one channel. The degree and percent properties map whole degrees and
 * values from 0 to 100 onto the fractional fields. Lerp blends two colors and takes the shorter
 * way around the hue circle.
 */
using UnityEngine;

[System.Serializable]
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public HSBColor(float h, float s, float b)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = 1f;
	}
	
	/// <summary>
	/// Starts from opaque black, then sets each channel through the setters, so hue wraps into 0 to
	/// 359 and saturation and brightness clamp to 0 to 100.
	/// </summary>
	public HSBColor(int h, int s, int b) : this(0, 0, 0, 1)
	{
        HueDegree = h;
        SaturationPercent = s;
        BrightnessPercent = b;
	}

    public HSBColor(Color color)
	{
        HSBColor temp = FromColor(color);
		this.h = temp.Hue;
        this.s = temp.Saturation;
        this.b = temp.Brightness;
		this.a = temp.Alpha;
	}
	
	public HSBColor(ref HSBColor temp)
	{
		this.h = temp.Hue;
        this.s = temp.Saturation;
        this.b = temp.Brightness;
		this.a = temp.Alpha;
	}

    public HSBColor(Color color, float sLerp, float bLerp)
	{
        HSBColor temp = FromColor(color);
		this.h = temp.Hue;
        this.s = temp.Saturation;
        this.b = temp.Brightness;
		this.a = temp.Alpha;
	}

    public int HueDegree{
        // Floors the result, so a hue of 0.5 reads as 180 and any fractional degree is dropped.
        get { return Mathf.FloorToInt(h * 360); }
        set {
            float newH = value;
            // Negative degrees count back from 360: -30 becomes 30 after Abs and modulo, then 330,
            // so h is about 0.917.
            if (newH < 0)
            {
                newH = Mathf.Abs(newH) % 360;
                newH = (int)(360 - newH);
            }
            else
            {
                // Non-negative input wraps with modulo, so 360 maps back to 0 and 400 to 40.
                newH %= 360;
            }
            h = newH / 360f; 
        }
    }

    public float SaturationPercent{
        get { return s == 1 ? 100 : s * 100; }
        set { 
            float newS = Mathf.Max(0, value);
            newS = Mathf.Min(100, newS);
            s = newS / 100f;
        }
    }

    public float BrightnessPercent{
        get { return b == 1 ? 100 : b * 100; }
        set { 
            float newB = Mathf.Max(0, value);
            newB = Mathf.Min(100, newB);
            b = newB / 100f; 
        }
    }

    public float Hue{
        get { return h; }
        set { h = value;}
    }

    public float Saturation{
        get { return s; }
        set { s = value; }
    }

    public float Brightness{
        get { return b; }
        set { b = value; }
    }

    public float Alpha{
        get { return a; }
        set { a = value; }
    }

   	public Color ToColor() 
    {
        return ToColor(this);
    }

    public override string ToString() {
        return "H:" + h + " S:" + s + " B:" + b;
    }

    /// <summary>
    /// Each Modify helper multiplies one fraction by the factor without clamping; for example, a
    /// saturation factor of 0.5 halves the saturation.
    /// </summary>
    public static Color ModifyHue(Color c, float Hue) 
    {
        HSBColor hsbc = FromColor(c);
        hsbc.h *= Hue;
        return hsbc.ToColor();
    }
    
    public static Color ModifySaturation(Color c, float saturation)
    {
        HSBColor hsbc = FromColor(c);
        hsbc.s *= saturation;
        return hsbc.ToColor();
    }
    
    public static Color ModifyBrightness(Color c, float brightness)
    {
        HSBColor hsbc = FromColor(c);
        hsbc.b *= brightness;
        return hsbc.ToColor();
    }

    public static HSBColor FromColor(Color color)
	{
        // A fully transparent color becomes an all-zero HSB value, and its RGB channels are
        // discarded.
        if (color.a == 0)
        {
            return new HSBColor(0, 0, 0, 0);
        }
        
		HSBColor ret = new HSBColor(0f, 0f, 0f); 
		ret.a = color.a;
        
		float max = color.r;
        float min = color.r;
        
        // Finds the largest and smallest channels; the max comparisons below use the largest
        // channel to pick the hue sector.
        if (color.r > color.g)
        {
            max = color.r;
            min = color.g;
        }
        else
        {
            max = color.g;
            min = color.r;
        }
        
        if (color.b > max)
        {
            max = color.b;
        }
        else if (color.b < min)
        {
            min = color.b;
        }
        
		// Brightness is the largest channel and saturation is the spread relative to it; black
		// gets zero saturation so there is no division by zero.
		float dif = max - min;
        
        ret.b = max;
        
        if (max == 0)
        {
            ret.s = 0;
        }
        else
        {
            ret.s = dif / max;
        }
        
        float h;
        
        // Here h is a degrees-per-unit scale; a grey with zero spread gets 0, so each hue term
        // below reduces to its sector base.
        if (dif == 0)
        {
            h = 0;
        }
        else
        {
            h = 60 / dif;
        }
        
        // Example: (1, 0.5, 0) has max 1, min 0 and scale 60, and takes the red branch with green
        // above blue, so hue = 60*0.5/360, about 0.083 (30 degrees).
        if (max == color.r)
        {
            // When red is the largest channel and blue exceeds green, the angle is negative, so
            // 360 is added to keep the hue between 0 and 1.
            if (color.g < color.b)
            {
                ret.h = (360 + h * (color.g - color.b)) / 360;
            }
            else
            {
                ret.h = (h * (color.g - color.b)) / 360;
            }
        }
        else if (max == color.g)
        {
            ret.h = (120 + h * (color.b - color.r)) / 360;
        }
        else if (max == color.b)
        {
            ret.h = (240 + h * (color.r - color.g)) / 360;
        }
        else
        {
            ret.h = 0;
        }
        
        return ret;
    }
        
    public static Color ToColor(HSBColor hsb)
    {
        // v is the largest channel and p the smallest, both as integers from 0 to 255; difference
        // is their spread as a fraction.
        int v = (int)Mathf.Round(hsb.b*255);
        int p = (int)Mathf.Round((1 - hsb.s) * (hsb.b / 1) * 255);
        float difference = (v-p)/255f;
        int q, t;
        
        // Each branch covers one sixth of the hue circle, fixes which channels are largest and
        // smallest, and ramps the third linearly; 1530 is 6 times 255 and rescales the offset
        // within the sixth. For h 0.1, s 1, b 1: v 255, p 0, q = 0.1*1530 = 153, giving (1, 0.6,
        // 0).
        if (hsb.h >= 0 && hsb.h <= (float)1/6)
        {
            q = Mathf.RoundToInt(((hsb.h - ((float)0 / 6)) * difference) * 1530 + p);
            return new Color((float)v / 255, (float)q / 255, (float)p / 255,hsb.a);
        }

        if (hsb.h <= (float)2/6)
        {
            t = Mathf.RoundToInt(-((hsb.h - ((float)1 / 6)) * difference) * 1530 + v);
            return new Color((float)t / 255, (float)v / 255, (float)p / 255, hsb.a);
        }

        if (hsb.h <= (float)3/6)
        {
            q = Mathf.RoundToInt(((hsb.h - ((float)2 / 6)) * difference) * 1530 + p);
            return new Color((float)p / 255, (float)v / 255, (float)q / 255, hsb.a);
        }

        if (hsb.h <= (float)4/6)
        {
            t = Mathf.RoundToInt(-((hsb.h - ((float)3 / 6)) * difference) * 1530 + v);
            return new Color((float)p / 255, (float)t / 255, (float)v / 255, hsb.a);
        }

        if (hsb.h <= (float)5/6)
        {
            q = Mathf.RoundToInt(((hsb.h - ((float)4 / 6)) * difference) * 1530 + p);
            return new Color((float)q / 255, (float)p / 255, (float)v / 255, hsb.a);
        }

        if (hsb.h <= (float)6/6)
        {
            t = Mathf.RoundToInt(-((hsb.h - ((float)5 / 6)) * difference) * 1530 + v);
            return new Color((float)v / 255, (float)p / 255, (float)t / 255, hsb.a);
        }

        // A hue above 1 falls through every branch and gives transparent black.
        return new Color(0,0,0,0);
    }
    
    /// <summary>
    /// Wraps t once toward 0 to 1, then returns a piecewise value: it rises from p to q over the
    /// first sixth, stays at q until one half, falls back to p by two thirds, and stays at p after
    /// that.
    /// </summary>
    public static float hue2rgb(float p, float q, float t)
    {
        if (t < 0) t += 1;
        if (t > 1) t -= 1;
        if (t < (float)1/6) return p + (q - p) * 6 * t;
        if (t < (float)3/6) return q;
        if (t < (float)4/6) return p + (q - p) * ((float)4/6 - t) * 6;
        return p;
    }


    // loop thru hue
    public static HSBColor Lerp(HSBColor from, HSBColor to, float t) 
	{
        float h,s;
        // A black endpoint carries no usable hue or saturation, so both are taken from the other
        // endpoint instead of being blended.
        if (from.b == 0)
        {
            h = to.h;
            s = to.s;
        }
        else if (to.b == 0)
        {
            h = from.h;
            s = from.s;
        }
        else
        {
            // A grey endpoint has no meaningful hue, so the other endpoint's hue is kept while
            // saturation still blends.
            if (from.s == 0)
            {
                h = to.h;
            }
            else if (to.s == 0)
            {
                h = from.h;
            }
            else
            {
                // LerpAngle takes the shorter way around in degrees; from 350 to 10 at t 0.5 gives
                // 360, which becomes h 1, and ToColor still renders that as red.
                float angle = Mathf.LerpAngle(from.h*360,to.h*360,t);
                while (angle < 0f) angle += 360f;
                while (angle > 360) angle -= 360f;

                h = angle/360;
            }

            s = Mathf.Lerp(from.s,to.s,t);
        }
        
        // Brightness and alpha are always interpolated linearly, whichever branch chose hue and
        // saturation.
        return new HSBColor(h,s,Mathf.Lerp(from.b,to.b,t),Mathf.Lerp(from.a,to.a,t));
	}
}
