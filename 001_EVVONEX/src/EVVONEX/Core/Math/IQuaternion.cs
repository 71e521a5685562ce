/*
 * Read-only quaternion with fixed-point x, y, z and w components, convertible to the concrete
 * FQuaternion.
 */
using EVVONEX.Core.Math;

namespace EVVONEX.Core.Math{

  public interface IQuaternion{
    FixedPointNumber x { get; }
    FixedPointNumber y { get; }
    FixedPointNumber z { get; }
    FixedPointNumber w { get; }

    FQuaternion ToFQuaternion();
  }
}
