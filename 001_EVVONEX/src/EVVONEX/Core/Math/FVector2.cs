/*
 * Holds a 2D vector of fixed-point numbers with static length and normalisation helpers. It is
 * written to and read from binary streams as x then y.
 */
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Math {

  /// <summary>
  /// Fixed-point 2D vector; it travels through the serializer as two FixedPointNumbers.
  /// </summary>
  public struct FVector2 : IBFSerializableValue {
    public FixedPointNumber x;
    public FixedPointNumber y;

    public FVector2(FixedPointNumber x_, FixedPointNumber y_) {
      x = x_;
      y = y_;
    }

    public static FixedPointNumber SqrMagnitude(FVector2 v) {
      return v.x * v.x + v.y * v.y;
    }

    public static FixedPointNumber Magnitude(FVector2 v) {
      // Takes the fixed-point square root of x*x + y*y, so (3, 4) gives 5.
      return FixedPointNumber.Sqrt(SqrMagnitude(v));
    }

    /// <summary>
    /// The zero vector stays zero.
    /// </summary>
    public static FVector2 Normalized(FVector2 v) {
      var m = Magnitude(v);
      // A zero magnitude returns the input itself instead of dividing by zero.
      return m == FixedPointNumber.Zero ? v : new FVector2(v.x / m, v.y / m);
    }

    public override string ToString() {
      return "(" + x + ", " + y + ")";
    }

    public void Serialize(BinaryWriter stream) {
      x.Serialize(stream);
      y.Serialize(stream);
    }

    /// <summary>
    /// Must read in the order Serialize writes.
    /// </summary>
    public void Deserialize(BinaryReader stream) {
      x.Deserialize(stream);
      y.Deserialize(stream);
    }
  }
}
