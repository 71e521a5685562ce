namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections.Generic;
    using Serialization;

    /// <summary>
    /// A script expression, built as an object tree (or deserialized) and evaluated against a
    /// context. Subclasses hide VERSION, Serialize and Deserialize with new and call the base ones.
    /// </summary>
    public abstract class Expression : IBFSerializable
    {
        public byte VERSION
        {
            get { return 0; }
        }

        public abstract bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_);

        public void Serialize(IBFMemberSerializer serializer_) { }

        /// <summary>
        /// The base has no members of its own, so a member no subclass knows is ignored.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_) { }

        public void PreObjectSerialize() { }

        public void PostObjectDeserialize() { }

        public bool MemberDeserializationError(string member_, Exception exception_)
        {
            return false;
        }

        /// <summary>
        /// Reports a null context as an error; true when there is one.
        /// </summary>
        protected bool CheckContext(IScriptInspectable context_, List<string> errors_)
        {
            if (context_ == null && errors_ != null) errors_.AddFormat("Attempting to evaluate expression: {0} with a null context.", this);
            return context_ != null;
        }
    }

    /// <summary>
    /// Evaluation entry points. They are extensions so that a missing (null) expression can be
    /// asked too: it gives null, or the default.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Throws InvalidOperationException with the collected errors, one per line.
        /// </summary>
        public static object Evaluate(this Expression expression_, IScriptInspectable context_)
        {
            if (expression_ == null) return null;
            object result;
            var errors = new List<string>();
            if (!expression_.TryEvaluate(context_, out result, errors))
                throw new InvalidOperationException("Error evaluating expression {0}:\n{1}".Fmt(expression_, errors.Join("\n")));
            return result;
        }

        public static T EvaluateAs<T>(this Expression expression_, IScriptInspectable context_)
        {
            return expression_.EvaluateAs(context_, default(T));
        }

        /// <summary>
        /// The default stands in for a missing expression or a null result; a failed evaluation
        /// still throws.
        /// </summary>
        public static T EvaluateAs<T>(this Expression expression_, IScriptInspectable context_, T default_)
        {
            var result = expression_.Evaluate(context_);
            return result == null ? default_ : result.CastToType<T>();
        }

        public static T[] EvaluateAsArray<T>(this Expression expression_, IScriptInspectable context_)
        {
            return expression_.Evaluate(context_).CastAsArray<T>();
        }

        /// <summary>
        /// When no expression is given, the value is read from the context under key_.
        /// </summary>
        public static T EvaluateOrGet<T>(this Expression expression_, IScriptInspectable context_, string key_)
        {
            return expression_ != null ? expression_.EvaluateAs<T>(context_) : context_.ScriptGetOrDefault<T>(key_);
        }

        public static bool TryEvaluateAs<T>(this Expression expression_, IScriptInspectable context_, out T result_, List<string> errors_ = null)
        {
            object result;
            result_ = default(T);
            return expression_ != null && expression_.TryEvaluate(context_, out result, errors_) && result.TryCastToType(out result_);
        }

        public static bool TryEvaluateAsArray<T>(this Expression expression_, IScriptInspectable context_, out T[] result_, List<string> errors_ = null)
        {
            object result;
            result_ = null;
            return expression_ != null && expression_.TryEvaluate(context_, out result, errors_) && result.TryCastAsArray(out result_);
        }

        /// <summary>
        /// Evaluates every item, stopping at the first failure. A null array gives an empty one.
        /// </summary>
        public static bool TryEvaluate(this Expression[] expressions_, IScriptInspectable context_, out object[] results_, List<string> errors_)
        {
            results_ = new object[expressions_ == null ? 0 : expressions_.Length];
            for (int i = 0; i < results_.Length; ++i)
            {
                if (expressions_[i] != null && !expressions_[i].TryEvaluate(context_, out results_[i], errors_)) return false;
            }
            return true;
        }

        /// <summary>
        /// The function evaluates the expression on every call, in context_ with its arguments
        /// bound to the given names.
        /// </summary>
        public static Func<R> ToFunc<R>(this Expression expression_, IScriptInspectable context_)
        {
            return () => expression_.EvaluateAs<R>(context_);
        }

        public static Func<A1, R> ToFunc<A1, R>(this Expression expression_, string a1_, IScriptInspectable context_)
        {
            return a1 => expression_.EvaluateAs<R>(context_.With(a1_, a1));
        }

        public static Func<A1, A2, R> ToFunc<A1, A2, R>(this Expression expression_, string a1_, string a2_, IScriptInspectable context_)
        {
            return (a1, a2) => expression_.EvaluateAs<R>(context_.With(a1_, a1, a2_, a2));
        }

        public static Func<A1, A2, A3, R> ToFunc<A1, A2, A3, R>(this Expression expression_, string a1_, string a2_, string a3_, IScriptInspectable context_)
        {
            return (a1, a2, a3) => expression_.EvaluateAs<R>(context_.With(a1_, a1, a2_, a2, a3_, a3));
        }
    }
}
