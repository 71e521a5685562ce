/*
 * Exposes a Unity ParticleSystem to a script layer through four string keys ("emit", "is_alive",
 * "loop", "start_color"), each mapped to a value wrapper that reads or writes the live system.
 * Each wrapper is built on first access and cached, so every lookup of a key returns the same
 * instance. ScriptGet throws on an unknown key, ScriptTryGet returns false with a null result, and
 * ScriptIsSet only reports whether a key is known.
 */
using System;
using UnityEngine;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;

public class ParticleSystemInspector : IScriptInspectable
{
	ParticleSystem _particleSystem;

	IValue<Color32> _startColor = null;
	public IValue<Color32> StartColor
	{
		get
		{
			// Read/write values pair their getter and setter with a check that the particle system
			// is not null.
			return _startColor ?? (_startColor = new CheckedValue<Color32>(
				check_: ()=> _particleSystem != null,
				value_: new Color32GetterSetter(
					get_: ()=> _particleSystem.main.startColor.color.ToColor32(),
					set_:
						c=> {
							// MainModule is a struct, but setting its property on this copy still
							// writes through to the particle system.
							var main = _particleSystem.main;
							main.startColor = c.ToColor();
						}
				)
			));
		}
	}

	Getter<bool> _isAlive = null;
	public Getter<bool> IsAlive
	{
		get
		{
			return _isAlive ?? (_isAlive = new Getter<bool>(
				get_: ()=> _particleSystem != null && _particleSystem.IsAlive()
			));
		}
	}

	IValue<bool> _emit = null;
	public IValue<bool> Emit
	{
		get
		{
			return _emit ?? (_emit = new CheckedValue<bool>(
				check_: ()=> _particleSystem != null,
				value_: new GetterSetter<bool>(
					get_: ()=> _particleSystem.emission.enabled,
					set_:
						(b)=> {
							var emission = _particleSystem.emission;
							emission.enabled = b;
						}
				)
			));
		}
	}

	IValue<bool> _loop = null;
	public IValue<bool> Loop
	{
		get
		{
			return _loop ?? (_loop = new CheckedValue<bool>(
				check_: ()=> _particleSystem != null,
				value_: new GetterSetter<bool>(
					get_: ()=> _particleSystem.main.loop,
					set_:
						(b)=> {
							var main = _particleSystem.main;
							main.loop = b;
						}
				)
			));
		}
	}

	public ParticleSystemInspector(object object_)
	{
		// A null argument leaves the field null, which the checks handle; a non-ParticleSystem
		// object throws InvalidCastException.
		_particleSystem = (ParticleSystem)object_;
	}

	public object ScriptGet(object key_)
	{
		// Keys match by their ToString text, and a null key matches no case.
		switch(key_ == null ? null : key_.ToString())
		{
			case "emit" : return Emit;
			case "is_alive" : return IsAlive;
			case "loop" : return Loop;
			case "start_color" : return StartColor;
		}

		throw new System.ArgumentException(key_ == null ? "<null>" : key_.ToString());
	}

	public bool ScriptIsSet(object key_)
	{
		switch(key_ == null ? null : key_.ToString())
		{
			case "emit" : return true;
			case "is_alive" : return true;
			case "loop" : return true;
			case "start_color" : return true;
		}

		return false;
	}
	
	public bool ScriptTryGet(object key_, out object result_)
	{
		switch(key_ == null ? null : key_.ToString())
		{
			case "emit" :
				result_ = Emit;
				return true;

			case "is_alive" :
				result_ = IsAlive;
				return true;

			case "loop" :
				result_ = Loop;
				return true;

			case "start_color" :
				result_ = StartColor;
				return true;

		}

		result_ = null;
		return false;
	}
}
