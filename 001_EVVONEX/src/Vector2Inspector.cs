/*
 * A read-only script view of a Vector2, holding its own copy of the vector made at construction.
 * It answers the keys x, y, magnitude, sqr_magnitude and normalized. Any other key makes ScriptGet
 * throw ArgumentException, and makes ScriptIsSet and ScriptTryGet return false, with a null result
 * from ScriptTryGet.
 */
using System;
using EVVONEX.Core.BFScript;
using UnityEngine;

public class Vector2Inspector : IScriptInspectable
{
	public Vector2Inspector(object o_)
	{
		// Unboxing needs a boxed Vector2. A null gives NullReferenceException and any other type
		// gives InvalidCastException.
		_v = (Vector2)o_;
	}

	public object ScriptGet( object key_ )
	{
		// Keys are compared by ToString, case-sensitively. "X", for example, is not found.
		switch ( key_?.ToString() )
		{
			case "magnitude":
				return Magnitude;
			case "normalized":
				return Normalized;
			case "sqr_magnitude":
				return SqrMagnitude;
			case "x":
				return X;
			case "y":
				return Y;
		}
		throw new ArgumentException( key_?.ToString() ?? "<null>" );
	}

	public bool ScriptIsSet( object key_ )
	{
		switch ( key_?.ToString() )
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

	public bool ScriptTryGet( object key_, out object result_ )
	{
		switch ( key_?.ToString() )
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
				result_ = X;
				return true;
			case "y":
				result_ = Y;
				return true;
		}
		result_ = null;
		return false;
	}

	public float X
	{
		get
		{
			return ( _v ).x;
		}
	}

	public float Y
	{
		get
		{
			return ( _v ).y;
		}
	}

	public float Magnitude
	{
		get
		{
			return ( _v ).magnitude;
		}
	}

	public float SqrMagnitude
	{
		get
		{
			return ( _v ).sqrMagnitude;
		}
	}

	public Vector2 Normalized
	{
		get
		{
			return ( _v ).normalized;
		}
	}

	private Vector2 _v;
}
