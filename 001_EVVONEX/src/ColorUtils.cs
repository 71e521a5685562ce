/*
 * Converts colours between RGB, HSV and the Unity and BF colour types. RGBtoHSV and the HSVA
 * overload of ToColor32 are the two halves of the HSV conversion and work in 0 to 1 units. The
 * remaining methods change the representation only.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using UnityEngine;

/// <summary>Conversions between RGB and HSV colours, all channels 0-1 except Color32's bytes.</summary>
public static class ColorUtils
{
    public static void RGBtoHSV(float r_, float g_, float b_, out float h_, out float s_, out float v_)
    {
        // d is the chroma; zero means a grey, which has no hue.
        float max = Mathf.Max(r_, Mathf.Max(g_, b_)), min = Mathf.Min(r_, Mathf.Min(g_, b_)), d = max - min;
        v_ = max;
        s_ = max > 0f ? d / max : 0f;
        // Hue comes out in 0 to 1, not degrees. E.g. r 1, g 0.5, b 0 gives max 1, d 1 and h = 0.5
        // / 6, about 0.083, which is 30 degrees.
        if (d <= 0f) h_ = 0f;
        else if (max == r_) h_ = ((g_ - b_) / d + (g_ < b_ ? 6f : 0f)) / 6f;
        else if (max == g_) h_ = ((b_ - r_) / d + 2f) / 6f;
        else h_ = ((r_ - g_) / d + 4f) / 6f;
    }

    public static HSVA ToHSVA(Color32 c_)
    {
        return new HSVA(c_);
    }

    public static Color32 ToColor32(HSVA c_)
    {
        // The hue is first wrapped into 0 to 1, so 1.25 acts like 0.25. It is then scaled to one
        // of six sectors, and f is the position within that sector.
        float h = (c_.h - (float)System.Math.Floor(c_.h)) * 6f, f = h - (float)System.Math.Floor(h);
        float p = c_.v * (1f - c_.s), q = c_.v * (1f - c_.s * f), t = c_.v * (1f - c_.s * (1f - f));
        // E.g. h 0.25 gives 1.5, so sector 1 with f 0.5, and the result is (q, v, p) with q = v *
        // (1 - 0.5 * s).
        switch ((int)h % 6)
        {
            case 0: return new Color(c_.v, t, p, c_.a);
            case 1: return new Color(q, c_.v, p, c_.a);
            case 2: return new Color(p, c_.v, t, c_.a);
            case 3: return new Color(p, q, c_.v, c_.a);
            case 4: return new Color(t, p, c_.v, c_.a);
            default: return new Color(c_.v, p, q, c_.a);
        }
    }

    public static Color32 ToColor32(this Color c_)
    {
        // Unity's implicit conversion scales each 0 to 1 channel to a byte.
        return c_;
    }

    public static Color32 ToColor32(this BFColor c_)
    {
        return new Color(c_.r, c_.g, c_.b, c_.a);
    }

    public static Color ToUnityColor(this BFColor c_)
    {
        return new Color(c_.r, c_.g, c_.b, c_.a);
    }

    public static Color ToColor(this Color32 c_)
    {
        return c_;
    }
}
