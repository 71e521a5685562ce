/*
 * Fixed-point three-component vector with addition, subtraction and conversion to FVector3.
 */
namespace EVVONEX.Core.Math{

  public interface IVector3{
    FixedPointNumber x { get; }
    FixedPointNumber y { get; }
    FixedPointNumber z { get; }

    IVector3 Add(IVector3 v);
    IVector3 Sub(IVector3 v);

    FVector3 ToFVector3();
  }
}
