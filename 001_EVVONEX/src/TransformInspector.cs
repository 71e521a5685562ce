using EVVONEX.Core.Math;
using UnityEngine;

/// <summary>A scene transform as a path point: its position, rotation (Euler degrees) and scale, read live.</summary>
public class TransformInspector : ITransform
{
	readonly Transform _transform;

	public TransformInspector(Transform transform_) { _transform = transform_; }

	public IVector3 Position { get { return _transform.position.ToFVector3(); } }
	public IVector3 Rotation { get { return _transform.eulerAngles.ToFVector3(); } }
	public IVector3 Scale { get { return _transform.localScale.ToFVector3(); } }

	public FTransform ToFTransform() { return _transform.ToFTransform(); }
}
