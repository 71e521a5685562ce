/*
 * Runs a scripted function: an expression evaluated in a new Context that chains the script
 * function context with the creating context. TryInvoke binds declared parameters by position,
 * fills unsupplied ones from their default expressions, and stores the full argument array under
 * "args". TryInvokeInternal then optionally builds a per-call value collection and runs effects
 * before evaluating the expression. With caching on, results are memoized in nested dictionaries
 * keyed by argument values, and writing true to Dirty empties that cache. Failures are reported
 * through the errors list and a false return, which IGettable.Get turns into an exception.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.Core.Values
{
    public class FuncValue : IScriptInvokable, IGettable, IScriptInspectable
    {
        private Expression _expression;
        /// <summary>
        /// Declared parameters in enumeration order, each mapped to an optional default expression;
        /// position i of a call binds to the i-th entry.
        /// </summary>
        private Dictionary<string, Expression> _args;
        private ProtoValueCollection _values;
        private List<Effect> _effects;
        private IScriptInspectable _context;
        /// <summary>
        /// Null unless caching was requested; holds one nested dictionary level per parameter.
        /// </summary>
        private Dictionary<object, object> _cache;
        public GetterSetter<bool> Dirty;

        public FuncValue(
            Expression exp_,
            Dictionary<string, Expression> args_,
            ProtoValueCollection values_,
            List<Effect> effects_,
            IScriptInspectable context_,
            bool cache_ = false)
        {
            _expression = exp_;
            _args = args_;
            _values = values_;
            _effects = effects_;
            _context = context_;

            if (cache_)
            {
                _cache = new Dictionary<object, object>();
                // Dirty exists only with a cache and stays null otherwise. Its getter always reads
                // false; writing true clears the cache and false does nothing. Its scope comes
                // from the creating context's value_scope entry.
                Dirty = new GetterSetter<bool>(
                    () =>
                    {
                        return false;
                    },
                    (dirty_) =>
                    {
                        if (dirty_)
                        {
                            ClearCache();
                        }
                    },
                    _context.ScriptGetOrDefault<string>("value_scope"),
                    true
                );
            }
        }

        public void ClearCache()
        {
            if (_cache != null)
            {
                _cache.Clear();
            }
        }

        bool IScriptInvokable.EvaluateArgs { get { return true; } }

        public bool TryInvoke(out object result_, List<string> errors_, object[] args_ = null)
        {
            // A missing argument array is treated as empty.
            object[] args = args_ ?? new object[0];

            Context invokeContext = null;

            if (_args != null && _args.Count > 0)
            {
                // args_ is replaced by the non-null array so the loops below can index it.
                args_ = args;
                invokeContext = new Context(
                    ScriptFunctions.Context, _context);
                // The bound array is as long as the longer of the call and the declaration.
                // Declared {a, b = 2}: a call with (5) gives a = 5, b = 2 and args [5, 2]; a call
                // with (5, 6, 7) gives a = 5, b = 6 and args [5, 6, 7].
                args = new object[System.Math.Max(args_.Length, _args.Count)];
                int i = 0;
                foreach (var pair in _args)
                {
                    object arg = null;
                    // A default runs only when the call did not supply that position, and it is
                    // evaluated in the call context, where earlier parameters are already set. A
                    // failing default aborts the call; a parameter with neither a default nor a
                    // value binds null.
                    if (i >= args_.Length && pair.Value != null && !pair.Value.TryEvaluate(invokeContext, out arg, errors_))
                    {
                        if (errors_ != null)
                        {
                            errors_.AddFormat("Error evaluating arg ({0}) in <func> ({1})", pair.Key, _expression);
                        }
                        result_ = null;
                        return false;
                    }

                    invokeContext.Set(pair.Key, args[i] = (i < args_.Length) ? args_[i] : arg);
                    i++;
                }

                // Call arguments beyond the declared ones are copied unnamed and can be read only
                // through args.
                while (i < args.Length)
                {
                    args[i] = args_[i];
                    i++;
                }


                invokeContext.Set("args", args);
            }

            // Memoization needs declared parameters and a call with exactly that many arguments,
            // so calls with extra arguments go to evaluation. invokeContext is already built here,
            // because a positive declared count took the branch above.
            if (_cache != null && _args != null && args.Length > 0 && args.Length == _args.Count)
            {
                var map = _cache;
                for (int i = 0; i < args.Length - 1; i++)
                {
                    // Each argument is unwrapped, and null is replaced by the NULL_ARG sentinel
                    // because Dictionary keys cannot be null. For f(1, 2) the result is stored at
                    // _cache[1][2].
                    var arg_ = args[i].UnwrapGettable() ?? NULL_ARG;
                    map = (Dictionary<object, object>)map.GetOrCreate(arg_, () => new Dictionary<object, object>());
                }

                var argEnd_ = args[args.Length - 1].UnwrapGettable() ?? NULL_ARG;
                if (!map.TryGetValue(argEnd_, out result_))
                {
                    // A cache hit skips the values and effects; a failed evaluation is not cached
                    // and returns false.
                    if (TryInvokeInternal(invokeContext, out result_, errors_))
                    {
                        map.Add(argEnd_, result_);
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            if (invokeContext == null)
            {
                // Without declared parameters, only the args array is bound.
                invokeContext = new Context(
                    ScriptFunctions.Context, _context);
                invokeContext.Set("args", args);
            }

            return TryInvokeInternal(invokeContext, out result_, errors_);
        }

        private bool TryInvokeInternal(Context invokeContext, out object result_, List<string> errors_)
        {

            if (_effects != null || _values != null)
            {
                // A scope name built from the current tick count is published as value_scope for
                // the collection and effects, and task_manager is set to null in the call context.
                var valueScope = $"func_{DateTime.Now.Ticks}";
                invokeContext.Set("value_scope", valueScope);
                invokeContext.Set("task_manager", null);

                if (_values != null)
                {
                    try
                    {
                        // The values are initialized in a new collection under that scope and
                        // imported before the effects run, so the effects and the expression can
                        // read them. An exception becomes an error entry and a false result.
                        var valueCollection = new ValueCollection((IScriptInspectable)invokeContext, valueScope);
                        valueCollection.Initialize(_values, invokeContext);
                        invokeContext.Import(valueCollection);
                    }
                    catch (Exception ex)
                    {
                        if (errors_ != null)
                        {
                            errors_.AddFormat("Error initializing Values in Effect Func ({0}):\n{1}", this, ex.GetMessages());
                        }
                        result_ = null;
                        return false;
                    }
                }

                if (_effects != null)
                {
                    try
                    {
                        // An exception from an effect ends the call with false, so the expression
                        // is not evaluated.
                        _effects.ExecuteAll(invokeContext);
                    }
                    catch (Exception ex)
                    {
                        if (errors_ != null)
                        {
                            errors_.AddFormat("Error invoking Effect Func ({0}):\n{1}", this, ex.GetMessages());
                        }
                        result_ = null;
                        return false;
                    }
                }

                return _expression.TryEvaluate(invokeContext, out result_, errors_);
            }
            else
            {
                return _expression.TryEvaluate(invokeContext, out result_, errors_);
            }
        }

        object IGettable.Get()
        {
            object result;
            var errors = new List<string>();
            // Invokes with no arguments, so declared parameters take their defaults; a failure
            // throws InvalidOperationException with the collected errors joined.
            if (!TryInvoke(out result, errors))
            {
                throw new InvalidOperationException(
                    "Error invoking <func> {0}:\n{1}".Fmt(_expression, errors.Join("\n")));
            }
            return result;
        }

        private static object NULL_ARG = new CacheNullArg();

        public object ScriptGet(object key_)
        {
            switch ((key_ ?? string.Empty).ToString())
            {
                // Returns null when caching is off, because Dirty is then unset.
                case "dirty": return Dirty;
                default: throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch ((key_ ?? string.Empty).ToString())
            {
                case "dirty": return true;
                default: return false;
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            switch ((key_ ?? string.Empty).ToString())
            {
                case "dirty": result_ = Dirty; return true;
                // Unknown keys report false with a null result, unlike ScriptGet, which throws.
                default: result_ = null; return false;
            }
        }
    }
}
