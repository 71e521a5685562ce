/*
 * A signed fixed-point number kept in one long whose low 12 bits hold the fraction, so every value
 * is its raw long divided by 4096. CreateRaw is the range gate: the operators, the checked
 * factories and the parsers build their results through it. The instance methods Add, Sub,
 * Multiply, Divide, Negate and Abs() instead write the raw field directly and return a copy.
 * Conversions, comparisons and math helpers build on raw shifts and integer division: Newton's
 * square root, a recursive Power, and sine and arcsine looked up from tables. Values serialize to
 * 4 or 8 bytes depending on magnitude.
 */
using System;
using EVVONEX;
using EVVONEX.Core.BFScript;
using UnityEngine;

namespace EVVONEX.Core.Math {

  /// <summary>
  /// Use where floating point can't be. Careful, can overflow. Valid range is roughly -+549,755,813,887
  /// </summary>
  public struct FixedPointNumber : IComparable, IComparable<FixedPointNumber>, IConvertible, Serialization.IBFSerializableValue {

    /// <summary>
    /// Every raw value is the real value times 2^12 = 4096, so the resolution is 1/4096 (about
    /// 0.000244). OneL and the masks below are written out for 12 bits and must change together
    /// with FractionalBits.
    /// </summary>
    public const int FractionalBits = 12;
    public const long OneL = 4096L;
    public const long FractionalMask = 4095L;
    public const long OneAndFractionalMask = 8191L;

    // -2251799813685247 to 2251799813685247
    public long m_rawValue;

    public long Raw {
      get { return m_rawValue; }
    }
    
    /// <summary>
    /// Each raw value is the named constant times 4096, rounded to a whole raw step: Pi is 12868
    /// because 3.14159 × 4096 ≈ 12867.96. The trig code inherits this rounding.
    /// </summary>
    public static readonly FixedPointNumber NegativeOne = CreateRaw(-OneL);
    public static readonly FixedPointNumber Zero = CreateRaw(0);
    public static readonly FixedPointNumber OneQuarter = CreateRaw(1024);
    public static readonly FixedPointNumber OneHalf = CreateRaw(2048);
    public static readonly FixedPointNumber One = CreateRaw(FractionalMask + 1);
    public static readonly FixedPointNumber Two = CreateRaw((FractionalMask + 1) << 1);
    public static readonly FixedPointNumber OneHundred = CreateRaw(409600);
    public static readonly FixedPointNumber QuarterPi = CreateRaw(3217);
    public static readonly FixedPointNumber HalfPi = CreateRaw(6434);
    public static readonly FixedPointNumber Pi = CreateRaw(12868);
    public static readonly FixedPointNumber ThreeHalvesPi = CreateRaw(19302);
    public static readonly FixedPointNumber TwoPi = CreateRaw(25736);
    public static readonly FixedPointNumber PiOver180 = CreateRaw(71);
    /// <summary>
    /// Raw ±MaxPreshiftLong = ±(2^51 − 1), which is a real value of about ±549,755,813,888.
    /// </summary>
    public static readonly FixedPointNumber MinValue = CreateRaw(-MaxPreshiftLong);
    public static readonly FixedPointNumber MaxValue = CreateRaw(MaxPreshiftLong);
    /// <summary>
    /// Range gate for raw values: anything past ±(2^51 − 1) throws OverflowException, so sums and
    /// differences of in-range operands can never leave the range silently.
    /// </summary>
    public static FixedPointNumber CreateRaw(long rawValue) {
      if (rawValue < -MaxPreshiftLong || rawValue > MaxPreshiftLong) {
        throw new OverflowException();
      }
      FixedPointNumber n;
      n.m_rawValue = rawValue;
      return n;
    }

    /// <summary>
    /// Whole numbers are limited to ±(2^39 − 1) so that the 12-bit shift stays inside the raw
    /// range: (2^39 − 1) × 4096 = 2^51 − 4096. For example, 3 becomes raw 12288.
    /// </summary>
    public static FixedPointNumber Create(long number) {
      if (number > MaxValueToLong || number < MinValueToLong) {
        throw new OverflowException();
      }
      FixedPointNumber n;
      n.m_rawValue = number << FractionalBits;
      return n;
    }

    /// <summary>
    /// Scales by 4096 and rounds. Math.Round's default rounds halves to even, so 1.1 gives 4505.6 →
    /// 4506, and 3/8192 (raw 1.5) gives 2. The raw field is set directly rather than through
    /// CreateRaw.
    /// </summary>
    public static FixedPointNumber Create(double number) {
      number *= One.m_rawValue;
      FixedPointNumber n;
      n.m_rawValue = (long) System.Math.Round(number);
      return n;
    }

    /// <summary>
    /// Same as the double overload, but the scaling multiply is done in float, whose 24-bit
    /// mantissa drops low raw bits of large inputs before rounding.
    /// </summary>
    public static FixedPointNumber Create(float number) {
      number *= One.m_rawValue;
      FixedPointNumber n;
      n.m_rawValue = (long) System.Math.Round(number);
      return n;
    }

    /// <summary>
    /// The string holds the raw long, not the decimal value: "6144" parses to 1.5. Text that is not
    /// a long gives Zero, and an out-of-range long throws from CreateRaw.
    /// </summary>
    public static FixedPointNumber ParseRaw(string val) {
      return long.TryParse(val, out var r) ? CreateRaw(r) : Zero;
    }

    /// <summary>
    /// Splits at the first '.', parses the whole and fraction parts separately, and sums them in
    /// raw units. Trace for "-1.5": sign −1, wholeStr "1" → 4096, fraction "5" → 2048, result raw
    /// −6144. Inputs "." and "-" give Zero and return true. A result past the raw range throws from
    /// CreateRaw instead of returning false.
    /// </summary>
    public static bool TryParse(string val, out FixedPointNumber result) {
      if (string.IsNullOrEmpty(val)) {
        result = Zero;
        return false;
      }
      // The sign is applied once to the combined whole + fraction, so "-1.5" becomes −(1 + 0.5)
      // and not −1 + 0.5.
      var sign = val[0] == '-' ? -1 : 1;
      var offset = (val[0] == '-') ? 1 : 0;
      int index = val.IndexOf(".", StringComparison.Ordinal);
      long whole = 0;
      uint fraction = 0;
      string wholeStr;
      if (index != -1) {
        wholeStr = val.Substring(offset, index - offset);
        int end = val.Length - index - 1;
        // Six digits keep the shifted fraction within uint: 999999 × 4096 = 4,095,995,904 <
        // 4,294,967,295. Any further digits are dropped, not rounded.
        end = (end > 6) ? 6 : end; // cap it at 6 for now.
        string fractionStr = val.Substring(index + 1, end);
        if(fractionStr != string.Empty)
        {
          if (uint.TryParse(fractionStr, out fraction)) {
            // Converts decimal digits into 1/4096 steps, truncating: "5" gives 20480 / 10 = 2048,
            // and "1" gives 4096 / 10 = 409.
            fraction = (fraction << FractionalBits) / (uint) System.Math.Pow(10, end);
          }
          else {
            result = Zero;
            return false;
          }
        }
      }
      else {
        wholeStr = offset > 0 ? val.Substring(offset) : val;
      }

      // Inputs such as ".5" or "-.5" leave wholeStr empty, so whole stays 0 and only the fraction
      // counts.
      if (wholeStr != string.Empty)
      {
        if (long.TryParse(wholeStr, out whole))
        {
          whole <<= FractionalBits;
        }
        else
        {
          result = Zero;
          return false;
        }
      }

      result = CreateRaw(sign * (whole + fraction));
      return true;
    }

    /// <summary>
    /// The arithmetic shift floors toward negative infinity: 1.5 gives 1, but −1.5 (raw −6144)
    /// gives −2. The int cast keeps only the low 32 bits of larger whole parts.
    /// </summary>
    public int ToInt() {
      return (int) (m_rawValue >> FractionalBits);
    }

    public long ToLong()
    {
      return m_rawValue >> FractionalBits;
    }

    /// <summary>
    /// Raw values stay below 2^53, so the division by 4096 is exact in double.
    /// </summary>
    public double ToDouble() {
      return m_rawValue / (double) OneL;
    }

    public float ToFloat() {
      return (float) ToDouble();
    }
    
    public override String ToString()
    {
      return ToDouble().ToString();
    }


    /// <summary>
    /// Rounds the double to precision_ digits, then formats it with a fixed-decimals pattern built
    /// from precision_. Trimming only runs when a '.' is present: "1.50" becomes "1.5" and "2.00"
    /// becomes "2", while "100" is left unchanged.
    /// </summary>
    public String ToString(int precision_, bool trim_ = false)
    {
      String result = HelperExtensions.Fmt(HelperExtensions.Fmt("{{0:F{0}}}", new object[] { precision_ }), new object[] { System.Math.Round(ToDouble(), precision_) });
      if (trim_ && result.Contains(".")) {
        result = result.TrimEnd('0');
        if (HelperExtensions.EndsWith(result, '.')) {
          result = result.Substring(0, result.Length - 1);
        }
      }
      return result;
    }
    
    #region IConvertible Implementation

    /// <summary>
    /// The integral IConvertible conversions floor like ToInt, then cast unchecked, so whole parts
    /// outside the target range wrap: 300 becomes byte 44.
    /// </summary>
    Byte IConvertible.ToByte(IFormatProvider provider) {
      return (byte) (m_rawValue >> FractionalBits);
    }

    Char IConvertible.ToChar(IFormatProvider provider) {
      return (char) (m_rawValue >> FractionalBits);
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider) {
      return Convert.ToDateTime(ToDouble());
    }

    Decimal IConvertible.ToDecimal(IFormatProvider provider) {
      return Convert.ToDecimal(ToDouble());
    }

    Double IConvertible.ToDouble(IFormatProvider provider) {
      return ToDouble();
    }

    Int16 IConvertible.ToInt16(IFormatProvider provider) {
      return (short) (m_rawValue >> FractionalBits);
    }

    Int32 IConvertible.ToInt32(IFormatProvider provider) {
      return (int) (m_rawValue >> FractionalBits);
    }

    Int64 IConvertible.ToInt64(IFormatProvider provider) {
      return m_rawValue >> FractionalBits;
    }

    SByte IConvertible.ToSByte(IFormatProvider provider) {
      return (sbyte) (m_rawValue >> FractionalBits);
    }

    Single IConvertible.ToSingle(IFormatProvider provider) {
      return ToFloat();
    }

    String IConvertible.ToString(IFormatProvider provider) {
      return ToString();
    }

    /// <summary>
    /// Returns the boxed value itself for its own type. Every other target type is reached through
    /// the double value.
    /// </summary>
    object IConvertible.ToType(Type conversionType, IFormatProvider provider) {
      if (conversionType == typeof(FixedPointNumber)) {
        return this;
      }
      return Convert.ChangeType(ToDouble(), conversionType);
    }

    UInt16 IConvertible.ToUInt16(IFormatProvider provider) {
      return (ushort) (m_rawValue >> FractionalBits);
    }

    UInt32 IConvertible.ToUInt32(IFormatProvider provider) {
      return (uint) (m_rawValue >> FractionalBits);
    }

    UInt64 IConvertible.ToUInt64(IFormatProvider provider) {
      return (ulong) (m_rawValue >> FractionalBits);
    }

    /// <summary>
    /// Any nonzero raw value is true, even the smallest step of 1/4096.
    /// </summary>
    Boolean IConvertible.ToBoolean(IFormatProvider provider) {
      return m_rawValue != 0;
    }

    public TypeCode GetTypeCode() {
      return TypeCode.Object;
    }

    #endregion

    #region Equality

    /// <summary>
    /// Compares raw values, which matches Equals and GetHashCode.
    /// </summary>
    public static bool operator ==(FixedPointNumber n1, FixedPointNumber n2) {
      return n1.m_rawValue == n2.m_rawValue;
    }

    /// <summary>
    /// Longs outside ±(2^39 − 1) have no raw form, so they compare unequal. The &amp;&amp;
    /// short-circuits before the shift, so such longs are never shifted.
    /// </summary>
    public static bool operator ==(FixedPointNumber n1, long n2) {
      return n2 >= MinValueToLong && n2 <= MaxValueToLong && n1.m_rawValue == n2 << FractionalBits;
    }

    public static bool operator ==(long n1, FixedPointNumber n2) {
      return n1 >= MinValueToLong && n1 <= MaxValueToLong && n1 << FractionalBits == n2.m_rawValue;
    }

    public static bool operator !=(FixedPointNumber n1, FixedPointNumber n2) {
      return n1.m_rawValue != n2.m_rawValue;
    }

    public static bool operator !=(FixedPointNumber n1, long n2) {
      return n2 < MinValueToLong || n2 > MaxValueToLong || n1.m_rawValue != n2 << FractionalBits;
    }

    public static bool operator !=(long n1, FixedPointNumber n2) {
      return n1 < MinValueToLong || n1 > MaxValueToLong || n1 << FractionalBits != n2.m_rawValue;
    }

    #endregion

    #region Comparison

    public static bool operator >(FixedPointNumber n1, FixedPointNumber n2) {
      return n1.m_rawValue > n2.m_rawValue;
    }

    /// <summary>
    /// A long below the convertible range makes the result true without any shift. Otherwise the
    /// long is shifted into raw units and compared: 1.5 &gt; 1 tests 6144 &gt; 4096. The other
    /// mixed comparisons below follow the same pattern.
    /// </summary>
    public static bool operator >(FixedPointNumber n1, long n2) {
      return n2 < MinValueToLong || (n2 < MaxValueToLong && n1.m_rawValue > n2 << FractionalBits);
    }

    public static bool operator >(long n1, FixedPointNumber n2) {
      return n1 > MaxValueToLong || (n1 > MinValueToLong && n1 << FractionalBits > n2.m_rawValue);
    }

    public static bool operator >=(FixedPointNumber n1, FixedPointNumber n2) {
      return n1.m_rawValue >= n2.m_rawValue;
    }

    public static bool operator >=(FixedPointNumber n1, long n2) {
      return n2 <= MinValueToLong || (n2 <= MaxValueToLong && n1.m_rawValue >= n2 << FractionalBits);
    }

    public static bool operator >=(long n1, FixedPointNumber n2) {
      return n1 >= MaxValueToLong || (n1 >= MinValueToLong && n1 << FractionalBits >= n2.m_rawValue);
    }

    public static bool operator <(FixedPointNumber n1, FixedPointNumber n2) {
      return n1.m_rawValue < n2.m_rawValue;
    }

    public static bool operator <(FixedPointNumber n1, long n2) {
      return n2 > MaxValueToLong || (n2 > MinValueToLong && n1.m_rawValue < n2 << FractionalBits);
    }

    public static bool operator <(long n1, FixedPointNumber n2) {
      return n1 < MinValueToLong || (n1 < MaxValueToLong && n1 << FractionalBits < n2.m_rawValue);
    }

    public static bool operator <=(FixedPointNumber n1, FixedPointNumber n2) {
      return n1.m_rawValue <= n2.m_rawValue;
    }

    public static bool operator <=(FixedPointNumber n1, long n2) {
      return n2 >= MaxValueToLong || (n2 >= MinValueToLong && n1.m_rawValue <= n2 << FractionalBits);
    }

    public static bool operator <=(long n1, FixedPointNumber n2) {
      return n1 <= MinValueToLong || (n1 <= MaxValueToLong && n1 << FractionalBits <= n2.m_rawValue);
    }
    #endregion

    #region Casting

    /// <summary>
    /// Only a boxed FixedPointNumber can be equal here. A boxed long 1 is not equal to One, even
    /// though One == 1L is true.
    /// </summary>
    public override bool Equals(object obj) {
      return (obj is FixedPointNumber) && ((FixedPointNumber) obj).m_rawValue == m_rawValue;
    }
    

    public override int GetHashCode() {
      return m_rawValue.GetHashCode();
    }

    #endregion

    #region Shifting

    /// <summary>
    /// Shifts move raw bits: One &lt;&lt; 1 gives Two, and &gt;&gt; 1 halves with floor, so raw 1
    /// gives 0 and raw −1 stays −1. Both results are range-checked by CreateRaw.
    /// </summary>
    public static FixedPointNumber operator <<(FixedPointNumber n, int amount) {
      return CreateRaw(n.m_rawValue << amount);
    }

    public static FixedPointNumber operator >>(FixedPointNumber n, int amount) {
      return CreateRaw(n.m_rawValue >> amount);
    }

    #endregion

    #region Arithmetic

    /// <summary>
    /// n is a copy, so Negate's write does not reach the caller's variable.
    /// </summary>
    public static FixedPointNumber operator -(FixedPointNumber n) {
      return n.Negate();
    }

    public static FixedPointNumber operator +(FixedPointNumber n1, FixedPointNumber n2) {
        return CreateRaw(n1.m_rawValue + n2.m_rawValue);
    }

    /// <summary>
    /// The long operand is shifted into raw units before the add. The check only bounds it from
    /// above.
    /// </summary>
    public static FixedPointNumber operator +(FixedPointNumber n1, long n2) {
      if (n2 > MaxPreshiftLong)
      {
        throw new OverflowException();
      }
        return CreateRaw(n1.m_rawValue + (n2 << FractionalBits));
    }

    public static FixedPointNumber operator +(long n1, FixedPointNumber n2) {
      if (n1 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw((n1 << FractionalBits) + n2.m_rawValue);
    }

    public static FixedPointNumber operator -(FixedPointNumber n1, FixedPointNumber n2) {
      return CreateRaw(n1.m_rawValue - n2.m_rawValue);
    }

    public static FixedPointNumber operator -(FixedPointNumber n1, long n2) {
      if (n2 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw(n1.m_rawValue - (n2 << FractionalBits));
    }

    public static FixedPointNumber operator -(long n1, FixedPointNumber n2) {
      if (n1 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw((n1 << FractionalBits) - n2.m_rawValue);
    }

    /// <summary>
    /// Multiplies the raw values, then shifts out the extra 12 fractional bits. For 1.5 × 2: 6144 ×
    /// 8192 = 50,331,648, and &gt;&gt; 12 gives 12288, which is 3. The raw product must fit in a
    /// long: two operands of 2^20 (raw 2^32 each) already reach 2^64.
    /// </summary>
    public static FixedPointNumber operator *(FixedPointNumber n1, FixedPointNumber n2) {
      return CreateRaw((n1.m_rawValue * n2.m_rawValue) >> FractionalBits);
    }

    /// <summary>
    /// The shift up and back down cancels, so the result raw is raw × n2. The checked context
    /// throws OverflowException when that product leaves the long range.
    /// </summary>
    public static FixedPointNumber operator *(FixedPointNumber n1, long n2) {
      if (n2 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw(checked(n1.m_rawValue * (n2 << FractionalBits)) >> FractionalBits);
    }

    public static FixedPointNumber operator *(long n1, FixedPointNumber n2) {
      if (n1 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw(checked((n1 << FractionalBits) * n2.m_rawValue) >> FractionalBits);
    }

    /// <summary>
    /// Shifts the dividend up 12 bits so the quotient keeps its fraction: 3 / 2 gives (12288
    /// &lt;&lt; 12) / 8192 = 6144, which is 1.5. Integer division truncates toward zero. A raw 0
    /// divisor throws DivideByZeroException.
    /// </summary>
    public static FixedPointNumber operator /(FixedPointNumber n1, FixedPointNumber n2)
    {
      if (n1.m_rawValue > MaxPreshiftLong)
      {
        throw new OverflowException();
      }
  
      return CreateRaw(( n1.m_rawValue << FractionalBits ) / n2.m_rawValue);
    }

    /// <summary>
    /// Both sides are shifted, so the result raw is n1's raw / n2, truncated: 3 / 2 gives 12288 / 2
    /// = 6144.
    /// </summary>
    public static FixedPointNumber operator /(FixedPointNumber n1, long n2) {
        if (n1.m_rawValue > MaxPreshiftLong)
        {
          throw new OverflowException();
        }
        if (n2 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw((n1.m_rawValue << FractionalBits) / (n2 << FractionalBits));
    }

    /// <summary>
    /// The numerator is shifted by 24 bits: 12 to reach raw units and 12 to keep the fraction. For
    /// 1 / 0.5: 16,777,216 / 2048 = 8192, which is 2. Power uses this overload for reciprocals.
    /// </summary>
    public static FixedPointNumber operator /(long n1, FixedPointNumber n2)
    {
      if (n1 > MaxValueToLong) {
        throw new OverflowException();
      }
      return CreateRaw((( n1 << FractionalBits ) << FractionalBits ) / n2.m_rawValue);
     }
     

    /// <summary>
    /// The remainder keeps the dividend's sign: −1.5 % 1 gives raw −6144 % 4096 = −2048, which is
    /// −0.5.
    /// </summary>
    public static FixedPointNumber operator %(FixedPointNumber n1, FixedPointNumber n2) {
      return CreateRaw(n1.m_rawValue % n2.m_rawValue);
    }

    public static FixedPointNumber operator %(FixedPointNumber n1, long n2) {
      if (n2 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw(n1.m_rawValue % (n2 << FractionalBits));
    }

    public static FixedPointNumber operator %(long n1, FixedPointNumber n2) {
      if (n1 > MaxPreshiftLong) {
        throw new OverflowException();
      }
      return CreateRaw((n1 << FractionalBits) % n2.m_rawValue);
    }

    /// <summary>
    /// These mutators write the raw field without CreateRaw and return a copy. Called on a readonly
    /// field such as One, they act on a defensive copy, so the field itself is unchanged.
    /// </summary>
    public FixedPointNumber Add(FixedPointNumber number) {
      m_rawValue = m_rawValue + number.m_rawValue;
      return this;
    }

    public FixedPointNumber Sub(FixedPointNumber number) {
      m_rawValue = m_rawValue - number.m_rawValue;
      return this;
    }

    public FixedPointNumber Multiply(FixedPointNumber number) {
      m_rawValue = (m_rawValue * number.m_rawValue) >> FractionalBits;
      return this;
    }

    public FixedPointNumber Divide(FixedPointNumber number) {
      m_rawValue = (m_rawValue << FractionalBits) / number.m_rawValue;
      return this;
    }

    public FixedPointNumber Negate()
    {
      m_rawValue = -m_rawValue;
      return this;
    }

    /// <summary>
    /// number is a copy, so Negate only changes the value that is returned.
    /// </summary>
    public static FixedPointNumber Abs(FixedPointNumber number)
    {
      return number.m_rawValue < 0 ? number.Negate() : number;
    }

    public FixedPointNumber Abs()
    {
      if (m_rawValue < 0)
      {
        m_rawValue = -m_rawValue;
      }
      return this;
    }

    /// <summary>
    /// min is tested first, so if min &gt; max, any val below min returns min.
    /// </summary>
    public static FixedPointNumber Clamp(FixedPointNumber val, FixedPointNumber min, FixedPointNumber max)
    {
      return val < min ? min : (val > max ? max : val);
    }

    public static FixedPointNumber Min(FixedPointNumber a, FixedPointNumber b)
    {
      return a > b ? b : a;
    }

    public static FixedPointNumber Max(FixedPointNumber a, FixedPointNumber b)
    {
      return a < b ? b : a;
    }

    public static FixedPointNumber NonNegativeClamp(FixedPointNumber val)
    {
      return Max(Zero, val);
    }

    /// <summary>
    /// The shift floors, so 1.75 gives 1 and −1.5 (raw −6144) gives −2 (raw −8192).
    /// </summary>
    public static FixedPointNumber WholeComponent(FixedPointNumber val)
    {
      val.m_rawValue = (val.m_rawValue >> FractionalBits) << FractionalBits;
      return val;
    }

    /// <summary>
    /// For −1.5, whole is −2 and rem is 0.5, so the result is −2.
    /// </summary>
    public static FixedPointNumber Floor(FixedPointNumber val)
    {
      var whole = WholeComponent(val);
      var rem = val - whole;
      return rem < Zero ? whole - One : whole;
    }

    /// <summary>
    /// For −1.5, whole is −2 and rem is 0.5 &gt; 0, so the result is −1. For 1.25 the result is 2,
    /// and 3 stays 3.
    /// </summary>
    public static FixedPointNumber Ceil(FixedPointNumber val)
    {
      var whole = WholeComponent(val);
      var rem = val - whole;
      return rem > Zero ? whole + One : whole;
    }

    public static int CeilToInt(FixedPointNumber val)
    {
      return Ceil(val).ToInt();
    }

    public static int FloorToInt(FixedPointNumber val)
    {
      return Floor(val).ToInt();
    }

    #region Pow + Sqrt

    /// <summary>
    /// Raw 1 is the smallest step. Newton iteration stops once an update fails to lower the
    /// estimate by at least 1/4096.
    /// </summary>
    private static readonly FixedPointNumber s_sqrtBreakThreshold = CreateRaw(1);

    /// <summary>
    /// Raw 1 is the starting precision. Power doubles it at each fractional level until it reaches
    /// raw 4096.
    /// </summary>
    private static readonly FixedPointNumber s_defaultPowerPrecision = CreateRaw(1);
    
    public FixedPointNumber Sqrt() {
      return Sqrt(this);
    }

    /// <summary>
    /// Newton's method with at most 30 iterations. For 4 (raw 16384), the estimates are 10240,
    /// 8396, 8194 and then 8192. The next step repeats 8192, so the loop stops and returns 2.
    /// </summary>
    public static FixedPointNumber Sqrt(FixedPointNumber number)
    {
      if (number.m_rawValue < 0)
      {
        throw new ArithmeticException("Sqrt called on negative number");
      }
      
      if (number.m_rawValue == 0)
      {
        return (FixedPointNumber) 0;
      }
      
      // The start (x + 1) / 2 is never below √x, so the estimates fall toward the root from above
      // until they stop decreasing.
      var xn = (number + One) >> 1;
      var xn1 = xn;
      for (var i = 0; i < 30; ++i)
      {
        xn = (xn + number / xn) >> 1;
        if (xn1 - xn < s_sqrtBreakThreshold)
        {
          break;
        }
        xn1 = xn;
      }
      if (xn.m_rawValue < 0)
      {
        throw new ArithmeticException("Overflow");
      }
      return xn;
    }

    /// <summary>
    /// Peels off whole powers by multiplying, and handles powers of 10 or more by halving the raw
    /// power and squaring. A fractional rest is handled by doubling the power and taking a square
    /// root. For base 4 and power 2.5: 4 × 4 × Power(4, 0.5), and Power(4, 0.5) = Sqrt(Power(4, 1))
    /// = 2, so the result is 32.
    /// </summary>
    public static FixedPointNumber Power(FixedPointNumber base_, FixedPointNumber power_, FixedPointNumber precision_) {
      if (power_ == 0L) {
        return One;
      }
      if (power_ < 0L) {
        FixedPointNumber num = Power(base_, -power_, precision_);
        // A positive power that comes out as raw 0 would make 1L / num divide by zero, so raw 1 is
        // used instead, giving the largest reciprocal that can be represented.
        if (num == 0L) {
          num = CreateRaw(1L); // rounding at limit of precision
          Debug.LogWarning("FixedPointNumber.Power - precision warning. Ran out of FPN precision while computing negative power.");
        }
        return (1L / num);
      }
      // Power 11 becomes 5.5 squared, and 5.5 is then peeled down by whole steps. Precision is
      // halved along with the power, but never below raw 1.
      if (power_ >= 10L) {
        var halfPower = CreateRaw(power_.m_rawValue >> 1); // calc with half power
        var subPrecision = (precision_.m_rawValue > 1L) ? CreateRaw(precision_.m_rawValue >> 1) : s_defaultPowerPrecision; // adjust precision for recursion
        var tempResult = (Power(base_, halfPower, subPrecision));
        return tempResult*tempResult;
      }
      if (power_ >= 1L) {
        return base_ * Power(base_, power_ - 1L, precision_);
      }
      // precision_ ≥ 1 means a raw value of at least 4096. Starting from raw 1, twelve doublings
      // are needed before any remaining fraction is approximated by a single Sqrt(base_). Until
      // then, power 0.25 becomes Sqrt(Power(base, 0.5)), and so on.
      if (precision_ >= 1L)
      {
        return Sqrt(base_);
      }
      return Sqrt(Power(base_, power_ * 2L, precision_ * 2L)); // cut precision as we go
    }

    public static FixedPointNumber Power(FixedPointNumber base_, FixedPointNumber power_)
    {
      return Power(base_, power_, s_defaultPowerPrecision);
    }
    #endregion

    #region Trig Functions

    /// <summary>
    /// % keeps the dividend's sign, so negative angles are moved up by TwoPi. Raw
    /// -1 becomes 25735 and raw -25735 becomes 1. Positive input lands in [0, 25735].
    /// </summary>
    public static FixedPointNumber WrapToTwoPi(FixedPointNumber radians) {
      radians.m_rawValue = radians.m_rawValue % TwoPi.m_rawValue;
      return radians.m_rawValue < 0 ? CreateRaw(TwoPi.m_rawValue + radians.m_rawValue) : radians;
    }
    #endregion
    #endregion // Other functions

    #region Casting
    /// <summary>
    /// The implicit casts let a FixedPointNumber flow silently into int and long, which floor like
    /// ToInt, and into float and double. The casts into FixedPointNumber are explicit and go
    /// through Create.
    /// </summary>
    public static implicit operator Int32(FixedPointNumber n) {
      return (int) (n.m_rawValue >> FractionalBits);
    }

    public static implicit operator Int64(FixedPointNumber n) {
      return n.m_rawValue >> FractionalBits;
    }

    /// <summary>
    /// Adding 0F makes the division run in float, so raw values above 2^24 lose low bits.
    /// </summary>
    public static implicit operator float(FixedPointNumber n) {
      return (n.m_rawValue + 0F) / (OneL);
    }

    public static implicit operator double(FixedPointNumber n) {
      return (n.m_rawValue + 0D) / (OneL);
    }

    public static explicit operator FixedPointNumber(Int32 n) {
      return Create(n);
    }

    public static explicit operator FixedPointNumber(Int64 n) {
      return Create(n);
    }

    public static explicit operator FixedPointNumber(UInt64 n) {
      return Create((long)n);
    }

    public static explicit operator FixedPointNumber(float n) {
      return Create(n);
    }

    public static explicit operator FixedPointNumber(double n) {
      return Create(n);
    }
    #endregion

    #region Comparable<FD> Members

    /// <summary>
    /// Numeric objects are converted and then compared by raw value. Anything else throws
    /// ArgumentException.
    /// </summary>
    public Int32 CompareTo(object obj) {
      if (obj.IsNumericValue())
      {
        var number = obj.ToFixedPointNumber();
        return m_rawValue.CompareTo(number.m_rawValue);
      }
      throw new ArgumentException("argument is not a FixedPointNumber");
    }

    public Int32 CompareTo(FixedPointNumber number) {
      return m_rawValue.CompareTo(number.m_rawValue);
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Reverses Serialize. Bit 30 of the first int selects the 8-byte form. For raw 2^30: top is
    /// 0x40000000 (not negative), so the flag is cleared, leaving 0, which is shifted up 32 bits,
    /// and the bottom 0x40000000 is added back to give 2^30.
    /// </summary>
    public void Deserialize(System.IO.BinaryReader stream) {
      int top = stream.ReadInt32();
      if ((top & Serialize64BitFlagInt32)>0) {
        uint bottom = stream.ReadUInt32();
        // In a negative value, bit 62 is just sign extension, so top already holds the correct
        // upper half.
        if (top < 0) {
          m_rawValue = (((long)top) << 32) + bottom;
        } else {
          m_rawValue = top ^ Serialize64BitFlagInt32;
          m_rawValue = (m_rawValue << 32) + bottom;
        }
      } else {
        // Restores the bit 30 that Serialize cleared: the int 0xBFFFFFFF (−1073741825) OR 2^30
        // gives −1.
        m_rawValue = top;
        if (m_rawValue < 0 ) {
          m_rawValue = m_rawValue | Serialize64BitFlagInt32;
        }
      }
    }

    public const string ExSerializeRangeError = "Attempting to serialize number out of serialization range for dynamic compression.";
    /// <summary>
    /// Magnitudes below 2^30 raw (real values below 262,144) take 4 bytes, and larger ones take 8.
    /// For example, One writes the single int 4096.
    /// </summary>
    public void Serialize(System.IO.BinaryWriter stream) {
      //Because m_rawValue's low bits are usually zero, we can flip the top
      //bit to indicate whether the value is negative.  But if the 2nd
      //highest bit is set then we skip those steps and store
      //the entire value as a 64 bit int.
      if (m_rawValue >= Serialize64BitFlagInt32 || -m_rawValue >= Serialize64BitFlagInt32) {
        // Values made by CreateRaw stay within ±(2^51 − 1), well inside this 2^62 limit.
        if (m_rawValue >= Serialize64BitFlagLong || -m_rawValue >= Serialize64BitFlagLong) {
          throw new Exception(ExSerializeRangeError);
        }

        //value is large and doesn't have high bits set
        var val = m_rawValue | Serialize64BitFlagLong;
        // For negative raw values, bit 62 is already set by sign extension, so the OR leaves them
        // unchanged. The reader tells the two kinds apart by the sign of upper.
        var upper = (Int32) (val >> 32);
        var lower = (UInt32) (val);
        stream.Write(upper);
        stream.Write(lower);
      } else if (m_rawValue >= 0) {
        //Positive number
        stream.Write((int)m_rawValue);
      } else {
        //Negitive number
        stream.Write((int)(m_rawValue ^ Serialize64BitFlagInt32));
      }
    }
    /// <summary>
    /// 0x7FFFFFFFFFFFF is 2^51 − 1, and 2^51 × 4096 = 2^63, so any raw value allowed here can be
    /// shifted up by 12 bits without leaving the long range.
    /// </summary>
    private const long MaxPreshiftLong = 0x7FFFFFFFFFFFF; // when operating longs, they must be less than this. In which case we can shift them up and stay within the 64 bit range
    private const long MaxDivPreshiftLong = 0x7FFFFFFFFF; // when operating longs, they must be less than this. In which case we can shift them up and stay within the 64 bit range
    /// <summary>
    /// ±(2^39 − 1) are the largest whole numbers whose raw form, (2^39 − 1) × 4096 = 2^51 − 4096,
    /// fits inside MaxPreshiftLong. Create(long) and the long comparisons check against them.
    /// </summary>
    private const long MinValueToLong = -549755813887L;
    private const long MaxValueToLong = 549755813887L;

    /// <summary>
    /// Bit 62 of the long becomes bit 30 of the upper int once the long is split at 32 bits, so the
    /// reader tests the same bit in the first int in both forms.
    /// </summary>
    private const long Serialize64BitFlagLong     = 0x4000000000000000; // bit 62 set
    private const int Serialize64BitFlagInt32    = 0x40000000; // bit 30 set
    #endregion

    #region Trigonometric Functions

    /// <summary>
    /// Reduces the angle to [0, 2π), takes its offset inside the current quarter turn, and maps
    /// that offset onto the table, which is used as raw values. The quadrant then chooses between a
    /// direct or mirrored index and a positive or negative sign. For Pi: remainder 0, index 0,
    /// third branch, result −Sine[0].
    /// </summary>
    public static FixedPointNumber Sin(FixedPointNumber radians) {
      var wrapped = WrapToTwoPi(radians);
      var remainder = wrapped % HalfPi;
      // remainder is at most 6433, so the ratio raw is at most 4095, and (4095 × Length) >> 12
      // stays below Length. The index therefore lies in [0, Length − 1].
      var index = ((remainder/HalfPi) * LookupTable.Sine.Length).ToInt();
      if (wrapped.m_rawValue < HalfPi.m_rawValue) {
        return CreateRaw(LookupTable.Sine[index]);
      } else if (wrapped.m_rawValue < Pi.m_rawValue) {
        return CreateRaw(LookupTable.Sine[LookupTable.Sine.Length - 1 - index]);
      } else if (wrapped.m_rawValue < ThreeHalvesPi.m_rawValue) {
        return CreateRaw(-LookupTable.Sine[index]);
      } else {
        return CreateRaw(-LookupTable.Sine[LookupTable.Sine.Length - 1 - index]);
      }
    }

    /// <summary>
    /// Uses cos(x) = sin(x + π/2).
    /// </summary>
    public static FixedPointNumber Cos(FixedPointNumber radians) {
      return Sin(radians + HalfPi);
    }

    /// <summary>
    /// If the lookup at radians + HalfPi yields raw 0, the division throws DivideByZeroException.
    /// </summary>
    public static FixedPointNumber Tan(FixedPointNumber radians) {
      return Sin(radians)/Sin(radians + HalfPi);
    }

    /// <summary>
    /// Maps [−1, 1] onto the table by flooring x × (Length − 1). Negative indices use asin(−x) =
    /// −asin(x): x = −1 gives i = −(Length − 1), which returns −ArcSine[Length − 1].
    /// </summary>
    public static FixedPointNumber Asin(FixedPointNumber x) {
      if (x < NegativeOne || x > One) {
        throw new ArgumentOutOfRangeException("x");
      }
      var i = (x * (LookupTable.ArcSine.Length - 1)).ToInt();
      return i < 0 ? CreateRaw(-LookupTable.ArcSine[-i]) : CreateRaw(LookupTable.ArcSine[i]);
    }

    /// <summary>
    /// Uses acos(x) = π/2 − asin(x), with HalfPi at raw 6434.
    /// </summary>
    public static FixedPointNumber Acos(FixedPointNumber x)
    {
      return -Asin(x) + HalfPi;
    }

    #endregion // trig
  }

}
