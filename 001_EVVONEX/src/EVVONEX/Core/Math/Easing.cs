namespace EVVONEX.Core.Math.Easing {

  /// <summary>
  /// Easing curves over t in [0, 1], each mapping 0 to 0 and 1 to 1.
  /// </summary>
  public static class Ease {
    public static class Quadratic {
      public static double Out(double t) {
        return t * (2 - t);
      }

      public static double InOut(double t) {
        return t < 0.5 ? 2 * t * t : -1 + (4 - 2 * t) * t;
      }
    }
  }
}
