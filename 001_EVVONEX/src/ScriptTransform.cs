using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/// <summary>A script-bound transform: position, rotation (Euler degrees) and scale, each bindable; a change to one is a change of the whole.</summary>
public class ScriptTransform : GetterSetter<FTransform>
{
	public readonly ScriptVector3 Position = new ScriptVector3(FVector3.Zero);
	public readonly ScriptVector3 Rotation = new ScriptVector3(FVector3.Zero);
	public readonly ScriptVector3 Scale = new ScriptVector3(FVector3.One);

	public ScriptTransform() : base(null, null)
	{
		Position.OnChange += OnChange;
		Rotation.OnChange += OnChange;
		Scale.OnChange += OnChange;
	}

	public override FTransform Get() { return new FTransform(Position.Get(), Rotation.Get(), Scale.Get()); }

	public override void Set(FTransform value_)
	{
		Position.Set(value_.Position);
		Rotation.Set(value_.Rotation);
		Scale.Set(value_.Scale);
	}
}
