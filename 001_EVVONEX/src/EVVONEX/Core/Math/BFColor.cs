/*
 * Holds an RGBA colour as four fixed-point channels and converts between RGB and HSV with
 * fixed-point arithmetic. ToHex turns a colour into an eight-digit hex string. Serialize and
 * Deserialize write and read the channels in the same r, g, b, a order.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core {

  /// <summary>
  /// RGBA colour with fixed-point channels in [0, 1]; it travels through the serializer as four
  /// FixedPointNumbers. HSV helpers use h, s and v in [0, 1] as well.
  /// </summary>
  public struct BFColor : IBFSerializableValue {
    public FixedPointNumber r;
    public FixedPointNumber g;
    public FixedPointNumber b;
    public FixedPointNumber a;

    public static readonly BFColor black = new BFColor(FixedPointNumber.Zero, FixedPointNumber.Zero, FixedPointNumber.Zero, FixedPointNumber.One);
    public static readonly BFColor gray = new BFColor(FixedPointNumber.OneHalf, FixedPointNumber.OneHalf, FixedPointNumber.OneHalf, FixedPointNumber.One);

    public BFColor(FixedPointNumber r_, FixedPointNumber g_, FixedPointNumber b_, FixedPointNumber a_) {
      r = r_;
      g = g_;
      b = b_;
      a = a_;
    }

    public static void RGBtoHSV(BFColor c, out FixedPointNumber h, out FixedPointNumber s, out FixedPointNumber v) {
      RGBtoHSV(c.r, c.g, c.b, out h, out s, out v);
    }

    public static void RGBtoHSV(FixedPointNumber r, FixedPointNumber g, FixedPointNumber b, out FixedPointNumber h, out FixedPointNumber s, out FixedPointNumber v) {
      var max = FixedPointNumber.Max(r, FixedPointNumber.Max(g, b));
      var delta = max - FixedPointNumber.Min(r, FixedPointNumber.Min(g, b));
      v = max;
      // Black has max zero, so saturation is set to zero instead of dividing by zero.
      s = max == FixedPointNumber.Zero ? FixedPointNumber.Zero : delta / max;
      // Greys have delta zero and get hue zero, which also keeps the divisions below off a zero
      // delta.
      if (delta == FixedPointNumber.Zero) {
        h = FixedPointNumber.Zero;
        return;
      }
      // The hue sector comes from the largest channel. For example, r=1, g=0.5, b=0 gives
      // (0.5-0)/1 = 0.5, which becomes 0.5/6 = 1/12 after the division below.
      if (max == r) {
        h = (g - b) / delta;
      } else if (max == g) {
        h = (b - r) / delta + 2L;
      } else {
        h = (r - g) / delta + 4L;
      }
      h = h / 6L;
      // Red with more blue than green gives a negative hue: r=1, g=0, b=0.5 yields -0.5/6 = -1/12,
      // wrapped to 11/12.
      if (h < FixedPointNumber.Zero) {
        h = h + 1L;
      }
    }

    public static void HSVtoRGB(FixedPointNumber h, FixedPointNumber s, FixedPointNumber v, out FixedPointNumber r, out FixedPointNumber g, out FixedPointNumber b) {
      if (s == FixedPointNumber.Zero) {
        // Zero saturation is grey, so hue plays no part.
        r = g = b = v;
        return;
      }
      // Only the fractional part of h is used, so 1.25 acts as 0.25. For example, h=0.5, s=1, v=1
      // gives h6=3, f=0, p=0, q=1, t=0, and case 3 yields cyan (0, 1, 1).
      var h6 = (h - FixedPointNumber.Floor(h)) * 6L;
      var i = h6.ToInt();
      var f = h6 - i;
      var p = v * (FixedPointNumber.One - s);
      var q = v * (FixedPointNumber.One - s * f);
      var t = v * (FixedPointNumber.One - s * (FixedPointNumber.One - f));
      switch (i) {
        case 0: r = v; g = t; b = p; break;
        case 1: r = q; g = v; b = p; break;
        case 2: r = p; g = v; b = t; break;
        case 3: r = p; g = q; b = v; break;
        case 4: r = t; g = p; b = v; break;
        default: r = v; g = p; b = q; break;
      }
    }

    /// <summary>
    /// "RRGGBBAA", each channel clamped to [0, 1] and scaled to 0-255.
    /// </summary>
    public static string ToHex(BFColor c) {
      return Byte(c.r) + Byte(c.g) + Byte(c.b) + Byte(c.a);
    }

    static string Byte(FixedPointNumber n) {
      // Clamping pins out-of-range channels to 00 or FF. A channel of 0.5 becomes 127.5, which
      // Math.Round takes to the even value 128 ("80"), so gray prints as "808080FF".
      return ((int) System.Math.Round(FixedPointNumber.Clamp(n, FixedPointNumber.Zero, FixedPointNumber.One).ToDouble() * 255)).ToString("X2");
    }

    public static bool operator ==(BFColor c1, BFColor c2) {
      return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
    }

    public static bool operator !=(BFColor c1, BFColor c2) {
      return !(c1 == c2);
    }

    public override bool Equals(object obj) {
      return obj is BFColor && (BFColor) obj == this;
    }

    public override int GetHashCode() {
      // Built from the same channel hashes that == compares, so equal colours always hash equally.
      return r.GetHashCode() ^ (g.GetHashCode() << 6) ^ (b.GetHashCode() << 12) ^ (a.GetHashCode() << 18);
    }

    public void Serialize(BinaryWriter stream) {
      r.Serialize(stream);
      g.Serialize(stream);
      b.Serialize(stream);
      a.Serialize(stream);
    }

    /// <summary>
    /// Reads in the order Serialize writes; changing either order breaks stored colours.
    /// </summary>
    public void Deserialize(BinaryReader stream) {
      r.Deserialize(stream);
      g.Deserialize(stream);
      b.Deserialize(stream);
      a.Deserialize(stream);
    }
  }
}
