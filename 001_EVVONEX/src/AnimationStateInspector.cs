/*
 * Exposes one Unity AnimationState to the BFScript layer through string keys such as "speed" or
 * "wrap_mode". ScriptGet, ScriptTryGet and ScriptIsSet each switch on the key's text. Ten keys
 * resolve to a lazily built GetterSetter wrapper, which pairs a read lambda with a write lambda
 * over the typed properties near the end. Those properties in turn read and write the wrapped
 * _anim state. The one read-only key, "length", returns its TimeSpan value directly. All three
 * switches must list the same keys, or lookups will disagree.
 */
using System;
using UnityEngine;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;


public class AnimationStateInspector : EVVONEX.Core.BFScript.IScriptInspectable
{
	/// <summary>
	/// The argument must be an AnimationState. Any other type throws InvalidCastException here,
	/// while null is accepted and fails later on the first property access.
	/// </summary>
	public AnimationStateInspector (object anim_)
	{
		_anim = (UnityEngine.AnimationState) anim_;
	}




#region 属性
/// <summary>
/// Each wrapper field stays null until its property is first read, then holds one cached instance.
/// Repeated lookups of a key therefore return the same object, whose lambdas read the live state
/// each time.
/// </summary>
GetterSetter<UnityEngine.AnimationBlendMode> _BlendMode_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<UnityEngine.AnimationBlendMode> BlendMode_GetterSetter
{
    // The write lambda passes the incoming value through CastToType before assigning, so a script
    // can hand in a loosely typed value.
    get => _BlendMode_GetterSetter ?? (_BlendMode_GetterSetter = new EVVONEX.Core.Values.GetterSetter<UnityEngine.AnimationBlendMode>(() => BlendMode, (v) => { BlendMode = v.CastToType<UnityEngine.AnimationBlendMode>(); }, "UX", true));
}

GetterSetter<bool> _Enabled_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<bool> Enabled_GetterSetter
{
    get => _Enabled_GetterSetter ?? (_Enabled_GetterSetter = new EVVONEX.Core.Values.GetterSetter<bool>(() => Enabled, (v) => { Enabled = v.CastToType<bool>(); }, "UX", true));
}

GetterSetter<int> _Layer_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<int> Layer_GetterSetter
{
    get => _Layer_GetterSetter ?? (_Layer_GetterSetter = new EVVONEX.Core.Values.GetterSetter<int>(() => Layer, (v) => { Layer = v.CastToType<int>(); }, "UX", true));
}

GetterSetter<string> _Name_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<string> Name_GetterSetter
{
    get => _Name_GetterSetter ?? (_Name_GetterSetter = new EVVONEX.Core.Values.GetterSetter<string>(() => Name, (v) => { Name = v.CastToType<string>(); }, "UX", true));
}

GetterSetter<float> _NormalizedSpeed_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<float> NormalizedSpeed_GetterSetter
{
    get => _NormalizedSpeed_GetterSetter ?? (_NormalizedSpeed_GetterSetter = new EVVONEX.Core.Values.GetterSetter<float>(() => NormalizedSpeed, (v) => { NormalizedSpeed = v.CastToType<float>(); }, "UX", true));
}

GetterSetter<float> _NormalizedTime_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<float> NormalizedTime_GetterSetter
{
    get => _NormalizedTime_GetterSetter ?? (_NormalizedTime_GetterSetter = new EVVONEX.Core.Values.GetterSetter<float>(() => NormalizedTime, (v) => { NormalizedTime = v.CastToType<float>(); }, "UX", true));
}

GetterSetter<float> _Speed_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<float> Speed_GetterSetter
{
    get => _Speed_GetterSetter ?? (_Speed_GetterSetter = new EVVONEX.Core.Values.GetterSetter<float>(() => Speed, (v) => { Speed = v.CastToType<float>(); }, "UX", true));
}

GetterSetter<TimeSpan> _Time_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<TimeSpan> Time_GetterSetter
{
    // The wrapper goes through the TimeSpan Time property, so the seconds conversion in both
    // directions happens there and not in the lambdas.
    get => _Time_GetterSetter ?? (_Time_GetterSetter = new EVVONEX.Core.Values.GetterSetter<TimeSpan>(() => Time, (v) => { Time = v.CastToType<TimeSpan>(); }, "UX", true));
}

GetterSetter<float> _Weight_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<float> Weight_GetterSetter
{
    get => _Weight_GetterSetter ?? (_Weight_GetterSetter = new EVVONEX.Core.Values.GetterSetter<float>(() => Weight, (v) => { Weight = v.CastToType<float>(); }, "UX", true));
}

GetterSetter<UnityEngine.WrapMode> _Wrap_GetterSetter;
private EVVONEX.Core.Values.GetterSetter<UnityEngine.WrapMode> Wrap_GetterSetter
{
    get => _Wrap_GetterSetter ?? (_Wrap_GetterSetter = new EVVONEX.Core.Values.GetterSetter<UnityEngine.WrapMode>(() => Wrap, (v) => { Wrap = v.CastToType<UnityEngine.WrapMode>(); }, "UX", true));
}

#endregion
	
	/// <summary>
	/// Keys are compared by their ToString text, so a non-string key whose text is "speed" matches
	/// as well. "length" yields a plain TimeSpan rather than a wrapper, since there is no setter to
	/// offer.
	/// </summary>
	public object ScriptGet(object key_)
	{
		switch (key_?.ToString())
		{
			case "blend_mode":
			return BlendMode_GetterSetter;
			case "enabled":
			return Enabled_GetterSetter;
			case "layer":
			return Layer_GetterSetter;
			case "length":
			return Length;
			case "name":
			return Name_GetterSetter;
			case "normalized_speed":
			return NormalizedSpeed_GetterSetter;
			case "normalized_time":
			return NormalizedTime_GetterSetter;
			case "speed":
			return Speed_GetterSetter;
			case "time":
			return Time_GetterSetter;
			case "weight":
			return Weight_GetterSetter;
			case "wrap_mode":
			return Wrap_GetterSetter;
			// An unknown key throws, and a null key falls through the switch and is reported as
			// "<null>".
			default:
			throw new ArgumentException(key_?.ToString() ?? "<null>");
		}
	}
	
	/// <summary>
	/// Lists exactly the eleven keys that ScriptGet accepts. Any other key, including null, gives
	/// false instead of throwing.
	/// </summary>
	public bool ScriptIsSet(object key_)
	{
		switch (key_?.ToString())
		{
			case "blend_mode":
			return true;
			case "enabled":
			return true;
			case "layer":
			return true;
			case "length":
			return true;
			case "name":
			return true;
			case "normalized_speed":
			return true;
			case "normalized_time":
			return true;
			case "speed":
			return true;
			case "time":
			return true;
			case "weight":
			return true;
			case "wrap_mode":
			return true;
			default:
			return false;
		}
	}
	
	/// <summary>
	/// Resolves the same keys to the same results as ScriptGet, but reports a miss through the
	/// return value instead of an exception.
	/// </summary>
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch (key_?.ToString())
		{
			case "blend_mode":
			result_ = BlendMode_GetterSetter;
			return true;
			case "enabled":
			result_ = Enabled_GetterSetter;
			return true;
			case "layer":
			result_ = Layer_GetterSetter;
			return true;
			case "length":
			result_ = Length;
			return true;
			case "name":
			result_ = Name_GetterSetter;
			return true;
			case "normalized_speed":
			result_ = NormalizedSpeed_GetterSetter;
			return true;
			case "normalized_time":
			result_ = NormalizedTime_GetterSetter;
			return true;
			case "speed":
			result_ = Speed_GetterSetter;
			return true;
			case "time":
			result_ = Time_GetterSetter;
			return true;
			case "weight":
			result_ = Weight_GetterSetter;
			return true;
			case "wrap_mode":
			result_ = Wrap_GetterSetter;
			return true;
			default:
			// The out parameter must be assigned on every path, so a miss sets it to null.
			result_ = null;
			return false;
		}
	}

	public UnityEngine.AnimationBlendMode BlendMode
	{
		get
		{
			return _anim.blendMode;
		}
		set
		{
			_anim.blendMode = value;
		}
	}
	public bool Enabled
	{
		get
		{
			return _anim.enabled;
		}
		set
		{
			_anim.enabled = value;
		}
	}
	/// <summary>
	/// Unity gives the clip length as float seconds. For example, 2.5 becomes a TimeSpan of
	/// 00:00:02.5.
	/// </summary>
	public TimeSpan Length
	{
		get
		{
			return System.TimeSpan.FromSeconds(_anim.length);
		}
		
	}
	public string Name
	{
		get
		{
			return _anim.name;
		}
		set
		{
			_anim.name = value;
		}
	}
	public float NormalizedSpeed
	{
		get
		{
			return _anim.normalizedSpeed;
		}
		set
		{
			_anim.normalizedSpeed = value;
		}
	}
	public float NormalizedTime
	{
		get
		{
			return _anim.normalizedTime;
		}
		set
		{
			_anim.normalizedTime = value;
		}
	}
	public float Speed
	{
		get
		{
			return _anim.speed;
		}
		set
		{
			_anim.speed = value;
		}
	}
	public TimeSpan Time
	{
		get
		{
			return System.TimeSpan.FromSeconds(_anim.time);
		}
		// TotalSeconds is a double and is narrowed to float. For example, 1.5 minutes gives 90f,
		// and sub-float precision is lost.
		set
		{
			_anim.time = (float) value.TotalSeconds;
		}
	}
	public float Weight
	{
		get
		{
			return _anim.weight;
		}
		set
		{
			_anim.weight = value;
		}
	}
	public UnityEngine.WrapMode Wrap
	{
		get
		{
			return _anim.wrapMode;
		}
		set
		{
			_anim.wrapMode = value;
		}
	}
	
	public int Layer
	{
		get
		{
			return _anim.layer;
		}
		set
		{
			_anim.layer = value;
		}
	}

	/// <summary>
	/// The only state the class has besides the cached wrappers. Every property reads or writes it
	/// directly.
	/// </summary>
	private UnityEngine.AnimationState _anim;
}
