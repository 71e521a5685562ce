/*
 * Adapters that expose FVector2, IVector3, ITransform and BFColor values to scripts under fixed
 * string keys. Each adapter offers three lookups over the same key set. ScriptGet throws
 * ArgumentException for an unknown or null key, ScriptIsSet is true for exactly the listed keys,
 * and ScriptTryGet returns false with a null result. Keys are matched through ToString, so any key
 * object whose text matches will work. Derived values are computed again on each read, and the
 * color adapter also hands out lazily built ScriptFunction wrappers for its With methods.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.Core.BFScript;
namespace EVVONEX.Core.BFScript
{
/// <summary>
/// Keys: magnitude, normalized, sqr_magnitude, x, y.
/// </summary>
public struct FVector2Inspector : IScriptInspectable
{
	EVVONEX.Core.Math.FVector2 _vector;
	/// <summary>
	/// The argument is cast directly, so passing anything that is not an FVector2 throws.
	/// </summary>
	public FVector2Inspector(object object_)
	{
		this._vector = ((EVVONEX.Core.Math.FVector2)object_);
	}

	public object ScriptGet(object key_)
	{
		// A null key gives a null string, which matches no case and so reaches the default branch.
		var s = key_?.ToString();
		
		switch (s)
		{
		case "magnitude":
			return Magnitude;
		case "normalized":
			return Normalized;
		case "sqr_magnitude":
			return SqrMagnitude;
		case "x":
			return x;
		case "y":
			return y;
		default:
			// The exception message is the key text, or "<null>" when the key was null.
			throw new System.ArgumentException(s ?? "<null>");
		}
	}
	
	/// <summary>
	/// Must list the same keys as ScriptGet and ScriptTryGet; any key added to one switch has to be
	/// added to all three.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "magnitude":
			return true;
		case "normalized":
			return true;
		case "sqr_magnitude":
			return true;
		case "x":
			return true;
		case "y":
			return true;
		}
		return false;
	}
	
	public bool ScriptTryGet(object key_, out object result_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "magnitude":
			result_ = Magnitude;
			return true;
		case "normalized":
			result_ = Normalized;
			return true;
		case "sqr_magnitude":
			result_ = SqrMagnitude;
			return true;
		case "x":
			result_ = x;
			return true;
		case "y":
			result_ = y;
			return true;
		default:
			// An out parameter must be assigned on every path, so unknown keys set it to null.
			result_ = null;
			return false;
		}
	}

	
	public EVVONEX.Core.Math.FixedPointNumber x => _vector.x;
	public EVVONEX.Core.Math.FixedPointNumber y => _vector.y;
	/// <summary>
	/// These three are recomputed from the stored vector on every read and are never cached.
	/// </summary>
	public EVVONEX.Core.Math.FVector2 Normalized => EVVONEX.Core.Math.FVector2.Normalized(_vector);
	public EVVONEX.Core.Math.FixedPointNumber Magnitude => EVVONEX.Core.Math.FVector2.Magnitude(_vector);
	public EVVONEX.Core.Math.FixedPointNumber SqrMagnitude => EVVONEX.Core.Math.FVector2.SqrMagnitude(_vector);
}



/// <summary>
/// Keys: magnitude, normalized, sqr_magnitude, x, y, z.
/// </summary>
public struct IVector3Inspector : IScriptInspectable
{
	EVVONEX.Core.Math.IVector3 _vector;
	/// <summary>
	/// The argument is cast directly, so passing anything that is not an IVector3 throws.
	/// </summary>
	public IVector3Inspector(object object_)
	{
		this._vector = ((EVVONEX.Core.Math.IVector3)object_);
	}

	/// <summary>
	/// Uses the same dispatch pattern as the FVector2 adapter, with an extra z key.
	/// </summary>
	public object ScriptGet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "magnitude":
			return Magnitude;
		case "normalized":
			return Normalized;
		case "sqr_magnitude":
			return SqrMagnitude;
		case "x":
			return x;
		case "y":
			return y;
		case "z":
			return z;
		default:
			throw new System.ArgumentException(s ?? "<null>");
		}
	}
	
	public bool ScriptIsSet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "magnitude":
			return true;
		case "normalized":
			return true;
		case "sqr_magnitude":
			return true;
		case "x":
			return true;
		case "y":
			return true;
		case "z":
			return true;
		}
		return false;
	}
	
	public bool ScriptTryGet(object key_, out object result_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "magnitude":
			result_ = Magnitude;
			return true;
		case "normalized":
			result_ = Normalized;
			return true;
		case "sqr_magnitude":
			result_ = SqrMagnitude;
			return true;
		case "x":
			result_ = x;
			return true;
		case "y":
			result_ = y;
			return true;
		case "z":
			result_ = z;
			return true;
		default:
			result_ = null;
			return false;
		}
	}

	
	public EVVONEX.Core.Math.FixedPointNumber x => _vector.x;
	public EVVONEX.Core.Math.FixedPointNumber y => _vector.y;
	public EVVONEX.Core.Math.FixedPointNumber z => _vector.z;
	/// <summary>
	/// Normalized, Magnitude and SqrMagnitude each convert to FVector3 first, so their results are
	/// FVector3 or FixedPointNumber rather than IVector3 values.
	/// </summary>
	public EVVONEX.Core.Math.FVector3 Normalized => FVector3.Normalized(_vector.ToFVector3());
	public EVVONEX.Core.Math.FixedPointNumber Magnitude => _vector.ToFVector3().Magnitude();
	public EVVONEX.Core.Math.FixedPointNumber SqrMagnitude => _vector.ToFVector3().SqrMagnitude();
}



/// <summary>
/// Keys: position, rotation, scale. Each one returns an FVector3.
/// </summary>
public struct ITransformInspector : IScriptInspectable
{
	EVVONEX.Core.Math.FTransform _transform;
	/// <summary>
	/// The argument is cast to the ITransform interface and converted once with ToFTransform; the
	/// getters then read only the converted value.
	/// </summary>
	public ITransformInspector(object object_)
	{
		this._transform = ((EVVONEX.Core.Math.ITransform)object_).ToFTransform();
	}

	/// <summary>
	/// There are no derived keys here, just the three transform parts.
	/// </summary>
	public object ScriptGet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "position":
			return Position;
		case "rotation":
			return Rotation;
		case "scale":
			return Scale;
		default:
			throw new System.ArgumentException(s ?? "<null>");
		}
	}
	
	public bool ScriptIsSet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "position":
			return true;
		case "rotation":
			return true;
		case "scale":
			return true;
		}
		return false;
	}
	
	public bool ScriptTryGet(object key_, out object result_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "position":
			result_ = Position;
			return true;
		case "rotation":
			result_ = Rotation;
			return true;
		case "scale":
			result_ = Scale;
			return true;
		default:
			result_ = null;
			return false;
		}
	}

	
	public EVVONEX.Core.Math.FVector3 Position => _transform.Position;
	public EVVONEX.Core.Math.FVector3 Rotation => _transform.Rotation;
	public EVVONEX.Core.Math.FVector3 Scale => _transform.Scale;
}



/// <summary>
/// Keys: r, g, b, a, the HSV components h, s, v, hex, and with_r through with_v. The with_ keys
/// return callable wrappers, not colors.
/// </summary>
public class BFColorInspector : IScriptInspectable
{
	BFColor _color;
	public BFColorInspector(object object_)
	{
		this._color = ((BFColor)object_);
	}
	/// <summary>
	/// Each MethodInfo field is static and shared by every instance. Each paired ScriptFunction
	/// field belongs to one inspector instance.
	/// </summary>
	static System.Reflection.MethodInfo _ScriptMethod_WithR_info_;
	ScriptFunction              _ScriptMethod_WithR;
	static System.Reflection.MethodInfo _ScriptMethod_WithG_info_;
	ScriptFunction              _ScriptMethod_WithG;
	static System.Reflection.MethodInfo _ScriptMethod_WithB_info_;
	ScriptFunction              _ScriptMethod_WithB;
	static System.Reflection.MethodInfo _ScriptMethod_WithA_info_;
	ScriptFunction              _ScriptMethod_WithA;
	static System.Reflection.MethodInfo _ScriptMethod_WithH_info_;
	ScriptFunction              _ScriptMethod_WithH;
	static System.Reflection.MethodInfo _ScriptMethod_WithS_info_;
	ScriptFunction              _ScriptMethod_WithS;
	static System.Reflection.MethodInfo _ScriptMethod_WithV_info_;
	ScriptFunction              _ScriptMethod_WithV;
	/// <summary>
	/// The With methods build a new BFColor from the stored channels with one value replaced;
	/// _color itself is never changed.
	/// </summary>
	public BFColor WithR(EVVONEX.Core.Math.FixedPointNumber r_) 
	{
		return new BFColor(r_, _color.g, _color.b, _color.a);
	}
	public BFColor WithG(EVVONEX.Core.Math.FixedPointNumber g_) 
	{
		return new BFColor(_color.r, g_, _color.b, _color.a);
	}
	public BFColor WithB(EVVONEX.Core.Math.FixedPointNumber b_) 
	{
		return new BFColor(_color.r, _color.g, b_, _color.a);
	}
	public BFColor WithA(EVVONEX.Core.Math.FixedPointNumber a_) 
	{
		return new BFColor(_color.r, _color.g, _color.b, a_);
	}
	/// <summary>
	/// Converts RGB to HSV, swaps in the new hue, converts back to RGB and keeps alpha. WithS and
	/// WithV follow the same round trip, replacing saturation or value.
	/// </summary>
	public BFColor WithH(EVVONEX.Core.Math.FixedPointNumber h_) 
	{
		FixedPointNumber h, s, v;
		BFColor.RGBtoHSV(_color.r, _color.g, _color.b, out h, out s, out v);
		FixedPointNumber r, g, b;
		BFColor.HSVtoRGB(h_, s, v, out r, out g, out b);
		return new BFColor(r, g, b, _color.a);
	}
	public BFColor WithS(EVVONEX.Core.Math.FixedPointNumber s_) 
	{
		FixedPointNumber h, s, v;
		BFColor.RGBtoHSV(_color.r, _color.g, _color.b, out h, out s, out v);
		FixedPointNumber r, g, b;
		BFColor.HSVtoRGB(h, s_, v, out r, out g, out b);
		return new BFColor(r, g, b, _color.a);
	}
	public BFColor WithV(EVVONEX.Core.Math.FixedPointNumber v_) 
	{
		FixedPointNumber h, s, v;
		BFColor.RGBtoHSV(_color.r, _color.g, _color.b, out h, out s, out v);
		FixedPointNumber r, g, b;
		BFColor.HSVtoRGB(h, s, v_, out r, out g, out b);
		return new BFColor(r, g, b, _color.a);
	}
	/// <summary>
	/// Lazy accessor: the reflection lookup runs once per process, since its field is static, and
	/// the ScriptFunction is created once per instance and bound to this.
	/// </summary>
	private ScriptFunction ScriptMethod_WithR 
	{
		get
		{
			// GetType() with FlattenHierarchy looks the method up on the runtime type, and the
			// Func type argument selects the overload taking one FixedPointNumber and returning
			// BFColor.
			_ScriptMethod_WithR_info_ = _ScriptMethod_WithR_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithR", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithR = _ScriptMethod_WithR ?? ScriptFunction.Create(this, _ScriptMethod_WithR_info_, true, false);
			return _ScriptMethod_WithR;
		}
	}
	private ScriptFunction ScriptMethod_WithG 
	{
		get
		{
			_ScriptMethod_WithG_info_ = _ScriptMethod_WithG_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithG", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithG = _ScriptMethod_WithG ?? ScriptFunction.Create(this, _ScriptMethod_WithG_info_, true, false);
			return _ScriptMethod_WithG;
		}
	}
	private ScriptFunction ScriptMethod_WithB 
	{
		get
		{
			_ScriptMethod_WithB_info_ = _ScriptMethod_WithB_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithB", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithB = _ScriptMethod_WithB ?? ScriptFunction.Create(this, _ScriptMethod_WithB_info_, true, false);
			return _ScriptMethod_WithB;
		}
	}
	private ScriptFunction ScriptMethod_WithA 
	{
		get
		{
			_ScriptMethod_WithA_info_ = _ScriptMethod_WithA_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithA", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithA = _ScriptMethod_WithA ?? ScriptFunction.Create(this, _ScriptMethod_WithA_info_, true, false);
			return _ScriptMethod_WithA;
		}
	}
	private ScriptFunction ScriptMethod_WithH 
	{
		get
		{
			_ScriptMethod_WithH_info_ = _ScriptMethod_WithH_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithH", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithH = _ScriptMethod_WithH ?? ScriptFunction.Create(this, _ScriptMethod_WithH_info_, true, false);
			return _ScriptMethod_WithH;
		}
	}
	private ScriptFunction ScriptMethod_WithS 
	{
		get
		{
			_ScriptMethod_WithS_info_ = _ScriptMethod_WithS_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithS", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithS = _ScriptMethod_WithS ?? ScriptFunction.Create(this, _ScriptMethod_WithS_info_, true, false);
			return _ScriptMethod_WithS;
		}
	}
	private ScriptFunction ScriptMethod_WithV 
	{
		get
		{
			_ScriptMethod_WithV_info_ = _ScriptMethod_WithV_info_ ?? MemberReferenceExtensions.GetMethod<Func<EVVONEX.Core.Math.FixedPointNumber,BFColor>>(GetType(), "WithV", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			_ScriptMethod_WithV = _ScriptMethod_WithV ?? ScriptFunction.Create(this, _ScriptMethod_WithV_info_, true, false);
			return _ScriptMethod_WithV;
		}
	}

	/// <summary>
	/// Uses the same key set as ScriptIsSet and ScriptTryGet; keep all three switches in step.
	/// </summary>
	public object ScriptGet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "a":
			return a;
		case "b":
			return b;
		case "g":
			return g;
		case "h":
			return h;
		case "hex":
			return Hex;
		case "r":
			return r;
		case "s":
			// The local string s hides the property s, so this.s is needed to read the saturation.
			return this.s;
		case "v":
			return v;
		// Returns the wrapper built by the lazy accessor. The same instance comes back on every
		// call for this inspector.
		case "with_a":
			return ScriptMethod_WithA;
		case "with_b":
			return ScriptMethod_WithB;
		case "with_g":
			return ScriptMethod_WithG;
		case "with_h":
			return ScriptMethod_WithH;
		case "with_r":
			return ScriptMethod_WithR;
		case "with_s":
			return ScriptMethod_WithS;
		case "with_v":
			return ScriptMethod_WithV;
		default:
			throw new System.ArgumentException(s ?? "<null>");
		}
	}
	
	/// <summary>
	/// Every with_ key counts as set, even though its wrapper may not be built yet.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "a":
			return true;
		case "b":
			return true;
		case "g":
			return true;
		case "h":
			return true;
		case "hex":
			return true;
		case "r":
			return true;
		case "s":
			return true;
		case "v":
			return true;
		case "with_a":
			return true;
		case "with_b":
			return true;
		case "with_g":
			return true;
		case "with_h":
			return true;
		case "with_r":
			return true;
		case "with_s":
			return true;
		case "with_v":
			return true;
		}
		return false;
	}
	
	public bool ScriptTryGet(object key_, out object result_)
	{
		var s = key_?.ToString();
		
		switch (s)
		{
		case "a":
			result_ = a;
			return true;
		case "b":
			result_ = b;
			return true;
		case "g":
			result_ = g;
			return true;
		case "h":
			result_ = h;
			return true;
		case "hex":
			result_ = Hex;
			return true;
		case "r":
			result_ = r;
			return true;
		case "s":
			// this.s is needed here for the same reason as in ScriptGet: the local string s hides
			// the property.
			result_ = this.s;
			return true;
		case "v":
			result_ = v;
			return true;
		case "with_a":
			result_ = ScriptMethod_WithA;
			return true;
		case "with_b":
			result_ = ScriptMethod_WithB;
			return true;
		case "with_g":
			result_ = ScriptMethod_WithG;
			return true;
		case "with_h":
			result_ = ScriptMethod_WithH;
			return true;
		case "with_r":
			result_ = ScriptMethod_WithR;
			return true;
		case "with_s":
			result_ = ScriptMethod_WithS;
			return true;
		case "with_v":
			result_ = ScriptMethod_WithV;
			return true;
		default:
			result_ = null;
			return false;
		}
	}

	
	/// <summary>
	/// The RGBA channels are read straight from the stored color.
	/// </summary>
	public EVVONEX.Core.Math.FixedPointNumber r => _color.r;
	public EVVONEX.Core.Math.FixedPointNumber g => _color.g;
	public EVVONEX.Core.Math.FixedPointNumber b => _color.b;
	public EVVONEX.Core.Math.FixedPointNumber a => _color.a;
	/// <summary>
	/// Each of h, s and v runs a full RGBtoHSV conversion and discards two of its outputs, so
	/// reading all three converts three times. Inside each getter the local of the same name hides
	/// the property.
	/// </summary>
	public EVVONEX.Core.Math.FixedPointNumber h
	{
		get
		{
			FixedPointNumber h, s, v;
			BFColor.RGBtoHSV(_color, out h, out s, out v);
			return h;
		}
	}
	public EVVONEX.Core.Math.FixedPointNumber s
	{
		get
		{
			FixedPointNumber h, s, v;
			BFColor.RGBtoHSV(_color, out h, out s, out v);
			return s;
		}
	}
	public EVVONEX.Core.Math.FixedPointNumber v
	{
		get
		{
			FixedPointNumber h, s, v;
			BFColor.RGBtoHSV(_color, out h, out s, out v);
			return v;
		}
	}
	/// <summary>
	/// The hex text comes from BFColor.ToHex and is produced again on every read.
	/// </summary>
	public string Hex => BFColor.ToHex(_color);
}

}
