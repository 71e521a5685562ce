/*
 * Extension methods that return a copy of a Color32 with one channel replaced. R, G, B and A are
 * set directly from a 0–1 fraction. H, S and V instead convert to HSVA through ColorUtils, change
 * that component, and convert back.
 */
using UnityEngine;

public static class Color32Extensions
{
    public static Color32 WithR(this Color32 c_, float f_)
    {
        // The float-to-byte cast truncates rather than rounds, so 0.5 gives 127.5, which is stored
        // as 127.
        c_.r = (byte)(f_ * 255);
        return c_;
    }

    public static Color32 WithG(this Color32 c_, float f_)
    {
        c_.g = (byte)(f_ * 255);
        return c_;
    }

    public static Color32 WithB(this Color32 c_, float f_)
    {
        c_.b = (byte)(f_ * 255);
        return c_;
    }

    public static Color32 WithH(this Color32 c_, float f_)
    {
        return ColorUtils.ToColor32(ColorUtils.ToHSVA(c_).WithH(f_));
    }

    public static Color32 WithS(this Color32 c_, float f_)
    {
        return ColorUtils.ToColor32(ColorUtils.ToHSVA(c_).WithS(f_));
    }

    public static Color32 WithV(this Color32 c_, float f_)
    {
        return ColorUtils.ToColor32(ColorUtils.ToHSVA(c_).WithV(f_));
    }

    public static Color32 WithA(this Color32 c_, float f_)
    {
        c_.a = (byte)(f_ * 255);
        return c_;
    }
}
