using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/// <summary>A script-bound vector: its value and each of x, y, z can be bound to; a change to one is a change of the whole.</summary>
public class ScriptVector3 : GetterSetter<FVector3>
{
	FVector3 _value;

	public readonly GetterSetter<FixedPointNumber> x, y, z;

	public ScriptVector3() : this(FVector3.Zero) { }

	public ScriptVector3(FVector3 value_, string scope_ = null) : base(null, null, scope_)
	{
		_value = value_;
		x = Part(() => _value.x, v => _value.x = v);
		y = Part(() => _value.y, v => _value.y = v);
		z = Part(() => _value.z, v => _value.z = v);
	}

	GetterSetter<FixedPointNumber> Part(System.Func<FixedPointNumber> get_, System.Action<FixedPointNumber> set_)
	{
		var part = new GetterSetter<FixedPointNumber>(get_, set_);
		part.OnChange += OnChange;
		return part;
	}

	public override FVector3 Get() { return _value; }

	public override void Set(FVector3 value_)
	{
		if (value_ == _value) return;
		var previous = _value;
		_value = value_;
		OnChange.Invoke(previous);
	}
}
