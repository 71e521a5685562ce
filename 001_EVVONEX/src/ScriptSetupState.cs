/*
 * Exposes a dialog setup's prototype, context object, named parameters and named effect callbacks
 * to the scripting layer. The fixed keys "proto", "context", "params" and "callbacks" are answered
 * directly from fields. Any other key is passed on to the Params dictionary through its
 * script-inspectable view. Typed helpers turn a parameter that holds an Expression into a delegate
 * bound to Context. They also turn a named ProtoEffect into an Action that executes it against
 * Context with named arguments.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Collections;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

public class ScriptSetupState : IScriptInspectable
{
    public static BFLinkedList<WeakReference> All;
    public ProtoDialog Proto;
    public IScriptInspectable Context;
    public Dictionary<string, object> Params;
    public Dictionary<string, ProtoEffect> Callbacks;

    public object ScriptGet(object key_)
    {
        // The four reserved keys take precedence over any Params entry with the same name, so a
        // parameter called "proto" can't be reached through this lookup.
        switch (key_?.ToString())
        {
            case "proto":
                return Proto;
            case "context":
                return Context;
            case "params":
                return Params;
            case "callbacks":
                return Callbacks;
            default:
                return Params.AsScriptInspectable()?.ScriptGet(key_);
        }
    }

    public bool ScriptIsSet(object key_)
    {
        // Reserved keys report as set even when the field they return is currently null.
        switch (key_?.ToString())
        {
            case "proto":
                return true;
            case "context":
                return true;
            case "params":
                return true;
            case "callbacks":
                return true;
            default:
                return Params != null && Params.AsScriptInspectable().ScriptIsSet(key_);
        }
    }

    public bool ScriptTryGet(object key_, out object result_)
    {
        switch (key_?.ToString())
        {
            case "proto":
                result_ = Proto;
                return true;
            case "context":
                result_ = Context;
                return true;
            case "params":
                result_ = Params;
                return true;
            case "callbacks":
                result_ = Callbacks;
                return true;
            default:
                // When Params has no inspectable view, the lookup returns false with a null result
                // instead of throwing.
                var s = Params.AsScriptInspectable();
                if (s != null) return s.ScriptTryGet(key_, out result_);
                result_ = null;
                return false;
        }
    }

    public T Param<T>(string name_, T default_ = default(T))
    {
        return Params.GetOrDefaultAs(name_, default_);
    }

    public bool HasParam(string name_)
    {
        return Params != null && Params.ContainsKey(name_);
    }

    public bool HasCallback(string name_)
    {
        return Callbacks != null && Callbacks.ContainsKey(name_);
    }

    public Func<R> Func<R>(string name_)
    {
        // Context is read once, when the delegate is built, so assigning Context afterwards
        // doesn't affect a Func already returned.
        return Param<Expression>(name_).ToFunc<R>(Context);
    }

    public Func<A1, R> Func<A1, R>(string name_, string a1_)
    {
        return Param<Expression>(name_).ToFunc<A1, R>(a1_, Context);
    }

    public Func<A1, A2, R> Func<A1, A2, R>(string name_, string a1_, string a2_)
    {
        return Param<Expression>(name_).ToFunc<A1, A2, R>(a1_, a2_, Context);
    }

    public Func<A1, A2, A3, R> Func<A1, A2, A3, R>(string name_, string a1_, string a2_, string a3_)
    {
        return Param<Expression>(name_).ToFunc<A1, A2, A3, R>(a1_, a2_, a3_, Context);
    }

    public Action Callback(string name_)
    {
        // Null is returned when no effect is registered under the name, so callers must check
        // before invoking. The lambda reads Context each time it runs, so it uses whatever Context
        // holds at call time.
        var effects = Callbacks.GetOrDefault(name_);
        return effects != null ? () => effects.Execute(Context) : (Action) null;
    }

    public Action<A1> Callback<A1>(string name_, string a1_)
    {
        var effects = Callbacks.GetOrDefault(name_);
        // Each argument reaches Execute after its name. For example, Callback<int>("onPick",
        // "index") invoked with 3 calls Execute(Context, "index", 3).
        return effects != null ? (a1) => effects.Execute(Context, a1_, a1) : (Action<A1>) null;
    }

    public Action<A1, A2> Callback<A1, A2>(string name_, string a1_, string a2_)
    {
        var effects = Callbacks.GetOrDefault(name_);
        return effects != null ? (a1, a2) => effects.Execute(Context, a1_, a1, a2_, a2) : (Action<A1, A2>) null;
    }

    public Action<A1, A2, A3> Callback<A1, A2, A3>(string name_, string a1_, string a2_, string a3_)
    {
        var effects = Callbacks.GetOrDefault(name_);
        return effects != null ? (a1, a2, a3) => effects.Execute(Context, a1_, a1, a2_, a2, a3_, a3) : (Action<A1, A2, A3>) null;
    }
}
