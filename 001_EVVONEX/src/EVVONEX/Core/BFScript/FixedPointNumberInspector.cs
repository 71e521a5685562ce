/*
 * Exposes a FixedPointNumber to the script layer by name: ScriptGet, ScriptIsSet and ScriptTryGet
 * map the keys "format" and "to_string" to ScriptFunction wrappers around Format and ToString.
 * Each wrapper is built lazily on first lookup. The reflected MethodInfo is cached in a static
 * field shared by all instances, and the ScriptFunction is cached per instance, so repeated
 * lookups on one inspector return the same object.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using EVVONEX.Core.Math;

namespace EVVONEX.Core.BFScript
{
	public class FixedPointNumberInspector : IScriptInspectable
	{
		private FixedPointNumber _fpn;
		
		/// <summary>
		/// An argument that is not a FixedPointNumber fails the cast here, at construction rather
		/// than at first use.
		/// </summary>
		public FixedPointNumberInspector(object object_) {_fpn = (FixedPointNumber)object_;}
		
		public string Format(int precision_, bool trim_ = false) {return _fpn.ToString(precision_, trim_);}
		/// <summary>
		/// Converts to double before formatting, so the output follows double formatting rules; a
		/// null format_ gives the default double format.
		/// </summary>
		public string ToString(string format_ = null) {return _fpn.ToDouble().ToString(format_);}
		
		private static MethodInfo _ScriptMethod_Format_info_;
		/// <summary>
		/// The single element matches trim_'s default of false, the only optional parameter of
		/// Format.
		/// </summary>
		private static object[] _ScriptMethod_Format_default_params_ = new object[] {false};
		private ScriptFunction _ScriptMethod_Format; private ScriptFunction ScriptMethod_Format
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)] get
			{
				_ScriptMethod_Format_info_ = _ScriptMethod_Format_info_ ?? GetType().GetMethod<Func<int, bool, string>>("Format", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
				_ScriptMethod_Format = _ScriptMethod_Format ?? ScriptFunction.Create(this, _ScriptMethod_Format_info_, _ScriptMethod_Format_default_params_, true, false);
				return _ScriptMethod_Format;
			}
		}

		private static MethodInfo _ScriptMethod_ToString_info_;
		/// <summary>
		/// The single null element matches format_'s default in ToString.
		/// </summary>
		private static object[] _ScriptMethod_ToString_default_params_ = new object[] {null};
		private ScriptFunction _ScriptMethod_ToString; private ScriptFunction ScriptMethod_ToString
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)] get
			{
				_ScriptMethod_ToString_info_ = _ScriptMethod_ToString_info_ ?? GetType().GetMethod<Func<string, string>>("ToString", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
				_ScriptMethod_ToString = _ScriptMethod_ToString ?? ScriptFunction.Create(this, _ScriptMethod_ToString_info_, _ScriptMethod_ToString_default_params_, true, false);
				return _ScriptMethod_ToString;
			}
		}

		public object ScriptGet(object key_)
		{
			// Keys match by their string form, so any key object whose ToString gives "format"
			// works; a null key falls to the default case.
			switch(key_?.ToString())
			{
				case "format": return ScriptMethod_Format;
				case "to_string": return ScriptMethod_ToString;
				// Unknown or null keys throw here, whereas ScriptTryGet returns false and
				// ScriptIsSet reports them as unset.
				default: throw new ArgumentException($"{key_?.ToString()??"<null>"}");
			}
		}
		
		public bool ScriptIsSet(object key_)
		{
			switch(key_?.ToString())
			{
				case "format": return true;
				case "to_string": return true;
				default: return false;
			}
		}
		
		public bool ScriptTryGet(object key_, out object result_)
		{
			switch(key_?.ToString())
			{
				case "format": result_ = ScriptMethod_Format; return true;
				case "to_string": result_ = ScriptMethod_ToString; return true;
				default: result_ = null; return false;
			}
		}
	}
}
