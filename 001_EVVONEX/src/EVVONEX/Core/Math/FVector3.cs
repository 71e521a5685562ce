/*
 * Holds a 3D vector of fixed-point numbers with arithmetic, equality and length helpers, and is
 * the concrete type behind IVector3. IVector3 arguments are turned into FVector3 through
 * ToFVector3 before any arithmetic. Binary serialization writes x, y, z in a fixed order.
 */
using System.IO;
using EVVONEX.Core.Serialization;
using UnityEngine;

namespace EVVONEX.Core.Math {

  /// <summary>
  /// Fixed-point 3D vector. Components are fields so that members of a stored vector can be set
  /// in place; it travels through the serializer as three FixedPointNumbers.
  /// </summary>
  public struct FVector3 : IVector3, IBFSerializableValue {
    public FixedPointNumber x;
    public FixedPointNumber y;
    public FixedPointNumber z;

    public static readonly FVector3 Zero = new FVector3(FixedPointNumber.Zero, FixedPointNumber.Zero, FixedPointNumber.Zero);
    public static readonly FVector3 One = new FVector3(FixedPointNumber.One, FixedPointNumber.One, FixedPointNumber.One);
    public static readonly FVector3 UnitX = new FVector3(FixedPointNumber.One, FixedPointNumber.Zero, FixedPointNumber.Zero);

    public FVector3(FixedPointNumber x_, FixedPointNumber y_, FixedPointNumber z_) {
      x = x_;
      y = y_;
      z = z_;
    }

    FixedPointNumber IVector3.x { get { return x; } }
    FixedPointNumber IVector3.y { get { return y; } }
    FixedPointNumber IVector3.z { get { return z; } }

    /// <summary>
    /// The result comes back as IVector3, so the struct is boxed. Any IVector3 implementation works
    /// as the argument because it is first converted with ToFVector3.
    /// </summary>
    public IVector3 Add(IVector3 v) {
      return this + v.ToFVector3();
    }

    public IVector3 Sub(IVector3 v) {
      return this - v.ToFVector3();
    }

    public FVector3 ToFVector3() {
      return this;
    }

    public Vector3 ToVector3() {
      // Converts each component to float, so the result loses fixed-point precision.
      return new Vector3(x.ToFloat(), y.ToFloat(), z.ToFloat());
    }

    public FixedPointNumber SqrMagnitude() {
      return x * x + y * y + z * z;
    }

    public FixedPointNumber Magnitude() {
      // (1, 2, 2) has square magnitude 9 and magnitude 3.
      return FixedPointNumber.Sqrt(SqrMagnitude());
    }

    /// <summary>
    /// The zero vector stays zero.
    /// </summary>
    public static FVector3 Normalized(FVector3 v) {
      var m = v.Magnitude();
      // Zero length returns Zero instead of dividing by zero. (0, 3, 4) has magnitude 5 and
      // normalises to (0, 0.6, 0.8).
      return m == FixedPointNumber.Zero ? Zero : new FVector3(v.x / m, v.y / m, v.z / m);
    }

    public static FVector3 operator +(FVector3 a, FVector3 b) {
      return new FVector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static FVector3 operator -(FVector3 a, FVector3 b) {
      return new FVector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static FVector3 operator *(FVector3 v, FixedPointNumber n) {
      return new FVector3(v.x * n, v.y * n, v.z * n);
    }

    public static bool operator ==(FVector3 a, FVector3 b) {
      // Exact component comparison, with no tolerance.
      return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(FVector3 a, FVector3 b) {
      return !(a == b);
    }

    public override bool Equals(object obj) {
      return obj is FVector3 && (FVector3) obj == this;
    }

    public override int GetHashCode() {
      // The shifts make swapped components such as (1, 2, 0) and (2, 1, 0) usually hash
      // differently, while equal vectors always hash equally.
      return x.GetHashCode() ^ (y.GetHashCode() << 7) ^ (z.GetHashCode() << 14);
    }

    public override string ToString() {
      return "(" + x + ", " + y + ", " + z + ")";
    }

    public void Serialize(BinaryWriter stream) {
      x.Serialize(stream);
      y.Serialize(stream);
      z.Serialize(stream);
    }

    /// <summary>
    /// Reads x, y, z in the order Serialize writes them.
    /// </summary>
    public void Deserialize(BinaryReader stream) {
      x.Deserialize(stream);
      y.Deserialize(stream);
      z.Deserialize(stream);
    }
  }
}
