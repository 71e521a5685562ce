/*
 * Holds a colour value directly instead of through getter and setter functions, and reports each
 * real change through OnChange with the previous colour.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Values;

/// <summary>A script-bound colour (white unless given).</summary>
public class ScriptColor : GetterSetter<BFColor>
{
	BFColor _value;

	/// <summary>
	/// Default is all four channels at One, which is opaque white, with no scope.
	/// </summary>
	public ScriptColor() : this(new BFColor(FixedPointNumber.One, FixedPointNumber.One, FixedPointNumber.One, FixedPointNumber.One), null) { }

	/// <summary>
	/// Null getter and setter go to the base, since Get and Set are overridden here.
	/// </summary>
	public ScriptColor(BFColor value_, string scope_) : base(null, null, scope_)
	{
		_value = value_;
	}

	public override BFColor Get() { return _value; }

	public override void Set(BFColor value_)
	{
		// Setting an equal colour neither stores it nor fires OnChange.
		if (value_ == _value) return;
		var previous = _value;
		_value = value_;
		// The new value is stored before OnChange runs, so handlers receive the old colour and can
		// read the new one with Get.
		OnChange.Invoke(previous);
	}
}
