namespace EVVONEX.Core.Math {

  /// <summary>
  /// Raw fixed-point tables (scale 4096) for FixedPointNumber's trig. Sine holds one quarter wave:
  /// entry i is sin(i/4096 * pi/2), indexed by the raw ratio remainder/HalfPi. ArcSine holds
  /// asin(i/4096) for i in 0..4096, indexed by raw x.
  /// </summary>
  public static class LookupTable {
    public static readonly long[] Sine = Build(4096, i => System.Math.Sin(i * System.Math.PI / 8192));
    public static readonly long[] ArcSine = Build(4097, i => System.Math.Asin(i / 4096.0));

    static long[] Build(int length, System.Func<int, double> f) {
      var table = new long[length];
      for (int i = 0; i < length; ++i) {
        table[i] = (long) System.Math.Round(f(i) * FixedPointNumber.OneL);
      }
      return table;
    }
  }
}
