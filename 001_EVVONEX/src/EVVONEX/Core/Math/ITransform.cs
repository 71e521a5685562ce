/*
 * Read-only position, rotation and scale as vectors, convertible to an FTransform.
 */
namespace EVVONEX.Core.Math{

  public interface ITransform{
    IVector3 Position { get; }
    IVector3 Rotation { get; }
    IVector3 Scale { get; }

    FTransform ToFTransform();
  }
}
