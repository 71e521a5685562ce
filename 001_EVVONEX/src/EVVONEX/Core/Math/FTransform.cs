namespace EVVONEX.Core.Math {

  /// <summary>
  /// Position, rotation (as a three-part vector) and scale, as fields so that a stored
  /// transform's parts can be set in place.
  /// </summary>
  public struct FTransform : ITransform {
    public FVector3 Position;
    public FVector3 Rotation;
    public FVector3 Scale;

    /// <summary>
    /// No rotation and unit scale.
    /// </summary>
    public FTransform(FVector3 position_) : this(position_, FVector3.Zero, FVector3.One) {
    }

    public FTransform(FVector3 position_, FVector3 rotation_, FVector3 scale_) {
      Position = position_;
      Rotation = rotation_;
      Scale = scale_;
    }

    IVector3 ITransform.Position { get { return Position; } }
    IVector3 ITransform.Rotation { get { return Rotation; } }
    IVector3 ITransform.Scale { get { return Scale; } }

    public FTransform ToFTransform() {
      return this;
    }

    /// <summary>
    /// Sets the transform's world position, Euler rotation and local scale.
    /// </summary>
    public void Apply(UnityEngine.Transform transform_) {
      transform_.position = Position.ToVector3();
      transform_.eulerAngles = Rotation.ToVector3();
      transform_.localScale = Scale.ToVector3();
    }
  }
}
