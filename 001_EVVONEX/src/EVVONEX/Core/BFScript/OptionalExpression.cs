/*
 * Wraps an expression so that its failure becomes a null value. The inner expression is evaluated
 * with no error list, so its messages are discarded, and TryEvaluate always reports success. It
 * prints with a trailing "?".
 */
namespace EVVONEX.Core.BFScript
{
    using System.Collections.Generic;
    using Serialization;

    /// <summary>
    /// expression?: a failed evaluation gives null instead of an error.
    /// </summary>
    public class OptionalExpression : Expression, IBFSerializable, IBFSerializablePackageID
    {
        Expression _expression;

        public OptionalExpression() { }

        public OptionalExpression(Expression expression_)
        {
            _expression = expression_;
        }

        public override bool TryEvaluate(IScriptInspectable context_, out object result_, List<string> errors_)
        {
            // Passing null for errors_ keeps the inner failure silent. The result is reset to null
            // whatever the inner call left in it.
            if (!_expression.TryEvaluate(context_, out result_, null)) result_ = null;
            // Always true, so the surrounding expression receives null where it would otherwise
            // have received a failure.
            return true;
        }

        public override string ToString()
        {
            return _expression + "?";
        }

        new public byte VERSION
        {
            get { return 0; }
        }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        new public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (_expression != null) serializer_.SerializeMember("_expression", _expression);
        }

        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_expression":
                    _expression = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
    }
}
