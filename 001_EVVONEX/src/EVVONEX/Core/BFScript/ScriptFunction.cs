/*
 * Wraps a reflected method and its target so scripts can call it through IScriptInvokable.
 * TryInvoke maps the script's argument array onto the method's parameters in order: it fills gaps
 * from the stored defaults or the parameter's own default, packs surplus arguments into a final
 * array parameter, and converts each value with TryCastToType before calling through reflection.
 * Every failure becomes a message prefixed with the function's script name and is reported by
 * returning false rather than by throwing. The Create overloads only choose which options to pass.
 */
namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// A method bound to its target, callable from scripts. Arguments are cast to the parameter
    /// types; missing trailing ones take the given defaults (aligned to the last parameters), then
    /// the method's own. A last array parameter collects the remaining arguments.
    /// </summary>
    public class ScriptFunction : IScriptInvokable
    {
        /// <summary>
        /// Ignored for static methods, which are invoked with a null target.
        /// </summary>
        object _target;
        MethodInfo _method;
        /// <summary>
        /// Aligned to the end of the parameter list: with four parameters and two defaults, the
        /// defaults fill parameters 2 and 3.
        /// </summary>
        object[] _defaults;
        /// <summary>
        /// When false, FunctionExpression passes the context and the raw Expressions instead of
        /// evaluated values.
        /// </summary>
        bool _evaluateArgs;

        ScriptFunction(object target_, MethodInfo method_, object[] defaults_, bool evaluateArgs_, bool staticEvaluate_)
        {
            if (method_ == null) throw new ArgumentNullException("method_");
            _target = target_;
            _method = method_;
            _defaults = defaults_;
            _evaluateArgs = evaluateArgs_;
            StaticEvaluate = staticEvaluate_;
        }

        public static ScriptFunction Create(object target_, MethodInfo method_)
        {
            return new ScriptFunction(target_, method_, null, true, false);
        }

        public static ScriptFunction Create(object target_, MethodInfo method_, bool evaluateArgs_)
        {
            return new ScriptFunction(target_, method_, null, evaluateArgs_, false);
        }

        public static ScriptFunction Create(object target_, MethodInfo method_, object[] defaults_)
        {
            return new ScriptFunction(target_, method_, defaults_, true, false);
        }

        public static ScriptFunction Create(object target_, MethodInfo method_, bool evaluateArgs_, bool staticEvaluate_)
        {
            return new ScriptFunction(target_, method_, null, evaluateArgs_, staticEvaluate_);
        }

        public static ScriptFunction Create(object target_, MethodInfo method_, object[] defaults_, bool evaluateArgs_, bool staticEvaluate_)
        {
            return new ScriptFunction(target_, method_, defaults_, evaluateArgs_, staticEvaluate_);
        }

        /// <summary>
        /// As BFScriptMethodAttribute.StaticEvaluate: the result depends on the arguments only.
        /// </summary>
        public bool StaticEvaluate { get; private set; }

        public bool EvaluateArgs
        {
            get { return _evaluateArgs; }
        }

        public bool TryInvoke(out object result_, List<string> errors_, object[] args_ = null)
        {
            result_ = null;
            // A null argument array is treated as a call with no arguments.
            args_ = args_ ?? new object[0];
            var parameters = _method.GetParameters();
            var call = new object[parameters.Length];
            // Index of the first parameter the stored defaults cover. Without defaults it equals
            // the parameter count, so no index reaches them.
            int defaultsFrom = parameters.Length - (_defaults == null ? 0 : _defaults.Length);
            for (int i = 0; i < parameters.Length; ++i)
            {
                // Each parameter is filled, in this order, from: the packed rest array for a last
                // array parameter, the given argument, the stored default, and the method's
                // declared default. If none applies, the call fails as a missing argument.
                var type = parameters[i].ParameterType;
                object arg;
                // A last array parameter gathers the remaining arguments, unless exactly one
                // argument sits in that slot and is already an instance of the array type; that
                // argument is then passed through. For M(int a, object[] b), the call with 1, 2, 3
                // gives b = [2, 3], and the call with 1 alone gives b an empty array.
                if (i == parameters.Length - 1 && type.IsArray && !(args_.Length == parameters.Length && type.IsInstanceOfType(args_[i])))
                {
                    // Max keeps the length at zero when fewer arguments than parameters were
                    // given.
                    var rest = new object[System.Math.Max(0, args_.Length - i)];
                    Array.Copy(args_, i, rest, 0, rest.Length);
                    arg = rest;
                }
                else if (i < args_.Length) arg = args_[i];
                else if (i >= defaultsFrom) arg = _defaults[i - defaultsFrom];
                else if (parameters[i].HasDefaultValue) arg = parameters[i].DefaultValue;
                else return Fail(errors_, "missing argument '{0}'", parameters[i].Name);

                // Every value, including defaults and packed arrays, is converted to the parameter
                // type. A rejected value stops the call before the method runs.
                if (!arg.TryCastToType(type, out call[i]))
                    return Fail(errors_, "argument '{0}' = {1} is not a {2}", parameters[i].Name, LiteralExpression.Print(arg), type.Name);
            }
            // Surplus arguments are an error only when no final array parameter absorbed them.
            // Three arguments to a two-parameter method without one report "3 arguments given, 2
            // taken".
            if (args_.Length > parameters.Length && !(parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType.IsArray))
                return Fail(errors_, "{0} arguments given, {1} taken", args_.Length, parameters.Length);
            try
            {
                // The target is dropped for static methods, so the same wrapper serves both
                // instance methods and the global static functions.
                result_ = _method.Invoke(_method.IsStatic ? null : _target, call);
                return true;
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps exceptions thrown by the method in TargetInvocationException,
                // and the inner exception's messages are reported. Other exception types are not
                // caught here.
                return Fail(errors_, ex.InnerException.GetMessages());
            }
        }

        bool Fail(List<string> errors_, string format_, params object[] args_)
        {
            // With no format arguments the text is used as is, so an exception message containing
            // braces is not parsed as a format string.
            if (errors_ != null) errors_.Add("{0}: {1}".Fmt(this, args_.Length == 0 ? format_ : format_.Fmt(args_)));
            return false;
        }

        public override string ToString()
        {
            // Error prefixes and printed calls use the script form of the method name.
            return _method.Name.Scriptify();
        }
    }

    /// <summary>
    /// Marks a member for the code generator as callable from scripts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ScriptFunctionAttribute : Attribute
    {
    }
}
