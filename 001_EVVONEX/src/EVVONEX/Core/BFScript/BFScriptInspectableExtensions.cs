/*
 * Extension methods that let any object be read, written and invoked by key through
 * IScriptInspectable. Most entry points first go through AsScriptInspectable, which unwraps the
 * object or asks ScriptInspectors for an adapter. Getters then cast the raw value to the requested
 * type, path lookups walk nested inspectables one key at a time, and invocation fetches an
 * IScriptInvokable member and calls TryInvoke. Try and OrDefault forms report failure through
 * their return value, while ScriptInvoke throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Values;
using EVVONEX.Core.Math;
using EVVONEX.Core.Time;
using EVVONEX.Core.BFScript;
namespace EVVONEX.Core.BFScript
{
public static class BFScriptInspectableExtensions
{
	/// <summary>
	/// Resolution order: a null object gives null; a direct IScriptInspectable is used as is; then
	/// an IGettable&lt;IScriptInspectable&gt; is asked for one; then a plain IGettable's value is
	/// resolved recursively. If all of these give null, ScriptInspectors.Get receives the original
	/// object, not the unwrapped value.
	/// </summary>
	public static IScriptInspectable AsScriptInspectable(this object object_)
	{
		if (object_ == null) return null;
		
		var asScriptInspectable = object_ as IScriptInspectable;
		
		if (asScriptInspectable == null)
		{
			asScriptInspectable = (object_ as IGettable<IScriptInspectable>)?.Get();
			
			if (asScriptInspectable == null)
			{
				var asGettableObject = (object_ as IGettable);
				
				if (asGettableObject != null)
				{
					asScriptInspectable = asGettableObject.Get().AsScriptInspectable();
				}
			}
		}
		
		return asScriptInspectable ?? ScriptInspectors.Get(object_);
	}

	public static T ScriptGetAs<T>(this object this_, object name_, T default_ = default(T))
	{
		return this_.ScriptGetOrDefault<T>(name_, default_);
	}
		
	/// <summary>
	/// Returns false when there is no inspectable or the key is missing. A key that is found but
	/// whose value fails TryCastToType also returns false.
	/// </summary>
	public static bool ScriptTryGetAs<T>(this object this_, object name_, out T result_)
	{
		object obj;
		
		IScriptInspectable inspectable = this_.AsScriptInspectable();
		
		if (inspectable != null && inspectable.ScriptTryGet(name_, out obj))
		{
			return obj.TryCastToType<T>(out result_);
		}
		else
		{
			result_ = default(T);
			return false;
		}
	}
	
	/// <summary>
	/// A null receiver, a missing key and a failed cast all give default_.
	/// </summary>
	public static T ScriptGetOrDefault<T>(this object this_, object name_, T default_ = default(T))
	{
		T result;
		return this_ != null && this_.ScriptTryGetAs(name_, out result) ? result : default_;
	}
	
	public static T ScriptInspect<T>(this object this_, params object[] keys_)
	{
		return this_.ScriptInspect(keys_).CastOrDefault<T>();
	}
	
	public static T ScriptInspectOrDefault<T>(this object this_, T default_, params object[] keys_)
	{
		T result;
		return this_.ScriptTryInspect(out result, keys_) ? result : default_;
	}
	
	/// <summary>
	/// Every key except the last selects a nested inspectable, and the last key is read with a
	/// typed cast. For example, keys ("a","b","c") reads a, then b from it, then c from that. If a
	/// step yields null, the loop stops, and the final call on the null receiver returns false with
	/// default(T).
	/// </summary>
	public static bool ScriptTryInspect<T>(this object this_, out T result_, params object[] keys_)
	{
		var inspectable = this_.AsScriptInspectable();
		
		int i = 0;
		
		for (; inspectable != null && keys_ != null && i < keys_.Length - 1; ++i)
		{
			inspectable = inspectable.ScriptGetAs<IScriptInspectable>(keys_[i]);
		}
		
		return inspectable.ScriptTryGetAs(keys_[i], out result_);
	}
	
	/// <summary>
	/// Uses the same path walk as ScriptTryInspect, but returns the raw value, or null when any
	/// step or the final key is missing.
	/// </summary>
	public static object ScriptInspect(this object this_, params object[] keys_)
	{
		var inspectable = this_.AsScriptInspectable();
		
		int i = 0;
		
		for (; inspectable != null && keys_ != null && i < keys_.Length - 1; ++i)
		{
			inspectable = inspectable.ScriptGetAs<IScriptInspectable>(keys_[i]);
		}
		
		return inspectable.ScriptGetOrDefault<object>(keys_[i]);
	}
	
	/// <summary>
	/// Calls the interface's own ScriptGet, so an unknown key follows that inspector's rule; the
	/// inspectors in Implementations.cs throw ArgumentException for it.
	/// </summary>
	public static T[] ScriptGetAsArray<T>(this object this_, object name_)
	{
		return this_.AsScriptInspectable().ScriptGet(name_).CastAsArray<T>();
	}

	/// <summary>
	/// Returns default_ when the key is missing, its value is null, or the value cannot be cast to
	/// T[].
	/// </summary>
	public static T[] ScriptGetOrDefaultAsArray<T>(this object this_, object name_, T[] default_ = null)
	{
		var result = default_;
		
		object obj;
		
		if (this_.ScriptTryGet(name_, out obj) && obj != null && obj.TryCastAsArray<T>(out result))
		{
			return result;
		}
		else
		{
			return default_;
		}
	}
	
	/// <summary>
	/// A missing or non-invokable member throws InvalidOperationException. A failed call throws
	/// too, with the messages that TryInvoke collected, one per line.
	/// </summary>
	public static object ScriptInvoke(this object this_, object name_, params object[] params_)
	{
		var invokable = this_.ScriptGetAs<IScriptInvokable>(name_);
		
		if (invokable == null)
		{
			throw new System.InvalidOperationException(string.Format("Failed to get invokable '{0}' from {1}", name_, this_));
		}
		else
		{
			object result;
			
			List<string> errors = new List<string>();
			
			if (!invokable.TryInvoke(out result, errors, params_))
			{
				throw new System.InvalidOperationException(string.Format("Error invoking {0}.{1}:\n{2}", this_, name_, errors.Join("\n")));
			}
			else
			{
				return result;
			}
		}
	}
	
	public static T ScriptInvoke<T>(this object this_, object name_, params object[] params_)
	{
		var raw_ = this_.ScriptInvoke(name_, params_);
		return raw_.CastToType<T>();
	}
	
	/// <summary>
	/// This quiet form gives TryInvoke a null error list. It returns false at the first failed
	/// step: lookup, invocation or result cast.
	/// </summary>
	public static bool ScriptTryInvoke<T>(this object this_, object name_, out T result_, params object[] params_)
	{
		result_ = default(T);
		
		IScriptInvokable invokable;
		
		object raw_;
		
		return this_.ScriptTryGetAs(name_, out invokable) && invokable.TryInvoke(out raw_, null, params_) && raw_.TryCastToType<T>(out result_);
	}
	
	/// <summary>
	/// The string name is passed through the object overload of ScriptTryInvoke.
	/// </summary>
	public static T ScriptInvokeOrDefault<T>(this object this_, T default_, string name_, params object[] params_)
	{
		T result;
		return this_.ScriptTryInvoke(name_, out result, params_) ? result : default_;
	}
	
	public static T ScriptInvokeOrDefault<T>(this object this_, string name_, params object[] params_)
	{
		return this_.ScriptInvokeOrDefault<T>(default(T), name_, params_);
	}
	
	/// <summary>
	/// Null-safe: if the receiver resolves to no inspectable, the extension ScriptGetAs gets null
	/// and the method returns false. It also returns false when the member is missing or is not
	/// ISettable.
	/// </summary>
	public static bool ScriptSet(this object this_, object name_, object value_)
	{
		var setter = this_.AsScriptInspectable().ScriptGetAs<ISettable>(name_);
		
		if (setter != null)
		{
			setter.Set(value_);
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Read-modify-write: the member must be both ISettable and IGettable. The new value is
	/// ScriptFunctions.Add of the current value and delta_.
	/// </summary>
	public static bool ScriptAdd(this object this_, object name_, object delta_)
	{
		var setter = this_.AsScriptInspectable().ScriptGetAs<ISettable>(name_);
		
		if (setter != null)
		{
			var gettable= setter as IGettable;
			
			if (gettable != null)
			{
				var value = gettable.Get();
				
				setter.Set(ScriptFunctions.Add(value, delta_));
				
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Unlike ScriptTryGet, the resolved inspectable is not checked for null before the interface
	/// call.
	/// </summary>
	public static object ScriptGet(this object this_, object key_)
	{
		return this_.AsScriptInspectable().ScriptGet(key_);
	}
	
	public static bool ScriptIsSet(this object this_, object key_)
	{
		var inspectable = this_.AsScriptInspectable();
		
		return inspectable != null && inspectable.ScriptIsSet(key_);
	}
	
	public static bool ScriptTryGet(this object this_, object key_, out object result_)
	{
		result_ = null;
		
		var inspectable = this_.AsScriptInspectable();
		
		return inspectable != null && inspectable.ScriptTryGet(key_, out result_);
	}
	
	/// <summary>
	/// Three cases: a null receiver becomes an inspectable over the named values alone; no params
	/// returns the receiver unchanged; otherwise a Context layers the named values over the
	/// receiver.
	/// </summary>
	public static IScriptInspectable With(this IScriptInspectable this_, params object[] params_)
	{
		return this_ == null ? params_.ToNamedValues().AsScriptInspectable() : params_.Length == 0 ? this_ : new Context(params_.ToNamedValues(), this_);
    }
}

}
