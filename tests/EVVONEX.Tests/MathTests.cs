/*
 * Checks FixedPointNumber parsing, arithmetic and table-based trigonometry against known values.
 */
using EVVONEX.Core.Math;
using Xunit;

namespace EVVONEX.Tests
{
  public class MathTests
  {
    [Fact]
    public void FixedPointArithmeticAndParsing()
    {
      FixedPointNumber n;
      Assert.True(FixedPointNumber.TryParse("-1.5", out n));
      // -1.5 gives raw -6144, so one unit is 4096 raw, or twelve fractional bits: -1.5 × 4096 =
      // -6144.
      Assert.Equal(-6144L, n.Raw);
      Assert.True(FixedPointNumber.TryParse("3.25", out n));
      // 3.25 × 2 = 6.5 and 3 / 2 = 1.5 come out exact, since both results are multiples of 1/4096.
      Assert.Equal(6.5, (double)(n * FixedPointNumber.Two));
      Assert.Equal(1.5, (double)((FixedPointNumber)3 / FixedPointNumber.Two));
      Assert.False(FixedPointNumber.TryParse("1.x", out n));
      Assert.Equal(2L, (long)FixedPointNumber.Sqrt((FixedPointNumber)4));
    }

    [Fact]
    public void TrigUsesTheLookupTables()
    {
      Assert.Equal(FixedPointNumber.One, FixedPointNumber.Sin(FixedPointNumber.HalfPi));
      Assert.Equal(FixedPointNumber.NegativeOne, FixedPointNumber.Sin(FixedPointNumber.ThreeHalvesPi));
      Assert.Equal(FixedPointNumber.Zero, FixedPointNumber.Sin(FixedPointNumber.Pi));
      Assert.Equal(FixedPointNumber.One, FixedPointNumber.Cos(FixedPointNumber.Zero));
      // Away from the quarter turns, the table values agree with System.Math only to two decimal
      // places. Sin is odd, so Sin(-1) is -Sin(1).
      Assert.Equal(System.Math.Sin(1.0), FixedPointNumber.Sin((FixedPointNumber)1).ToDouble(), 2);
      Assert.Equal(-System.Math.Sin(1.0), FixedPointNumber.Sin((FixedPointNumber)(-1)).ToDouble(), 2);
      Assert.Equal(FixedPointNumber.HalfPi, FixedPointNumber.Asin(FixedPointNumber.One));
      Assert.Equal(-System.Math.PI / 6, FixedPointNumber.Asin(-FixedPointNumber.OneHalf).ToDouble(), 3);
    }
  }
}
