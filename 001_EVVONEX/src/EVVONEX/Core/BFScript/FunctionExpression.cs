/*
 * Evaluates a call. The function expression is evaluated first and must yield an IScriptInvokable.
 * Arguments are then supplied in one of two ways: as evaluated values, or, when the invokable's
 * EvaluateArgs is false, as the context followed by the raw Expression objects, so the callee
 * decides what to evaluate. Every failure returns false and, when an error list is given, appends
 * a message naming this call as ToString prints it.
 */
namespace EVVONEX.Core.BFScript
{
    using System;
    using System.Collections.Generic;
    using Serialization;

    /// <summary>
    /// A call: the function expression gives an IScriptInvokable, which gets the evaluated
    /// arguments, or, when it does not evaluate its arguments, the context and the argument
    /// Expressions themselves.
    /// </summary>
    public class FunctionExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Evaluated first; its value must be an IScriptInvokable.
        /// </summary>
        Expression _function;
        /// <summary>
        /// May be null, which ToString prints as an empty argument list and the unevaluated path
        /// treats as no arguments.
        /// </summary>
        Expression[] _args;

        public FunctionExpression() { }

        public FunctionExpression(Expression function_, params Expression[] args_)
        {
            _function = function_;
            _args = args_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            object function;
            result_ = null;
            // The function expression's own failure has already recorded its error, so nothing
            // more is added here.
            if (!_function.TryEvaluate(context_, out function, errors_)) return false;
            var invokable = function as IScriptInvokable;
            if (invokable == null)
            {
                if (errors_ != null) errors_.AddFormat("{0} is not callable in {1}", LiteralExpression.Print(function), this);
                return false;
            }
            object[] args;
            if (invokable.EvaluateArgs)
            {
                if (!_args.TryEvaluate(context_, out args, errors_)) return false;
            }
            else
            {
                // Slot 0 holds the context, so two argument expressions give the three-element
                // array [context, expr1, expr2], matching the (IScriptInspectable, Expression[])
                // shape that lazy functions take.
                args = new object[1 + (_args == null ? 0 : _args.Length)];
                args[0] = context_;
                if (_args != null) Array.Copy(_args, 0, args, 1, _args.Length);
            }
            if (invokable.TryInvoke(out result_, errors_, args)) return true;
            // TryInvoke may already have added a detailed message; this adds which call it came
            // from.
            if (errors_ != null) errors_.AddFormat("Error calling {0}", this);
            return false;
        }

        public override string ToString()
        {
            return "{0}({1})".Fmt(_function, _args == null ? "" : string.Join(", ", (object[])_args));
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_function != null) serializer_.SerializeMember("_function", _function);
            if (_args != null) serializer_.SerializeMember("_args", _args);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_function":
                    _function = (Expression)value_;
                    break;
                case "_args":
                    _args = (Expression[])value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
