/*
 * Wraps a Unity AnimationState together with its ProtoAnimInfo so scripts can read both through
 * one object. The keys info, length, looping, name and state come from the wrapper's properties,
 * and any other key is looked up on the proto info.
 */
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.ProtoData;

public class AnimationInfo : IScriptInspectable
{
	private AnimationState _state;
	private ProtoAnimInfo _info;
	
	public AnimationInfo(AnimationState state_, ProtoAnimInfo info_)
	{
		this._state = state_;
		this._info = info_;
	}

	public object ScriptGet(object key_)
	{
		switch (key_?.ToString())
		{
			case "info"					: return this.Info;
			case "length"				: return this.Length;
			case "looping"			: return this.Looping;
			case "name"					: return this.Name;
			case "state"				: return this.State;
			default							: return this._info.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	public bool ScriptIsSet(object key_)
	{
		switch (key_?.ToString())
		{
			case "info"					: return true;
			case "length"				: return true;
			case "looping"			: return true;
			case "name"					: return true;
			case "state"				: return true;
			// With no proto info, every key outside the five fixed ones reports unset.
			default							: return this._info != null && this._info.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	public bool ScriptTryGet(object key_,out object result_)
	{
		switch (key_?.ToString())
		{
			case "info"					: result_ = this.Info; return true;
			case "length"				: result_ = this.Length; return true;
			case "looping"			: result_ = this.Looping; return true;
			case "name"					: result_ = this.Name; return true;
			case "state"				: result_ = this.State; return true;
			default							:
			{
				// Falls back to the proto info when it yields an inspectable; otherwise the lookup
				// fails and result_ is null.
				IScriptInspectable inspectable = this._info.AsScriptInspectable();
				if (inspectable != null)
				{
					return inspectable.ScriptTryGet(key_,out result_);
				}
				result_ = null;
				return false;
			}
		}
	}

	public AnimationState State
	{
		get { return this._state; }
	}
	
	public ProtoAnimInfo Info
	{
		get { return this._info; }
	}

	public string Name
	{
		get { return this._state.name; }
	}
	
	public float Length
	{
		get { return this._state.length; }
	}
	
	public bool Looping
	{
		// True only with a state whose wrap mode is neither Once nor Default, so a missing state
		// or either of those modes gives false, while Loop, PingPong or ClampForever give true.
		get { return this._state != null && this._state.wrapMode != WrapMode.Once && this._state.wrapMode != WrapMode.Default; }
	}
}
