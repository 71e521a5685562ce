using UnityEngine;

namespace EVVONEX.Core.Math {

  /// <summary>
  /// From Unity's float types to the fixed-point ones (FVector3.ToVector3 and FTransform.Apply go
  /// the other way). Rotations travel as Euler angles in degrees.
  /// </summary>
  public static class UnityConversions {
    public static FVector3 ToFVector3(this Vector3 v) {
      return new FVector3((FixedPointNumber) v.x, (FixedPointNumber) v.y, (FixedPointNumber) v.z);
    }

    public static FTransform ToFTransform(this Transform t) {
      return new FTransform(t.position.ToFVector3(), t.eulerAngles.ToFVector3(), t.localScale.ToFVector3());
    }

    public static BFColor ToBFColor(this Color c) {
      return new BFColor((FixedPointNumber) c.r, (FixedPointNumber) c.g, (FixedPointNumber) c.b, (FixedPointNumber) c.a);
    }
  }
}
