/*
 * Stores a quaternion as four public fixed-point fields and exposes them read-only through
 * IQuaternion.
 */
namespace EVVONEX.Core.Math {

  /// <summary>
  /// Fixed-point quaternion, the concrete type behind IQuaternion.
  /// </summary>
  public struct FQuaternion : IQuaternion {
    public FixedPointNumber x;
    public FixedPointNumber y;
    public FixedPointNumber z;
    public FixedPointNumber w;

    public FQuaternion(FixedPointNumber x_, FixedPointNumber y_, FixedPointNumber z_, FixedPointNumber w_) {
      x = x_;
      y = y_;
      z = z_;
      w = w_;
    }

    /// <summary>
    /// Explicit implementations let the interface getters share names with the public fields.
    /// </summary>
    FixedPointNumber IQuaternion.x { get { return x; } }
    FixedPointNumber IQuaternion.y { get { return y; } }
    FixedPointNumber IQuaternion.z { get { return z; } }
    FixedPointNumber IQuaternion.w { get { return w; } }

    /// <summary>
    /// Returns a copy, since the struct is passed by value.
    /// </summary>
    public FQuaternion ToFQuaternion() {
      return this;
    }
  }
}
