/*
 * Holds a colour as hue, saturation, value and alpha floats. The Color32 constructor scales each
 * byte to 0–1 before converting, so an alpha of 255 becomes 1.0.
 */
using UnityEngine;

public struct HSVA
{
    public float h;
    public float s;
    public float v;
    public float a;

    public HSVA(float h_, float s_, float v_, float a_)
    {
        this.h = h_;
        this.s = s_;
        this.v = v_;
        this.a = a_;
    }

    public HSVA(Color32 c_)
    {
        this.a = c_.a / 255.0f;
        ColorUtils.RGBtoHSV(c_.r / 255.0f, c_.g / 255.0f, c_.b / 255.0f, out this.h, out this.s, out this.v);
    }
}
