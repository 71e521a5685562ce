/*
 * HSVA counterparts of the Color32 setters. H, S, V and A are assigned as given, with no clamping.
 * R, G and B convert to Color32, set the byte channel, and convert back.
 */
using UnityEngine;

public static class HSVAExtensions
{
    public static HSVA WithH(this HSVA c_, float f_)
    {
        c_.h = f_;
        return c_;
    }

    public static HSVA WithS(this HSVA c_, float f_)
    {
        c_.s = f_;
        return c_;
    }

    public static HSVA WithV(this HSVA c_, float f_)
    {
        c_.v = f_;
        return c_;
    }

    public static HSVA WithR(this HSVA c_, float f_)
    {
        // Goes through Color32.WithR, so f_ is scaled by 255 and truncated before the conversion
        // back to HSVA.
        return ColorUtils.ToHSVA(ColorUtils.ToColor32(c_).WithR(f_));
    }

    public static HSVA WithG(this HSVA c_, float f_)
    {
        return ColorUtils.ToHSVA(ColorUtils.ToColor32(c_).WithG(f_));
    }

    public static HSVA WithB(this HSVA c_, float f_)
    {
        return ColorUtils.ToHSVA(ColorUtils.ToColor32(c_).WithB(f_));
    }

    public static HSVA WithA(this HSVA c_, float f_)
    {
        c_.a = f_;
        return c_;
    }
}
